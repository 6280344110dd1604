/*
 * Tool for placing free columns from column presets. Columns are built by ScpFreeColumn.Create in
 * free composite placement mode, reusing the preview column when it is a free column. Finishing a
 * column parents it to the current building floor and calls ScpUndoRedoManager.ActionDone.
 * Positions come from a raycast constraint on the Default layer that carries a global plane
 * constraint. Snapping combines wall, stair, column and floor ports with a global grid and keeps
 * the closest result. Creation restarts after each successful end.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpFreeColumnTool : ScpSimpleColumnTool
{
    public override List<ELibraryAssetType> GetLibraryAssetTypes()
    {
        return new List<ELibraryAssetType>()
        { ELibraryAssetType.COLUMN_PRESET };
    }

    public override void InitializeTool()
    {
        base.InitializeTool();
    }
    
    protected override ScpSimpleColumn CreateSimpleColumnFromParams(ScpSimpleColumn simpleColumnPreview, IScpEntity parentEntity,
        ScpSimpleColumnPreset simpleColumnPreset, Scp3DSegment mainSegment,
        int generationSeed, bool shouldRegisterColumn, EColumnAlignementMode alignementMode, EColumnLengthMode lengthMode, float currentRotation)
    {
        // A preview that is not a free column becomes null, so the factory builds a new column.
        // The entity ID is -1, and registration follows shouldRegisterColumn.
        return ScpFreeColumn.Create(simpleColumnPreview as ScpFreeColumn, parentEntity, simpleColumnPreset, mainSegment,
            generationSeed, alignementMode, lengthMode, currentRotation, EColumnPlacementMode.FREE_COMPOSITE_DESIGN, -1, shouldRegisterColumn);
    }

    protected override ScpSimpleColumn CompleteSimpleColumnCreation(Scp3DSegment simpleColumnSegmentPreview, IScpEntity parentEntity = null)
    {
        // The parentEntity argument is ignored; the current building floor is always passed to the
        // base. ActionDone runs only after the base call returns.
        var column = base.CompleteSimpleColumnCreation(simpleColumnSegmentPreview, ScpLevelManager.GetCurrentBuildingFloor());
        ScpUndoRedoManager.ActionDone();
        return column;
    }
    
    public override bool EndCreatingEntity()
    {
        if (!base.EndCreatingEntity())
        {
            return false;
        }

        // Starting a new creation right away lets the user place several columns in a row.
        StartCreatingEntity();
        return true;
    }
    
    ////// Position and snapping
    protected override List<ScpPositionConstraint> GetColumnPositionConstraints(ScpSimpleColumn simpleColumn, EColumnPlacementMode placementMode)
    {
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();
        // The raycast hits only the Default layer and carries a nested plane constraint on
        // "Global".
        constraints.Add(new ScpRayCastingPositionConstraint(LayerMask.GetMask("Default"), 
        new List<ScpPositionConstraint>() { new ScpPlaneConstraint("Global") }));
        return constraints;
    }

    protected override ScpSnappingSettings GetColumnSnappingSettings(ScpSimpleColumn simpleColumn, ScpBuildingFloor buildingFloor)
    {
        ScpPortSnappingSettings.GetEntityLinkPortsDelegate getEntityLinksPortsDelegate = () =>
        {
            // Unlike the composite tool, a null column yields an empty port list instead of null.
            return simpleColumn != null ? simpleColumn.GetEntityLinksPorts() : new List<ScpEntityLinkPort>();
        };

        // Point ports of walls, stairs, columns and floor borders, resolved with FIRST priority
        // across the listed group names, using 0.5.
        var columnSegmentPointPorts = new ScpPortGroupSnappingSettings(
            ESnappingPriorityMode.FIRST,
            buildingFloor,
            new List<string>()
            {
                "wall_sub_segment_point_ports_group",
                "stair_points_group",
                "simple_column_segment_points_group",
                "floor_border_points_group"
            },
            0.5f,
            getEntityLinksPortsDelegate
        );

        // Segment ports of the same kinds of entity, using the smaller 0.4.
        var columnSegmentPorts = new ScpPortGroupSnappingSettings(
            ESnappingPriorityMode.FIRST,
            buildingFloor,
            new List<string>()
            {
                "wall_sub_outer_segment_ports_group",
                "stair_segments_group",
                "simple_column_segment_port",
                "floor_border_segments_group"
            },
            0.4f,
            getEntityLinksPortsDelegate
        );

        // Surface ports of walls and stairs, using only 0.05.
        var columnSurfacePorts = new ScpPortGroupSnappingSettings(
            ESnappingPriorityMode.FIRST,
            buildingFloor,
            new List<string>()
            {
                "wall_surface_object_ports_group",
                "stair_surfaces_group",
            },
            0.05f,
            getEntityLinksPortsDelegate
        );

        // Grid snapping on the "Global" grid with 0.5 serves as one more candidate beside the
        // ports.
        var gridSnapping = new ScpSnapHandlerSnappingSettings(new ScpGridSnapHandler("Global"), 0.5f);
        // The closest result among the three port groups and the grid wins.
        var combinedSnapSettings = new ScpPortListSnappingSettings(ESnappingPriorityMode.CLOSEST, new List<ScpSnappingSettings>()
        {
            columnSegmentPointPorts,
            columnSegmentPorts,
            columnSurfacePorts,
            gridSnapping
        });

        return combinedSnapSettings;
    }
}
