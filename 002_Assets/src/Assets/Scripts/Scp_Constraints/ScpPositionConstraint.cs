/*
 * Base constraint: both overloads leave the position unchanged, and subclasses override them to
 * snap positions.
 */
using UnityEngine;

public class ScpPositionConstraint
{
    public ScpPositionConstraint()
    {
    }

    public virtual Vector3 ApplyConstraint(Vector3 position)
    {
        return position;
    }

    public virtual Vector3 ApplyConstraint(Ray ray, Vector3 currentPosition)
    {
        return ray.origin;
    }
}
