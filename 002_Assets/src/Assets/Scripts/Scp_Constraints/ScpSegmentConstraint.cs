/*
 * Clamps positions to a segment between two world points. A null endpoint makes it a half-line
 * from the other endpoint along the stored direction, and with both endpoints null, positions pass
 * through. The ray overload first intersects the ray with a plane holding the line, then clamps
 * the hit the same way.
 */
using UnityEngine;

public class ScpSegmentConstraint : ScpPositionConstraint
{
    private ScpWorldPoint pointMin;
    private ScpWorldPoint pointMax;
    private Vector3 direction;

    public Vector3 GetDirection()
    {
        // The direction is recomputed from the live points only when both exist; otherwise the
        // direction stored at construction is used.
        if (pointMin == null || pointMax == null)
        {
            return direction;
        }
        return (pointMax.GetWorldPosition() - pointMin.GetWorldPosition()).normalized;
    }

    public ScpSegmentConstraint(ScpWorldPoint pointMin, ScpWorldPoint pointMax)
    {
        this.pointMin = pointMin;
        this.pointMax = pointMax;
        // Reads both points, so this constructor needs both to be non-null; only the
        // three-argument form allows a missing endpoint.
        direction = (pointMax.GetWorldPosition() - pointMin.GetWorldPosition()).normalized;
    }

    public ScpSegmentConstraint(ScpWorldPoint pointMin, ScpWorldPoint pointMax, Vector3 direction)
    {
        this.pointMin = pointMin;
        this.pointMax = pointMax;
        this.direction = direction.normalized;

    }

    public ScpSegmentConstraint(Scp3DSegment segment)
    {
        this.pointMin = segment.GetPointA();
        this.pointMax = segment.GetPointB();
        direction = (pointMax.GetWorldPosition() - pointMin.GetWorldPosition()).normalized;
    }

    public override Vector3 ApplyConstraint(Vector3 position)
    {
        Vector3 newPosition = position;

        if (pointMin == null)
        {
            if (pointMax == null)
            {
                return newPosition;
            }
            // With only pointMax set, the half-line starts there and runs along -direction, so
            // direction must point from the min end toward the max end.
            return GeometryHelper.NearestPointOnHalfFiniteLine(pointMax.GetWorldPosition(), -direction, newPosition);
        }

        if (pointMax == null)
        {
            return GeometryHelper.NearestPointOnHalfFiniteLine(pointMin.GetWorldPosition(), direction, newPosition);
        }

        return GeometryHelper.NearestPointOnFiniteLine(pointMin.GetWorldPosition(), pointMax.GetWorldPosition(), newPosition);
    }

    public override Vector3 ApplyConstraint(Ray ray, Vector3 currentPosition)
    {
        Vector3 newPosition = ray.origin;
        Vector3 lineDirection = GetDirection();

        // Create a new plane that contains the line and faces the camera
        Vector3 referenceEntityPosition = pointMin != null ? pointMin.GetWorldPosition() : pointMax.GetWorldPosition();
        // The double cross product is perpendicular to the line and lies in the plane of the ray
        // and the line, so the plane contains the line and faces the ray. If the ray is parallel
        // to the line, the normal is zero, the Raycast fails and the ray origin is clamped
        // instead.
        Vector3 normal = Vector3.Cross(Vector3.Cross(ray.direction, lineDirection), lineDirection).normalized;
        Plane plane = new Plane(normal, referenceEntityPosition);

        if (plane.Raycast(ray, out float distance))
        {
            newPosition = ray.GetPoint(distance);
        }

        if (pointMin == null)
        {
            if (pointMax == null)
            {
                return newPosition;
            }
            return GeometryHelper.NearestPointOnHalfFiniteLine(pointMax.GetWorldPosition(), -direction, newPosition);
        }

        if (pointMax == null)
        {
            return GeometryHelper.NearestPointOnHalfFiniteLine(pointMin.GetWorldPosition(), direction, newPosition);
        }

        return GeometryHelper.NearestPointOnFiniteLine(pointMin.GetWorldPosition(), pointMax.GetWorldPosition(), newPosition);
    }

}
