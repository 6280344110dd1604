/*
 * Constrains positions to a plane: either a fixed Plane, or, when a grid name is set, a horizontal
 * plane through that grid's origin, looked up on every call.
 */
using Unity.VisualScripting;
using UnityEngine;

public class ScpPlaneConstraint : ScpPositionConstraint
{
    protected string gridName = "";
    protected Plane plane;

    public Plane GetPlane()
    {
        // An empty gridName selects the fixed plane. If the grid lookup returns null, the fixed
        // plane is the fallback, and it is left at its default when the object was built by name.
        if (gridName != "")
        {
            ScpGrid grid = ScpGridManager.GetOrCreateGrid(gridName);
            if (grid == null)
            {
                return plane;
            }

            Vector3 gridOrigin = grid.GetOrigin();
            return new Plane(Vector3.up, gridOrigin);
        }
        return plane;
    }

    public ScpPlaneConstraint(Plane plane)
    {
        this.plane = plane;
    }

    public ScpPlaneConstraint(string gridName)
    {
        this.gridName = gridName;
    }

    public override Vector3 ApplyConstraint(Vector3 position)
    {
        return GetPlane().ClosestPointOnPlane(position);
    }

    public override Vector3 ApplyConstraint(Ray ray, Vector3 currentPosition)
    {
        if (GetPlane().Raycast(ray, out float distance))
        {

            return ray.GetPoint(distance);
        }
        // When the ray is parallel to the plane or points away from it, the ray origin is returned
        // unchanged.
        return ray.origin;
    }
}
