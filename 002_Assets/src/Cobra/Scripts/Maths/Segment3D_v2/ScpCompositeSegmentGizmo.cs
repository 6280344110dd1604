/*
 * A scene gizmo for a composite segment. Create reuses the given gizmo or builds a new GameObject
 * with this component, then runs SetProperties, PreInitialize and Initialize in that order.
 * Initialize hooks both endpoint handles so that when a drag ends, the dragged point's link port
 * is linked to the port its handle last snapped to. GetSnappingSettings builds the nested snapping
 * rules those handles can use, and GetSubGizmoMode decides how endpoint sub-gizmos follow this
 * gizmo's mode.
 */
using HUX.Handles;
using UnityEngine;
using System.Collections.Generic;
using Valnenex.Experience.Utils;

public class ScpCompositeSegmentGizmo : Scp3DSegmentGizmo
{
    public static ScpCompositeSegmentGizmo Create(ScpCompositeSegmentGizmo existingGizmo, ScpTool tool, Transform parentTransform, Scp3DSegment segment, EGizmoMode gizmoMode, bool isSegmentMovable, ScpSegmentVisualParams segmentVisualParams, List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings)
    {
        if (existingGizmo == null)
        {
            GameObject segmentGizmoGameObject = new GameObject("CompositeSegmentGizmo");
            // With no parent the new GameObject stays at the scene root.
            if (parentTransform != null)
            {
                segmentGizmoGameObject.transform.parent = parentTransform;
            }

            existingGizmo = segmentGizmoGameObject.AddComponent<ScpCompositeSegmentGizmo>();
        }

        // Properties are set before PreInitialize and Initialize so both run with the segment and
        // visual parameters already in place.
        existingGizmo.SetProperties(segment, gizmoMode, isSegmentMovable, segmentVisualParams, handlePositionConstraints, handleSnappingSettings);
        existingGizmo.PreInitialize(tool, true);
        existingGizmo.Initialize();
        return existingGizmo;
    }

    // ========== INHERITED : Scp3DSegmentGizmo ==========
    public override void Initialize()
    {
        base.Initialize();

        // Each lambda reads GetPointA or GetPointB when the grab ends, and the point's gizmo and
        // handle must exist when Initialize subscribes.
        this.segment.GetPointA().GetGizmo<ScpWorldPointGizmo>().GetHandle().onEndGrabbing += () => { this.OnSegmentPointEndDragging(this.segment.GetPointA()); };
        this.segment.GetPointB().GetGizmo<ScpWorldPointGizmo>().GetHandle().onEndGrabbing += () => { this.OnSegmentPointEndDragging(this.segment.GetPointB()); };
    }

    // ========== INHERITED : ScpGizmo ==========
    protected override EGizmoMode GetSubGizmoMode(ScpGizmo subGizmo)
    {
        // A disabled parent disables the endpoint gizmos; any other parent mode makes a visible
        // endpoint ACTIVE. Example: a parent in a non-disabled mode with point B hidden gives A
        // ACTIVE and B DISABLED, while sub-gizmos other than the two points take the parent's mode
        // unchanged.
        EGizmoMode childGizmoMode = gizmoMode == EGizmoMode.DISABLED ? EGizmoMode.DISABLED : EGizmoMode.ACTIVE;

        if (subGizmo == this.pointAGizmo)
        {
            if (!this.pointAVisualParams.isVisible) return EGizmoMode.DISABLED;
            return childGizmoMode;
        }
        else if (subGizmo == this.pointBGizmo)
        {
            if (!this.pointBVisualParams.isVisible) return EGizmoMode.DISABLED;
            return childGizmoMode;
        }

        return this.gizmoMode;
    }

