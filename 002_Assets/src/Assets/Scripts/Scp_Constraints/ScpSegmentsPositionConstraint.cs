/*
 * Snaps a position to the nearest of a set of segments from a delegate, which is called on every
 * use so the set can change. The position overload measures 3D distance to each segment; the ray
 * overload picks the segment point nearest the ray.
 */
using System.Collections.Generic;
using UnityEngine;

using GetSegmentsDelegate = ScpSegmentsPositionConstraint.GetSegmentsDelegate;

public class ScpSegmentsPositionConstraint : ScpPositionConstraint
{    
    public delegate List<Scp3DSegment> GetSegmentsDelegate();
    private GetSegmentsDelegate getSegmentsDelegate;

    public ScpSegmentsPositionConstraint(GetSegmentsDelegate getSegmentsDelegate)
    {
        this.getSegmentsDelegate = getSegmentsDelegate;
    }

    public override Vector3 ApplyConstraint(Vector3 position)
    {
        Vector3 newPosition = position;
        // Starting at float.MaxValue means the first segment always wins. With an empty list, the
        // input position is returned.
        float closerDistance = float.MaxValue;

        foreach(Scp3DSegment segment in getSegmentsDelegate())
        {
            Vector3 positionOnLine = GeometryHelper.NearestPointOnFiniteLine(segment.GetPointA().GetWorldPosition(), segment.GetPointB().GetWorldPosition(), position);
            float dist = Vector3.Distance(positionOnLine, position);
            if (dist < closerDistance)
            {
                closerDistance = dist;
                newPosition = positionOnLine;
            }
        }

        return newPosition;
    }

    public override Vector3 ApplyConstraint(Ray ray, Vector3 currentPosition)
    {
        Vector3 newPosition = currentPosition;
        float closestDistanceFromRay = float.MaxValue;

        foreach (Scp3DSegment segment in getSegmentsDelegate())
        {
            Vector3 lineStart = segment.GetPointA().GetWorldPosition();
            Vector3 lineEnd = segment.GetPointB().GetWorldPosition();

            Vector3 pointOnLine = GeometryHelper.GetNearestPointBetweenSegmentAndRay(lineStart, lineEnd, ray, true, out float distanceFromRay, 100);
            // Ties keep the earlier segment because the comparison is strict. With no segments,
            // currentPosition is returned, not the ray origin.
            if (distanceFromRay < closestDistanceFromRay)
            {
                closestDistanceFromRay = distanceFromRay;
                newPosition = pointOnLine;
            }
        }

        return newPosition;
    }
}
