/*
 * Runs a list of position constraints in order, each one taking the previous one's output; a null
 * list returns the input position or ray origin unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ScpConstraintApplier
{
    public static Vector3 ApplyPositionConstraints(Vector3 position, List<ScpPositionConstraint> constraints)
    {
        if (constraints == null) return position;

        foreach (ScpPositionConstraint constraint in constraints)
        {
            position = constraint.ApplyConstraint(position);
        }

        return position;
    }

    public static Vector3 ApplyPositionConstraints(this Ray ray, List<ScpPositionConstraint> constraints, Vector3 currentPosition)
    {
        if (constraints == null) return ray.origin;

        foreach (ScpPositionConstraint constraint in constraints)
        {
            // Each later constraint gets the ray with its origin moved to the previous output,
            // while currentPosition stays the value passed in.
            ray.origin = constraint.ApplyConstraint(ray, currentPosition);
        }

        return ray.origin;
    }
}
