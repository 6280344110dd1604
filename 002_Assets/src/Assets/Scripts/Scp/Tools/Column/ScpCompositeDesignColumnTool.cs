/*
 * Column placement tool used inside a composite design instance. The instance lives in a field set
 * from outside. The position constraint reads it through a method group, so it sees whichever
 * instance is current when it is evaluated. Snapping builds two lists, point-like targets and
 * segment-like targets, each resolved with FIRST priority. It then picks the CLOSEST of the two
 * results. After every successful creation the tool starts a new one, so columns can be placed one
 * after another.
 */
using System.Collections.Generic;
using ScpColumnDesignTool;
using UnityEngine;

public class ScpCompositeDesignColumnTool : ScpSimpleColumnTool
{
    private ScpCompositeDesignInstance _currentCompositeDesignInstance;
    // SETUP
    public ScpCompositeDesignInstance GetCurrentCompositeDesignInstance() => _currentCompositeDesignInstance;
    public void SetCurrentCompositeDesignInstance(ScpCompositeDesignInstance compositeDesignInstance) =>
        _currentCompositeDesignInstance = compositeDesignInstance;

    public override void CleanTool()
    {
        // Cleaning only cancels any column creation in progress; the base CleanTool is not called.
        CancelEntityCreation();
    }
    
    public override bool EndCreatingEntity()
    {
        if (!base.EndCreatingEntity())
        {
            return false;
        }

        // Creation restarts only after a successful end; a failed end returns false and leaves the
        // tool as it is.
        StartCreatingEntity();
        return true;
    }

    protected override List<ScpPositionConstraint> GetColumnPositionConstraints(ScpSimpleColumn simpleColumn, EColumnPlacementMode placementMode)
    {
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();
        // The constraint gets the design instance through a delegate, plus a list holding only the
        // column being placed. That list is rebuilt on each call.
        constraints.Add(new ScpCompositeDesignPositionConstraint(GetCurrentCompositeDesignInstance,
        () => {
            var gameobjects = new List<IScpEntity>();
            gameobjects.Add(simpleColumn);
            return gameobjects;
        }));
        return constraints;
    }

    protected override ScpSnappingSettings GetColumnSnappingSettings(ScpSimpleColumn simpleColumn, ScpBuildingFloor buildingFloor)
    {
        ScpPortSnappingSettings.GetEntityLinkPortsDelegate getEntityLinksPortsDelegate = () =>
        {
            // A null column makes the delegate return null rather than an empty list.
            return simpleColumn?.GetEntityLinksPorts();
        };

        // All six port settings use CLOSEST priority on the given building floor with the same 0.5
        // argument. They differ only in the port or group name they target.
        var colliderSizeboxPointPorts = new ScpPortGroupSnappingSettings(
            ESnappingPriorityMode.CLOSEST,
            buildingFloor,
            "sizebox_anchor_points_group",
            0.5f,
            getEntityLinksPortsDelegate
        );

        var colliderSizeboxOutlinePorts = new ScpPortGroupSnappingSettings(
            ESnappingPriorityMode.CLOSEST,
            buildingFloor,
            "sizebox_segments_group",
            0.5f,
            getEntityLinksPortsDelegate
        );

        var compositeSegmentPointPorts = new ScpPortGroupSnappingSettings(
            ESnappingPriorityMode.CLOSEST,
            buildingFloor,
            "composite_segment_point_group",
            0.5f,
            getEntityLinksPortsDelegate
        );

        var compositeSegmentPointPort = new ScpPortSnappingSettings(
            ESnappingPriorityMode.CLOSEST,
            buildingFloor,
            "composite_segment_port",
            0.5f,
            getEntityLinksPortsDelegate
        );

        var columnSegmentPointPort = new ScpPortSnappingSettings(
            ESnappingPriorityMode.CLOSEST,
            buildingFloor,
            "simple_column_segment_port",
            0.5f,
            getEntityLinksPortsDelegate
        );

        var surfaceBorderPointPorts = new ScpPortGroupSnappingSettings(
            ESnappingPriorityMode.CLOSEST,
            buildingFloor,
            "surface_border_points_group",
            0.5f,
            getEntityLinksPortsDelegate
        );

        // Point targets in order: sizebox anchor points, composite segment points, surface border
        // points.
        var prioritySnapGroupPoints = new ScpPortListSnappingSettings(
            ESnappingPriorityMode.FIRST,
            new List<ScpSnappingSettings>()
            {
                colliderSizeboxPointPorts,
                compositeSegmentPointPorts,
                surfaceBorderPointPorts
            }
        );

        // Segment targets in order: sizebox outline segments, the composite segment port, the
        // simple column segment port.
        var prioritySnapGroupPorts = new ScpPortListSnappingSettings(
            ESnappingPriorityMode.FIRST,
            new List<ScpSnappingSettings>()
            {
                colliderSizeboxOutlinePorts,
                compositeSegmentPointPort,
                columnSegmentPointPort
            }
        );

        // Chooses whichever of the two FIRST-priority lists gives the closer snap.
        var combinedSnapSettings = new ScpPortListSnappingSettings(ESnappingPriorityMode.CLOSEST, new List<ScpSnappingSettings>()
        {
            prioritySnapGroupPoints,
            prioritySnapGroupPorts
        });

        return combinedSnapSettings;
    }
}
