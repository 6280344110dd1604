/*
 * Two position constraints used while dragging points. The first projects onto a plane whose
 * normal is rebuilt on every call, either from a transform axis or from a segment direction. That
 * plane always passes through the position it is given, so a point can only slide within a plane
 * through where it already is. The second fetches a composite design instance through a delegate
 * on each query and hands its segments and points to the base class.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpAdaptativePlaneConstraint : ScpPlaneConstraint
{
    private Scp3DSegment planeNormalSegment;
    private Transform normalVectorTransform;
    private ETransformVector directionTransformVector;

    public ScpAdaptativePlaneConstraint(Scp3DSegment planeNormalSegment) : base(default(Plane))
    {
        this.planeNormalSegment = planeNormalSegment;
    }

    public ScpAdaptativePlaneConstraint(Transform normalVectorTransform, ETransformVector directionTransformVector) : base(default(Plane))
    {
        this.normalVectorTransform = normalVectorTransform;
        this.directionTransformVector = directionTransformVector;
    }

    /// <summary>
    /// Rebuilds the inherited plane through origin. A set transform takes precedence: its FORWARD
    /// or RIGHT axis is used, and any other value falls back to up. Otherwise the segment's world
    /// direction is used. With neither set, the plane keeps its last value, which starts as
    /// default(Plane).
    /// </summary>
    public void UpdatePlane(Vector3 origin)
    {
        if (normalVectorTransform != null)
        {
            Vector3 directionVect = directionTransformVector switch
            {
                ETransformVector.FORWARD => normalVectorTransform.forward,
                ETransformVector.RIGHT => normalVectorTransform.right,
                _ => normalVectorTransform.up
            };

            plane = new Plane(directionVect, origin);
        }
        else if (planeNormalSegment != null)
        {
            Vector3 newNormal = planeNormalSegment.GetWorldDirection();

            plane = new Plane(newNormal, origin);
        }
    }

    public override Vector3 ApplyConstraint(Vector3 position)
    {
        // The plane is rebuilt through position itself, so the closest point on it is position,
        // apart from float rounding.
        UpdatePlane(position);

        return plane.ClosestPointOnPlane(position);
    }

    public override Vector3 ApplyConstraint(Ray ray, Vector3 currentPosition)
    {
        // Example: with normal up and current position (0,1,0), a ray from (0,5,-5) heading along
        // (0,-1,1) meets y = 1 after 4√2 units, at (0,1,-1).
        UpdatePlane(currentPosition);

        if (plane.Raycast(ray, out float dist))
        {
            return ray.GetPoint(dist);
        }

        // Plane.Raycast fails when the ray is parallel to the plane or the plane lies behind it.
        // In that case the ray origin is returned, not the current position.
        return ray.origin;
    }
}

public class ScpCompositeDesignPositionConstraint : ScpOnScreenClosestPositionConstraint
{
    public delegate ScpCompositeDesignInstance GetCompositeDesignInstance();

    private GetCompositeDesignInstance _getCompositeDesignInstance;

    /// <summary>
    /// The base gets default values for its first two arguments; only the ignore delegate is passed
    /// on, since the target lists come from the overrides below.
    /// </summary>
    public ScpCompositeDesignPositionConstraint(GetCompositeDesignInstance getCompositeDesignInstance, GetEntitiesDelegate getEntitiesToIgnore) : base(default, default, getEntitiesToIgnore)
    {
        _getCompositeDesignInstance = getCompositeDesignInstance;
    }

    protected override List<Scp3DSegment> GetAllPossibleSegments()
    {
        List<Scp3DSegment> allSegments = new List<Scp3DSegment>();
        // The instance is fetched anew on every call, so a changed or removed design shows up in
        // the next query. A null instance yields an empty list.
        ScpCompositeDesignInstance compositeDesignInstance = _getCompositeDesignInstance();

        if (compositeDesignInstance == null)
        {
            return allSegments;
        }

        // Size box segments
        allSegments.AddRange(compositeDesignInstance.GetSizeBox().GetCompositeSegments());
        // Sub segments
        allSegments.AddRange(GetSubCompositeSegments(compositeDesignInstance));
        // Column segments
        allSegments.AddRange(GetSubCompositeColumnsSegments(compositeDesignInstance));

        return allSegments;
    }

    public List<Scp3DSegment> GetSubCompositeSegments(ScpCompositeDesignInstance compositeDesignInstance)
    {
        List<Scp3DSegment> segments = new List<Scp3DSegment>();

        segments.AddRange(compositeDesignInstance.GetSubSegments());

        return segments;
    }

    public List<Scp3DSegment> GetSubCompositeColumnsSegments(ScpCompositeDesignInstance compositeDesignInstance)
    {
        List<Scp3DSegment> segments = new List<Scp3DSegment>();
        // One entry per column: only each column's main segment is added.
        List<ScpSimpleColumn> simpleColumns = compositeDesignInstance.GetSubSimpleColumns();

        foreach (ScpSimpleColumn column in simpleColumns)
        {
            segments.Add(column.GetMainSegment());
        }

        return segments;
    }

    protected override List<ScpWorldPoint> GetAllPossibleWorldPoints()
    {
        List<ScpWorldPoint> allPoints = new List<ScpWorldPoint>();
        ScpCompositeDesignInstance compositeDesignInstance = _getCompositeDesignInstance();

        if (compositeDesignInstance == null)
        {
            return allPoints;
        }

        // Border points of every sub surface object are concatenated; points shared by
        // neighbouring surfaces are added once per surface.
        foreach (var surfaceObject in compositeDesignInstance.GetSubSurfaceObjects())
        {
            allPoints.AddRange(surfaceObject.GetBorderPoints());
        }

        return allPoints;
    }
}
