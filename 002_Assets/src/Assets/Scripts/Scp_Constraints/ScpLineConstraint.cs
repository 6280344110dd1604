/*
 * Constrains positions to an infinite line. The line is set either by two world points, which are
 * read again on every call so the line follows them, or by a fixed point and a fixed direction.
 */
using UnityEngine;

public class ScpLineConstraint : ScpPositionConstraint{
    private ScpWorldPoint wpOnLine;
    private ScpWorldPoint directionWP;
    private Vector3 direction;
    private Vector3 pointOnLine;

    private Vector3 GetPointOnLine()
    {
        if (wpOnLine == null)
        {
            return pointOnLine;
        }
        return wpOnLine.GetWorldPosition();
    }

    private Vector3 GetDirection()
    {
        if( directionWP == null)
        {
            return direction;
        }
        // The direction runs from the point on the line toward directionWP and is normalized. If
        // the two points coincide, the direction is the zero vector.
        return (directionWP.GetWorldPosition() - GetPointOnLine()).normalized;
    }

    public ScpLineConstraint(ScpWorldPoint wpOnLine, ScpWorldPoint directionWP)
    {
        this.wpOnLine = wpOnLine;
        this.directionWP = directionWP;

    }

    public ScpLineConstraint(Vector3 pointOnLine, Vector3 direction)
    {
        this.direction = direction.normalized;
        this.pointOnLine = pointOnLine;
    }

    public override Vector3 ApplyConstraint(Vector3 position)
    {
        Vector3 pointOnLine = GetPointOnLine();
        Vector3 direction = GetDirection();

        return GeometryHelper.GetNearestPointOnAxis(pointOnLine, direction, position);
    }
    public override Vector3 ApplyConstraint(Ray ray, Vector3 currentPosition)
    {
        Vector3 pointOnLine = GetPointOnLine();
        Vector3 direction = GetDirection();

        Vector3 newPosition = ray.origin;
        // The plane faces along the ray and passes through the line's point, so the hit is where
        // the ray reaches that point's depth along the ray. If the Raycast fails, the ray origin
        // is projected onto the line instead.
        Plane p = new Plane(ray.direction, pointOnLine);

        if (p.Raycast(ray, out float hitDistance))
        {
            newPosition = ray.GetPoint(hitDistance);
        }

        return GeometryHelper.GetNearestPointOnAxis(pointOnLine, direction, newPosition);
    }
}