    /// <summary>
    /// Builds a tree with every leaf at 0.5f and reading ports through the segment's
    /// GetEntityLinksPorts: four point-group rules combined by FIRST, three port rules combined by
    /// FIRST, and a root combining those two lists by CLOSEST.
    /// </summary>
    public static ScpSnappingSettings GetSnappingSettings(ScpBuildingFloor buildingFloor, ScpCompositeSegment compositeSegment)
    {
        ScpPortGroupSnappingSettings cornerPointGroupsSnappingSettings = new ScpPortGroupSnappingSettings(
            ESnappingPriorityMode.CLOSEST, buildingFloor, 
            "sizebox_anchor_points_group", 0.5f,
            compositeSegment.GetEntityLinksPorts);

        ScpPortSnappingSettings cornerPortsSnappingSettings = new ScpPortGroupSnappingSettings(
            ESnappingPriorityMode.CLOSEST, buildingFloor,
            "sizebox_segments_group", 0.5f,
            compositeSegment.GetEntityLinksPorts);

        ScpPortGroupSnappingSettings segmentPointGroupSnappingSettings = new ScpPortGroupSnappingSettings(
            ESnappingPriorityMode.CLOSEST, buildingFloor,
            ScpCompositeSegment.SEGMENT_POINT_GROUP, 0.5f,
            compositeSegment.GetEntityLinksPorts);
        ScpPortSnappingSettings segmentPortsSnappingSettings = new ScpPortSnappingSettings(
            ESnappingPriorityMode.CLOSEST, buildingFloor,
            ScpCompositeSegment.SEGMENT_PORT, 0.5f,
            compositeSegment.GetEntityLinksPorts);

        ScpPortGroupSnappingSettings simpleColumnPointGroupSnappingSettings = new ScpPortGroupSnappingSettings(
            ESnappingPriorityMode.CLOSEST, buildingFloor,
            "simple_column_segment_points_group", 0.5f,
            compositeSegment.GetEntityLinksPorts);
        ScpPortSnappingSettings simpleColumnPortsSnappingSettings = new ScpPortSnappingSettings(
            ESnappingPriorityMode.CLOSEST, buildingFloor,
            "simple_column_segment_port", 0.5f,
            compositeSegment.GetEntityLinksPorts);

        ScpPortGroupSnappingSettings surfaceBorderPointGroupsSnappingSettings = new ScpPortGroupSnappingSettings(
            ESnappingPriorityMode.CLOSEST, buildingFloor,
            "surface_border_points_group", 0.5f,
            compositeSegment.GetEntityLinksPorts);

        // The group rules are listed in this order under FIRST.
        ScpPortListSnappingSettings pointsSnappingSettings = new ScpPortListSnappingSettings(
            ESnappingPriorityMode.FIRST,
            new List<ScpSnappingSettings>()
            {
            cornerPointGroupsSnappingSettings, segmentPointGroupSnappingSettings, simpleColumnPointGroupSnappingSettings, surfaceBorderPointGroupsSnappingSettings
            });
        ScpPortListSnappingSettings portsSnappingSettings = new ScpPortListSnappingSettings(
            ESnappingPriorityMode.FIRST,
            new List<ScpSnappingSettings>()
            {
            cornerPortsSnappingSettings, segmentPortsSnappingSettings, simpleColumnPortsSnappingSettings
            });

        return new ScpPortListSnappingSettings(
            ESnappingPriorityMode.CLOSEST,
            new List<ScpSnappingSettings>()
            {
            pointsSnappingSettings, portsSnappingSettings
            });
    }

    /// <summary>
    /// Runs when a dragged endpoint is released. If the point has no port, or its handle's last
    /// snapping target is missing or is not a link port, nothing happens; otherwise the point's
    /// port and the target port are passed to TryLinkingPorts, source first.
    /// </summary>
    private void OnSegmentPointEndDragging(ScpWorldPoint segmentPoint)
    {
        ScpEntityLinkPort sourcePort = segment.GetEntityLinksPort(segmentPoint);
        if (sourcePort == null) return;

        // The null-conditional skips the whole chain when the point has no gizmo, leaving the
        // target null.
        ISnappingTarget snappingTarget = segmentPoint.GetGizmo<ScpWorldPointGizmo>()?.GetHandle().GetLastSnappingTarget();
        ScpEntityLinkPort targetPort = snappingTarget as ScpEntityLinkPort;

        if (snappingTarget == null || targetPort == null) return;

        ScpPortLinkerManager.TryLinkingPorts(new ScpEntityLinkPort[2] { sourcePort, targetPort });
    }
}
