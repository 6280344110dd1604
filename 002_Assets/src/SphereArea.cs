/*
 * Holds a serializable sphere (center and radius) with tests for points, overlap and containment.
 * It is built either directly or from a closed ring of border points, whose average becomes the
 * center; the radius then either reaches the farthest border point or stops at the nearest edge.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SphereArea
{
    public float radius;
    public Vector3 center;


    public bool IsPointInside(Vector3 point)
    {
        // Uses an inclusive comparison, so points on the surface count as inside.
        return radius >= Vector3.Distance(center, point);
    }

    public bool IntersectWith(SphereArea otherSphere)
    {
        return radius + otherSphere.radius >= Vector3.Distance(center, otherSphere.center);
    }

    public bool IsOtherSphereFullyInside(SphereArea otherSphere)
    {
        // The other sphere fits when the center distance plus its radius does not exceed this
        // radius.
        return radius >= Vector3.Distance(center, otherSphere.center) + otherSphere.radius;
    }

    public SphereArea(List<Vector3> borderPoints,
                      ESphereAreaContainingMode containingMode)
    {
        center = Vector3.zero;
        foreach (var borderPoint in borderPoints)
        {
            center += borderPoint;
        }
        // Requires at least one border point.
        center /= borderPoints.Count;

        if (containingMode == ESphereAreaContainingMode.CONTAINS_SHAPE)
        {
            radius = 0;
            foreach (var borderPoint in borderPoints)
            {
                var dist = Vector3.Distance(center, borderPoint);
                if (dist > radius)
                {
                    radius = dist;
                }
            }
        }
        else if (containingMode == ESphereAreaContainingMode.CONTAINED_IN_SHAPE)
        {
            // Starting at the maximum lets the first edge always set the radius.
            radius = float.MaxValue;
            for(var i = 0; i < borderPoints.Count; i++)
            {
                var current = borderPoints[i];
                // The modulo wraps the last point to the first so the closing edge is checked,
                // e.g. with 4 points, i=3 pairs with index 0.
                var next = borderPoints[(i + 1) % borderPoints.Count];

                var pointOnLine = GeometryHelper.NearestPointOnFiniteLine(current, next, center);
                var dist = Vector3.Distance(center, pointOnLine);
                if(dist < radius)
                {
                    radius = dist;
                }
            }
        }
    }

    public SphereArea(Vector3 center, float radius)
    {
        this.center = center;
        this.radius = radius;
    }
}
