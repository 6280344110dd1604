/*
 * Snaps a position onto the surface of an object fetched through a delegate on every try, so the
 * target can change between calls. Snapping succeeds when the closest point on the surface lies
 * within snapDistance, returning that point and its distance. Otherwise the position comes back
 * unchanged.
 */
using UnityEngine;

public class ScpSurfaceObjectSnapHandler : ScpSnapHandler
{
    public delegate ScpSurfaceObject GetSurfaceObjectDelegate();

    public GetSurfaceObjectDelegate GetSnapSurfaceObject;

    public ScpSurfaceObjectSnapHandler(GetSurfaceObjectDelegate getSnapSurfaceObject)
    {
        GetSnapSurfaceObject = getSnapSurfaceObject;
    }

    public override bool TrySnapping(Vector3 positionFrom, float snapDistance, out float distFromOriginalPos, out Vector3 snappedPosition)
    {
        ScpSurfaceObject surfaceObject = GetSnapSurfaceObject();
        ScpSurface surface = surfaceObject != null ? surfaceObject.GetSurface() : null;
        // A surface needs three border points to define its plane
        if (surface == null || surface.GetBorderPoints().Count < 3)
        {
            snappedPosition = positionFrom;
            distFromOriginalPos = 0f;
            return false;
        }
        Vector3 closestPointOnSurface = surface.GetClosestPointOnSurface(positionFrom);
        distFromOriginalPos = Vector3.Distance(positionFrom, closestPointOnSurface);
        // Inclusive: a point exactly snapDistance away still snaps.
        if (distFromOriginalPos <= snapDistance)
        {
            snappedPosition = closestPointOnSurface;
            return true;
        }
        snappedPosition = positionFrom;
        return false;
    }
}
