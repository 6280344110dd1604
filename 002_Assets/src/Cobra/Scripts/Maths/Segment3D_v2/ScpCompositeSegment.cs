/*
 * A segment entity made of two world points, built by static Create methods that either fill a
 * given instance or a new one and then initialize it. It offers three link ports: one for the
 * whole segment and one per endpoint, and both endpoint ports carry SEGMENT_POINT_GROUP so
 * snapping settings can address them as a group. Key infos are assembled from both points' key
 * infos, and the gizmo and inspector hooks produce composite-specific types.
 */
using UnityEngine;
using System.Collections.Generic;
using Valnenex.Experience.Utils;

public class ScpCompositeSegment : Scp3DSegment
{
    // CONSTANTS
    public const string SEGMENT_PORT = "composite_segment_port";
    public const string POINT_A_PORT = "composite_point_a_port";
    public const string POINT_B_PORT = "composite_point_b_port";
    public const string SEGMENT_POINT_GROUP = "composite_segment_point_group";

    // CONSTRUCTORS
    public static ScpCompositeSegment CreateEmpty(IScpEntity segmentParentEntity, ScpMBEntity worldPointTransformOriginEntity)
    {
        // Both endpoints start at the origin's zero point, giving a zero-length segment.
        return CreateEmpty(segmentParentEntity, worldPointTransformOriginEntity, Vector3.zero, Vector3.zero);
    }
    public static ScpCompositeSegment CreateEmpty(IScpEntity segmentParentEntity, ScpMBEntity worldPointTransformOriginEntity, Vector3 from, Vector3 to)
    {
        // Each endpoint is made from a position relative to the origin entity and given the
        // segment's parent; the segment itself is then created with point control and registration
        // both on.
        ScpWorldPoint pointA = ScpWorldPoint.CreateWorld(from, worldPointTransformOriginEntity, segmentParentEntity, -1, true);
        ScpWorldPoint pointB = ScpWorldPoint.CreateWorld(to, worldPointTransformOriginEntity, segmentParentEntity, -1, true);
        return ScpCompositeSegment.Create(null, pointA, pointB, segmentParentEntity, true, -1, true);
    }
    /// <summary>
    /// Reuses existingSegment when given, otherwise makes a new one. ID and registration flag are
    /// set before SetProperties and Initialize so both are already in place when initialization
    /// runs; newEntityID defaults to -1.
    /// </summary>
    public static ScpCompositeSegment Create(ScpCompositeSegment existingSegment, ScpWorldPoint newPointA, ScpWorldPoint newPointB, IScpEntity parentEntity = null, bool hasControlOverPoints = true, int newEntityID = -1, bool shouldRegisterEntity = false)
    {
        if (existingSegment == null)
            existingSegment = new ScpCompositeSegment();

        existingSegment.SetEntityID(newEntityID);
        existingSegment.SetShouldRegisterEntity(shouldRegisterEntity);
        existingSegment.SetProperties(newPointA, newPointB, parentEntity, hasControlOverPoints);
        existingSegment.Initialize();

        return existingSegment;
    }

    // ========== INHERITED : Scp3DSegment ==========
    public override ScpInspectorDescriptor GetInspectorDescriptor()
    {
        return new ScpCompositeSegmentInspectorDescriptor(this);
    }
    public override Scp3DSegmentGizmo InitializeGizmo(Transform parentTransform, ScpTool tool, EGizmoMode gizmoMode, bool isSegmentMovable, ScpSegmentVisualParams segmentVisualParams, List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings, string entityName = "")
    {
        // The current gizmo is passed in so Create refills it instead of making a new GameObject;
        // the result is then stored as this segment's gizmo.
        ScpCompositeSegmentGizmo segmentGizmo = ScpCompositeSegmentGizmo.Create(GetGizmo() as ScpCompositeSegmentGizmo, tool, parentTransform, this, gizmoMode, isSegmentMovable, segmentVisualParams, handlePositionConstraints, handleSnappingSettings);
        SetGizmo(segmentGizmo);
        return segmentGizmo;
    }
    public override ScpEntityKeyInfos GetKeyInfos()
    {
        // The `as` casts give null when a point's key infos are of another type, and that null
        // goes into the composite key infos.
        ScpWorldPointKeyInfos pointAKeyInfos = pointA.GetKeyInfos() as ScpWorldPointKeyInfos;
        ScpWorldPointKeyInfos pointBKeyInfos = pointB.GetKeyInfos() as ScpWorldPointKeyInfos;
        return ScpCompositeSegmentKeyInfos.Create(GetEntityID(), pointAKeyInfos, pointBKeyInfos, this.HasControlOverPoints());
    }

    public override void CreateEntityLinkPorts(ScpBuildingFloor buildingFloor)
    {
        // Old ports are deleted first so repeated calls do not pile up ports.
        DeleteEntityLinkPorts();

        // Create own port
        entityLinksPorts.Add(new ScpPositionLinkPort(SEGMENT_PORT, this, () => { return this; }, new ScpSegmentSnapHandler(() => { return this; }), buildingFloor, (string)null));

        // Create points' ports
        entityLinksPorts.Add(new ScpPositionLinkPort(POINT_A_PORT, this, this.GetPointA, new ScpWorldPointSnapHandler(this.GetPointA), buildingFloor, new List<string>() { SEGMENT_POINT_GROUP }));
        // The endpoint ports take GetPointA and GetPointB as delegates, so they resolve the
        // current point each time they are used rather than the point at creation.
        entityLinksPorts.Add(new ScpPositionLinkPort(POINT_B_PORT, this, this.GetPointB, new ScpWorldPointSnapHandler(this.GetPointB), buildingFloor, new List<string>() { SEGMENT_POINT_GROUP }));

        // Base ports are added after the three composite ports.
        base.CreateEntityLinkPorts(buildingFloor);
    }
}
