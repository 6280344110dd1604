/*
 * Snaps a position to a world point fetched through a delegate on each try, succeeding when the
 * point is within snapDistance, inclusive. A null point reports distance 0 and failure. Out of
 * range, the real distance is still reported but the original position is kept.
 */
using UnityEngine;

public class ScpWorldPointSnapHandler : ScpSnapHandler
{
    public delegate ScpWorldPoint GetWorldPointDelegate();

    public GetWorldPointDelegate GetSnapWorldPoint;

    public ScpWorldPointSnapHandler(GetWorldPointDelegate getSnapWorldPoint)
    {
        GetSnapWorldPoint = getSnapWorldPoint;
    }

    public override bool TrySnapping(Vector3 positionFrom, float snapDistance, out float distFromOriginalPos, out Vector3 snappedPosition)
    {
        ScpWorldPoint worldPoint = GetSnapWorldPoint();
        if (worldPoint == null)
        {
            snappedPosition = positionFrom;
            distFromOriginalPos = 0f;
            return false;
        }
        Vector3 worldPointPosition = worldPoint.GetWorldPosition();
        distFromOriginalPos = Vector3.Distance(positionFrom, worldPointPosition);
        if (distFromOriginalPos <= snapDistance)
        {
            snappedPosition = worldPointPosition;
            return true;
        }
        snappedPosition = positionFrom;
        return false;
    }
}
