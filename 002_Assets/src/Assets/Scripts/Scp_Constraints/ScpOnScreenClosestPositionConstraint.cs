using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Snaps a position to the candidate that appears nearest on screen under Camera.main: the
/// on-screen closest point of each segment, and each world point. Distance is in pixels, so depth
/// plays no part in the choice.
/// </summary>
public class ScpOnScreenClosestPositionConstraint : ScpPositionConstraint
{
    public delegate List<IScpEntity> GetEntitiesDelegate();
    public delegate List<ScpWorldPoint> GetWorldPointsDelegate();
    private ScpSegmentsPositionConstraint.GetSegmentsDelegate _getSegmentsDelegate;
    private GetWorldPointsDelegate _getWorldPointsDelegate;
    private GetEntitiesDelegate _getEntitiesToIgnore;

    protected virtual List<Scp3DSegment> GetAllPossibleSegments()
    {
        if (_getSegmentsDelegate == null) return new List<Scp3DSegment>();
        return _getSegmentsDelegate();
    }

    protected virtual List<ScpWorldPoint> GetAllPossibleWorldPoints()
    {
        if (_getWorldPointsDelegate == null) return new List<ScpWorldPoint>();
        return _getWorldPointsDelegate();
    }

    protected virtual bool ShouldIgnoreEntity(IScpEntity entity)
    {
        if (_getEntitiesToIgnore == null) return false;
        // The ignore list is fetched again for every entity tested, once per segment and once per
        // point, and matched with Contains.
        return _getEntitiesToIgnore().Contains(entity);
    }

    public ScpOnScreenClosestPositionConstraint(ScpSegmentsPositionConstraint.GetSegmentsDelegate getSegmentsDelegate, GetWorldPointsDelegate getWorldPointsDelegate, GetEntitiesDelegate getEntitiesToIgnore)
    {
        _getSegmentsDelegate = getSegmentsDelegate;
        _getWorldPointsDelegate = getWorldPointsDelegate;
        _getEntitiesToIgnore = getEntitiesToIgnore;
    }

    public override Vector3 ApplyConstraint(Vector3 position)
    {
        // 1. Get world position of the ScpMeasure in screen space
        Vector3 existingMeasurePointScreenSpace = Camera.main.WorldToScreenPoint(position);
        // Only the pixel position counts; depth is dropped.
        Vector2 screenPosition = new Vector2(existingMeasurePointScreenSpace.x, existingMeasurePointScreenSpace.y);
        // List of point real position, and its point 2D screen position
        List<(Vector3, Vector2)> allPossibleClosestPoints = GetAllPossibleClosestPoints(screenPosition);
        // With no candidates the position stays as is; GetClosestPossiblePosition would otherwise
        // return Vector3.zero.
        if (allPossibleClosestPoints.Count == 0) return position;
        return GetClosestPossiblePosition(screenPosition, allPossibleClosestPoints);
    }

    /// <summary>
    /// Retrieves all possible closest points to a given screen position both from segments all world points.
    /// </summary>
    /// <param name="screenPosition">The screen position to find the closest points from.</param>
    /// <returns>A list of tuples containing the real position and screen position of each possible closest point.</returns>
    public List<(Vector3, Vector2)> GetAllPossibleClosestPoints(Vector2 screenPosition)
    {
        List<(Vector3, Vector2)> allPossibleClosestPoints = new List<(Vector3, Vector2)>();

        // 1.1 Add all closest points from segments
        List<Scp3DSegment> segments = GetAllPossibleSegments();
        // Ignored segments are filtered before projection, so they can never be chosen.
        segments = segments.FindAll(segment => !ShouldIgnoreEntity(segment));

        // Segments go in before points, so at an equal screen distance a segment candidate wins.
        allPossibleClosestPoints.AddRange(GetPossibleClosestPointsFromSegmentsList(screenPosition, segments));

        // 1.2 Add the segment extremities positions
        List<ScpWorldPoint> pointsList = GetAllPossibleWorldPoints();
        pointsList = pointsList.FindAll(point => !ShouldIgnoreEntity(point));
        allPossibleClosestPoints.AddRange(GetPossibleClosestPointsFromPointsList(pointsList));

        return allPossibleClosestPoints;
    }

    /// <summary>
    /// Gets the possible closest points from a list of points.
    /// </summary>
    /// <param name="pointsList">The list of points.</param>
    /// <returns>A list of tuples containing the closest point's world position and screen position.</returns>
    public List<(Vector3, Vector2)> GetPossibleClosestPointsFromPointsList(List<ScpWorldPoint> pointsList)
    {
        // Reads each world position once, then delegates; tuples are (world position, screen
        // position).
        List<Vector3> pointPositions = new List<Vector3>();
        foreach (ScpWorldPoint point in pointsList)
        {
            pointPositions.Add(point.GetWorldPosition());
        }
        return GetPossibleClosestPointsFromPointsList(pointPositions);
    }

