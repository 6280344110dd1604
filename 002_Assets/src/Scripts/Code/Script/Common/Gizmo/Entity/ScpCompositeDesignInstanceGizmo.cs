/*
 * Editor gizmo for a composite design instance, made up of a size box gizmo plus the gizmos
 * already held by the instance's sub-elements. Create reuses or builds a GameObject with this
 * component, then calls PreInitialize, SetProperties and Initialize in that order, and Initialize
 * builds the size box gizmo before the base setup runs. Handle and sub-gizmo queries walk the
 * instance's sub-segments, spawners and columns on each call and collect whatever gizmos exist.
 * The segment-gathering helpers feed position constraints through lambdas, which rerun the
 * gathering each time they are invoked and so see the instance's current sub-elements.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serializable so Unity can store it in inspector fields; within this class only the anchor size
/// box params are read.
/// </summary>
[System.Serializable]
public class ScpCompositeDesignVisualParams
{
    public ScpSizeBoxVisualParams anchorSizeBoxVisualParams;
    public ScpSegmentVisualParams  subSegmentVisualParams;
    public ScpDesignSpawnerVisualParams  subDesignSpawnerVisualParams;

    public ScpCompositeDesignVisualParams(ScpSizeBoxVisualParams anchorSizeBoxVisualParams, ScpSegmentVisualParams subSegmentVisualParams, ScpDesignSpawnerVisualParams subDesignSpawnerVisualParams)
    {
        this.anchorSizeBoxVisualParams = anchorSizeBoxVisualParams;
        this.subSegmentVisualParams = subSegmentVisualParams;
        this.subDesignSpawnerVisualParams = subDesignSpawnerVisualParams;
    }
}

public class ScpCompositeDesignInstanceGizmo : ScpGizmo
{
    /// <summary>
    /// Assigned by InitializeSizeBoxGizmo during Initialize; GetSubGizmos and Delete test it before
    /// using it.
    /// </summary>
    private ScpSizeBoxGizmo              sizeBoxGizmo;
    private ScpCompositeDesignVisualParams   compositeDesignVisualParams;

    private ScpCompositeDesignInstance       compositeDesignInstance;
    
    public ScpCompositeDesignInstance GetCompositeDesignInstance()
    {
        return compositeDesignInstance;
    }

    public override IScpEntity GetAssociatedEntity()
    {
        return GetCompositeDesignInstance();
    }

    /// <summary>
    /// Starts with the size box handles, then adds handles from every sub-segment, spawner, simple,
    /// linked and chained column that has a gizmo; elements without one add nothing. sizeBoxGizmo
    /// is read without a null check, so Initialize must already have run.
    /// </summary>
    public override List<ScpGizmoHandle> GetAllGizmosHandles()
    {
        List<ScpGizmoHandle> gizmoHandles = new List<ScpGizmoHandle>();

        gizmoHandles.AddRange(sizeBoxGizmo.GetAllGizmosHandles());

        foreach (Scp3DSegment subSegment in compositeDesignInstance.GetSubSegments())
        {
            if (subSegment.GetGizmo() != null)
                gizmoHandles.AddRange(subSegment.GetGizmo().GetAllGizmosHandles());
        }

        foreach (ScpDesignSpawner subSpawner in compositeDesignInstance.GetSubDesignSpawners())
        {
            if (subSpawner.GetGizmo() != null)
                gizmoHandles.AddRange(subSpawner.GetGizmo()?.GetAllGizmosHandles());
        }

        foreach (ScpSimpleColumn simpleColumn in compositeDesignInstance.GetSubSimpleColumns())
        {
            if (simpleColumn.GetGizmo() != null)
                gizmoHandles.AddRange(simpleColumn.GetGizmo().GetAllGizmosHandles());
        }

        foreach (ScpLinkedColumn linkedColumn in compositeDesignInstance.GetSubLinkedColumns())
        {
            if (linkedColumn.GetGizmo() != null)
                gizmoHandles.AddRange(linkedColumn.GetGizmo().GetAllGizmosHandles());
        }

        foreach (ScpChainedColumn chainedColumn in compositeDesignInstance.GetSubChainedColumns())
        {
            if (chainedColumn.GetGizmo() != null)
                gizmoHandles.AddRange(chainedColumn.GetGizmo().GetAllGizmosHandles());
        }

        return gizmoHandles;
    }

    /// <summary>
    /// Returns the size box gizmo, if any, followed by the sub-segment and sub-spawner gizmos;
    /// column gizmos are not part of this list.
    /// </summary>
    public override List<ScpGizmo> GetSubGizmos()
    {
        List<ScpGizmo> gizmos = new List<ScpGizmo>();

        if (sizeBoxGizmo != null)
            gizmos.Add(sizeBoxGizmo);

        foreach (Scp3DSegment subSegment in compositeDesignInstance.GetSubSegments())
        {
            if (subSegment.GetGizmo() != null)
                gizmos.Add(subSegment.GetGizmo());
        }

        foreach (ScpDesignSpawner subSpawner in compositeDesignInstance.GetSubDesignSpawners())
        {
            if (subSpawner.GetGizmo() != null)
                gizmos.Add(subSpawner.GetGizmo());
        }

        return gizmos;
    }

    /// <summary>
    /// A null instance yields null and creates nothing. With no existing gizmo, a new GameObject
    /// named after the instance plus "Gizmo" is built; SetProperties must come before Initialize,
    /// because Initialize reads the instance and visual params it stores.
    /// </summary>
    public static ScpCompositeDesignInstanceGizmo Create(ScpCompositeDesignInstanceGizmo existingGizmo, ScpTool tool, Transform parentTransform, ScpCompositeDesignInstance compositeDesignInstance, EGizmoMode gizmoMode, ScpCompositeDesignVisualParams compositeDesignVisualParams)
    {
        if (compositeDesignInstance == null)
            return null;

        if (existingGizmo == null)
        {
            GameObject gameObject = new GameObject(compositeDesignInstance.name + "Gizmo");
            existingGizmo = gameObject.AddComponent<ScpCompositeDesignInstanceGizmo>();
        }

        // With no parent given, a reused gizmo keeps whatever parent it already had.
        if (parentTransform != null)
            existingGizmo.transform.parent = parentTransform;

        existingGizmo.PreInitialize(tool);
        existingGizmo.SetProperties(gizmoMode, compositeDesignInstance, compositeDesignVisualParams);
        existingGizmo.Initialize();

        return existingGizmo;
    }


    public void SetProperties(EGizmoMode gizmoMode, ScpCompositeDesignInstance compositeDesignInstance, ScpCompositeDesignVisualParams compositeDesignVisualParams)
    {
        this.compositeDesignInstance = compositeDesignInstance;
        this.compositeDesignVisualParams = compositeDesignVisualParams;
        this.gizmoMode = gizmoMode;
    }

    public override void Initialize()
    {
        InitializeSizeBoxGizmo();

        base.Initialize();
    }

    /// <summary>
    /// Unity's bool conversion of sizeBoxGizmo is false for null or destroyed objects; sub-gizmos
    /// that are missing are skipped by the null-conditional calls before the base deletion.
    /// </summary>
    public override void Delete()
    {
        if(sizeBoxGizmo)
            sizeBoxGizmo.Delete();

        foreach(ScpCompositeSegment subSegment in compositeDesignInstance.GetSubSegments())
            subSegment.GetGizmo()?.Delete();

        foreach (ScpDesignSpawner subSpawner in compositeDesignInstance.GetSubDesignSpawners())
            subSpawner.GetGizmo()?.Delete();

        base.Delete();
    }

    /// <summary>
    /// The anchor is held to a plane built from the perspective camera's transform and its forward
    /// axis; the controller returned by GetRef is dereferenced without a check.
    /// </summary>
    private List<ScpPositionConstraint> GetAnchorPositionConstraints()
    {
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();

        CameraController cameraController = CameraController.GetRef(ECameraMode.PERSPECTIVE);

        constraints.Add(new ScpAdaptativePlaneConstraint(cameraController.transform, ETransformVector.FORWARD));

        return constraints;
    }

    /// <summary>
    /// A null argument becomes an empty ignore list, so nothing is excluded.
    /// </summary>
    public List<Scp3DSegment> GetOtherSubSegments(Scp3DSegment subSegmentToIgnore = null)
    {
        List<Scp3DSegment> subSegmentsToIgnore = new List<Scp3DSegment>();

        if (subSegmentToIgnore != null)
            subSegmentsToIgnore.Add(subSegmentToIgnore);

        return GetOtherSubSegments(subSegmentsToIgnore);
    }

    /// <summary>
    /// Gathers the direct sub-segments, then the main segment of each simple column and of each
    /// column inside linked and chained columns, skipping any listed in the ignore list (null
    /// ignores nothing). Example: sub-segment S1 and a simple column with main segment M, ignoring
    /// [S1], give [M]. A segment reachable by two paths would appear twice.
    /// </summary>
    public List<Scp3DSegment> GetOtherSubSegments(List<Scp3DSegment> subSegmentsToIgnore)
    {
        List<Scp3DSegment> subSegments = new List<Scp3DSegment>();

        foreach (Scp3DSegment segment in compositeDesignInstance.GetSubSegments())
        {
            if (subSegmentsToIgnore == null || !subSegmentsToIgnore.Contains(segment))
                subSegments.Add(segment);
        }

        foreach (ScpSimpleColumn simpleColumn in compositeDesignInstance.GetSubSimpleColumns())
        {
            if (subSegmentsToIgnore == null || !subSegmentsToIgnore.Contains(simpleColumn.GetMainSegment()))
                subSegments.Add(simpleColumn.GetMainSegment());
        }

        foreach (ScpLinkedColumn linkedColumn in compositeDesignInstance.GetSubLinkedColumns())
        {
            foreach(ScpSimpleColumn simpleColumn in linkedColumn.GetColumns())
            {
                if (subSegmentsToIgnore == null || !subSegmentsToIgnore.Contains(simpleColumn.GetMainSegment()))
                    subSegments.Add(simpleColumn.GetMainSegment());
            } 
        }
            
        foreach (ScpChainedColumn chainedColumn in compositeDesignInstance.GetSubChainedColumns())
        {
            foreach (ScpSimpleColumn simpleColumn in chainedColumn.GetColumns())
            {
                if (subSegmentsToIgnore == null || !subSegmentsToIgnore.Contains(simpleColumn.GetMainSegment()))
                    subSegments.Add(simpleColumn.GetMainSegment());
            }
        }

        return subSegments;
    }

    public List<Scp3DSegment> GetAllOtherSegments(Scp3DSegment segmentToIgnore = null)
    {
        List<Scp3DSegment> segmentsToIgnore = new List<Scp3DSegment>();

        if (segmentToIgnore != null)
            segmentsToIgnore.Add(segmentToIgnore);

        return GetAllOtherSegments(segmentsToIgnore);
    }

    /// <summary>
    /// The size box's composite segments come first, filtered by the same ignore list, followed by
    /// the sub-element segments from GetOtherSubSegments.
    /// </summary>
    public List<Scp3DSegment> GetAllOtherSegments(List<Scp3DSegment> segmentsToIgnore)
    {
        List<Scp3DSegment> segments = new List<Scp3DSegment>();

        foreach(var sizeBoxSegment in compositeDesignInstance.GetSizeBox().GetCompositeSegments())
        {
            if(segmentsToIgnore == null || !segmentsToIgnore.Contains(sizeBoxSegment))
                segments.Add(sizeBoxSegment);
        }

        segments.AddRange(GetOtherSubSegments(segmentsToIgnore));

        return segments;
    }

    /// <summary>
    /// Covers direct sub-segments only, not column segments, adding point A then point B for each
    /// one except the given segment.
    /// </summary>
    public List<ScpWorldPoint> GetOtherSubSegmentsWorldPoints(Scp3DSegment subSegment)
    {
        List<ScpWorldPoint> worldPoints = new List<ScpWorldPoint>();
        
        foreach (Scp3DSegment su in compositeDesignInstance.GetSubSegments())
        {
            if (su == subSegment)
                continue;

            worldPoints.Add(su.GetPointA());
            worldPoints.Add(su.GetPointB());
        }

        return worldPoints;
    }

    /// <summary>
    /// The lambda captures the segment, so every evaluation recollects all segments except that
    /// one; passing null excludes none.
    /// </summary>
    public List<ScpPositionConstraint> GetSubSegmentPositionConstraints(Scp3DSegment segment)
    {
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();

        constraints.Add(new ScpSegmentsPositionConstraint(() => GetAllOtherSegments(segment)));

        return constraints;
    }

    /// <summary>
    /// No segment is excluded, so a spawner is constrained against the size box and every
    /// sub-element segment.
    /// </summary>
    public List<ScpPositionConstraint> GetDesignSpawnerPositionConstraints()
    {
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();

        constraints.Add(new ScpSegmentsPositionConstraint(() => GetAllOtherSegments()));

        return constraints;
    }

    public List<ScpPositionConstraint> GetSimpleColumnPositionConstraints(ScpSimpleColumn simpleColumn)
    {
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();

        // Excludes the column's own main segment from the candidate segments.
        constraints.Add(new ScpSegmentsPositionConstraint(() => GetAllOtherSegments(simpleColumn.GetMainSegment())));

        return constraints;
    }

    public List<ScpPositionConstraint> GetLinkedColumnPositionConstraints(ScpLinkedColumn linkedColumn)
    {
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();

        // With a null linked column, the null-conditional call passes a null list, which the
        // overload treats as excluding nothing.
        constraints.Add(new ScpSegmentsPositionConstraint(() => GetAllOtherSegments(linkedColumn?.GetMainSegments())));

        return constraints;
    }

    public List<ScpPositionConstraint> GetSurfaceObjectPositionConstraints(ScpSurfaceObject surfaceObject)
    {
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();

        // Delegates with null, giving constraints against every segment with none excluded.
        constraints.AddRange(GetSubSegmentPositionConstraints(null));

        return constraints;
    }

    /// <summary>
    /// Reads the instance and visual params stored by SetProperties. The size box gizmo is parented
    /// to this gizmo's transform and is always ACTIVE, whatever mode this gizmo was given.
    /// </summary>
    private void InitializeSizeBoxGizmo()
    {
        ScpSizeBox sizeBox = compositeDesignInstance.GetSizeBox();
        sizeBoxGizmo = sizeBox.InitializeGizmo(GetToolOwner(), transform, EGizmoMode.ACTIVE, compositeDesignVisualParams.anchorSizeBoxVisualParams, GetAnchorPositionConstraints());
    }

    public override void UpdateGizmos()
    {
       
    }
}