    /// <summary>
    /// Gets the possible closest points from a list of points.
    /// </summary>
    /// <param name="pointsList">The list of points.</param>
    /// <returns>A list of tuples containing the closest point's world position and screen position.</returns>
    public List<(Vector3, Vector2)> GetPossibleClosestPointsFromPointsList(List<Vector3> pointsList)
    {
        List<(Vector3, Vector2)> anchorPointsScreenPosition = new List<(Vector3, Vector2)>();
        foreach (Vector3 pointPosition in pointsList)
        {
            // Get the position in screen space of the ScpWorldPoint
            Vector3 pointScreenPosition = Camera.main.WorldToScreenPoint(pointPosition);
            Vector2 pointScreenPositionXY = new Vector2(pointScreenPosition.x, pointScreenPosition.y);

            anchorPointsScreenPosition.Add((pointPosition, pointScreenPositionXY));
        }

        return anchorPointsScreenPosition;
    }

    /// <summary>
    /// Gets the possible closest points from a list of segments.
    /// </summary>
    /// <param name="screenPosition">The screen position to calculate the closest points from.</param>
    /// <param name="segments">The list of segments to calculate the closest points from.</param>
    /// <returns>A list of tuples containing the closest point's world position and screen position.</returns>
    public List<(Vector3, Vector2)> GetPossibleClosestPointsFromSegmentsList(Vector2 screenPosition, List<Scp3DSegment> segments)
    {
        // Endpoints are read once here, so the projection works on one fixed set of positions.
        List<(Vector3, Vector3)> segmentRealPositions = new List<(Vector3, Vector3)>();
        foreach (Scp3DSegment segment in segments)
        {
            segmentRealPositions.Add((segment.GetPointAWorldPosition(), segment.GetPointBWorldPosition()));
        }

        return GetPossibleClosestPointsFromSegmentsList(screenPosition, segmentRealPositions);
    }

    public List<(Vector3, Vector2)> GetPossibleClosestPointsFromSegmentsList(Vector2 screenPosition, List<(Vector3, Vector3)> segmentsRealPositions)
    {
        List<(Vector3, Vector2)> allPossibleClosestPoints = new List<(Vector3, Vector2)>();
        Camera mainCamera = Camera.main;

        // Without a main camera, no segment candidates are produced.
        if (mainCamera == null)
        {
            Debug.LogError("Main camera not found!");
            return allPossibleClosestPoints;
        }

        // We're iterating on all the segments that should be proposed to the user
        foreach ((Vector3 realPositionA, Vector3 realPositionB) in segmentsRealPositions)
        {
            // Transform the 3D positions of A and B into screen space (pixels) :
            Vector3 screenPositionA = mainCamera.WorldToScreenPoint(realPositionA);
            Vector3 screenPositionB = mainCamera.WorldToScreenPoint(realPositionB);
            // Keep only X and Y, as Z is depth : 
            Vector2 screenPosA = new Vector2(screenPositionA.x, screenPositionA.y);
            Vector2 screenPosB = new Vector2(screenPositionB.x, screenPositionB.y);

            // Now that we've got onscreen positions, we project P on the online
            Vector2 AB = screenPosB - screenPosA;
            // Example: A=(0,0), B=(10,0), P=(4,3) gives t=40/100=0.4 and screen point (4,0);
            // P=(15,0) gives t=1.5, clamped to 1, so B.
            float t = Vector2.Dot(screenPosition - screenPosA, AB) / AB.sqrMagnitude;
            // We make sure the projection is done onto the segment, not onto the whole line
            t = Mathf.Clamp01(t);

            // points of the projection of P on segment AB
            Vector2 screenSpaceClosestPoint = Vector2.Lerp(screenPosA, screenPosB, t);
            // The screen-space t is reused along the world segment to get the matching 3D point.
            Vector3 realSpaceClosestPoint = Vector3.Lerp(realPositionA, realPositionB, t);
            allPossibleClosestPoints.Add((realSpaceClosestPoint, screenSpaceClosestPoint));
        }

        return allPossibleClosestPoints;
    }

    public Vector3 GetClosestPossiblePosition(Vector2 screenPosition, List<(Vector3, Vector2)> anchorPointsScreenPosition)
    {
        float bestDistance = float.MaxValue;
        Vector3 bestPosition = Vector3.zero;
        Vector2 bestPositionScreenPosition = Vector2.zero;

        // Strict less-than keeps the first of equally distant candidates; an empty list leaves
        // bestPosition at Vector3.zero.
        for (int i = 0; i < anchorPointsScreenPosition.Count; i++)
        {
            Vector2 tmpAnchorScreenPosition = anchorPointsScreenPosition[i].Item2;

            float tmpDistance = Vector2.Distance(screenPosition, tmpAnchorScreenPosition);
            if (tmpDistance < bestDistance)
            {
                bestDistance = tmpDistance;
                bestPosition = anchorPointsScreenPosition[i].Item1;
            }
        }
        return bestPosition;
    }


    public override Vector3 ApplyConstraint(Ray ray, Vector3 currentPosition)
    {
        // The ray direction and currentPosition are ignored; only the ray origin is snapped.
        return ApplyConstraint(ray.origin);
    }
}
