/*
 * Drives interactive creation of a linked column, a pair of simple columns built from two preview
 * segments, and wires selection, deletion, gizmos and snapping for existing ones.
 * StartCreatingEntity spawns two zero-length preview segments, and ScpUpdate moves them every
 * frame through UpdateLinkedColumnCreationPreview. Each creation click in
 * OnLinkedColumnCreationActionInput advances a three-step state held in hasCreatedFirstPoint and
 * hasCreatedSecondPoint. The first two clicks fix column A's ends; the third places column B as a
 * translated copy of A and calls EndCreatingEntity, which turns the previews into real columns
 * through CompleteLinkedColumnCreation. The port under the cursor is remembered at each click so
 * the new columns can be linked to the ports they snapped onto.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScpLinkedColumnTool : ScpTool
{
    protected ScpLinkedColumnInspectorComponentOld inspectorComponentOld;

    #region COLUMN PART

    private ScpCompositeDesignInstance _currentCompositeDesignInstance = null;

    /// <summary>
    /// Preset looked up in the simple column preset library when columns are built; starts at the
    /// simple column tool's default.
    /// </summary>
    private int _currentColumnPresetID = ScpSimpleColumnTool.DEFAULT_COLUMN_PRESET_ID;

    protected ScpLinkedColumnToolParams linkedColumnToolParams;
    
    #endregion

    #region COLUMN CREATION PREVIEW

    /// <summary>
    /// Preview segments exist only between StartCreatingEntity and the end or cancel of creation,
    /// and are set and cleared together.
    /// </summary>
    protected Scp3DSegment columnAPreview = null;
    protected Scp3DSegment columnBPreview = null;

    /// <summary>
    /// Port snapped to at the first click; later linked to column A's point A port.
    /// </summary>
    protected ScpEntityLinkPort linkedColumnPreviewSnappingFirstTarget = null;
    /// <summary>
    /// Port snapped to at the second click; later linked to column A's point B port.
    /// </summary>
    protected ScpEntityLinkPort linkedColumnPreviewSnappingSecondTarget = null;
    /// <summary>
    /// Snapping target of the latest preview frame, overwritten every update and null when the snap
    /// result is not a port; at the third click it becomes column B's point A link.
    /// </summary>
    protected ScpEntityLinkPort  linkedColumnPreviewSnappingTarget = null;

    /// <summary>
    /// Click-step flags: neither is set before the first click, only the first after it, both after
    /// the second; StartCreatingEntity resets them.
    /// </summary>
    protected bool hasCreatedFirstPoint = false;
    protected bool hasCreatedSecondPoint = false;
    protected bool isCreatingLinkedColumn = false;

    #endregion

    #region TOOL CHANGES

    public override ScpToolParams GetToolParams()
    {
        return linkedColumnToolParams;
    }

    #endregion

    #region COLUMN GETTERS/SETTERS

    public ScpCompositeDesignInstance GetCurrentCompositeDesignInstance()
    {
        return _currentCompositeDesignInstance;
    }

    public void SetCurrentCompositeDesignInstance( ScpCompositeDesignInstance compositeDesignInstance)
    {
        _currentCompositeDesignInstance = compositeDesignInstance;
    }

    public int GetCurrentColumnPresetID()
    {
        return _currentColumnPresetID;
    }

    public void SetCurrentColumnPresetID(int columnPresetID)
    {
        _currentColumnPresetID = columnPresetID;
    }

    #endregion

    #region INITIALIZING

    /// <summary>
    /// Runs the base update first, then moves the preview, so the preview tracks the mouse every
    /// tick while creating.
    /// </summary>
    protected override void ScpUpdate()
    {
        base.ScpUpdate();
        UpdateLinkedColumnCreationPreview();
        
    }

    public override void SetProperties(ScpToolParams toolParams, EToolName toolName)
    {
        base.SetProperties(toolParams, toolName);

        // A direct cast, so params of another type throw InvalidCastException here; GetToolParams
        // later hands back this same object.
        linkedColumnToolParams = (ScpLinkedColumnToolParams) toolParams;
    }
    
    public override void InitializeTool()
    {
        base.InitializeTool();
        	
        // Two selection handlers at priorities 5 and 6 with opposite flags, then creation, cancel,
        // escape and delete actions; the creation click only acts while isCreatingLinkedColumn is
        // true.
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, 5,
            () => this.TrySelectEntityLinkUnderMouse<ScpLinkedColumn,ScpSimpleColumn>(true));	
		
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, 6,
			() => this.TrySelectEntityLinkUnderMouse<ScpLinkedColumn,ScpSimpleColumn>(false));
		
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.CREATION,
			OnLinkedColumnCreationActionInput);
        SubscribeToInput(EInputAction.CANCEL, EInputPressStep.PRESS_START, EInputContext.CREATION,
			CancelLinkedColumnCreation, receiveInputOverButton: true);
        SubscribeToInput(EInputAction.ESCAPE, EInputPressStep.PRESS_START, EInputContext.TOOL, this.UnselectAllEntitiesOfType<ScpLinkedColumn>, receiveInputOverButton: true);
        SubscribeToInput(EInputAction.DELETE, EInputPressStep.PRESS_START, EInputContext.CREATION, () => this.TryDeleteSelectedEntities<ScpLinkedColumn>(), receiveInputOverButton: true);
        
        ScpGizmosManager.GetRef()?.SetupManager();
    }

    public override void StopTool()
    {
        base.StopTool();
        // Removes the gizmo handles owned by this tool and deselects its linked columns, so
        // nothing from this tool stays selectable after it stops.
        ScpGizmosManager gizmoManager = ScpGizmosManager.GetRef();
        gizmoManager?.ClearSelectableHandles(this);

        this.UnselectAllEntitiesOfType<ScpLinkedColumn>();
    }

    public override void RegisterEntity(IScpEntity entity)
    {
        // Other entity types are ignored, so only linked columns reach the base registration.
        if (!(entity is ScpLinkedColumn linkedColumn))
        {
            return;
        }
        
        base.RegisterEntity(entity);
    }

    #endregion
    
    #region COLUMN SNAPPING

    /// <summary>
    /// One composite design constraint; the instance is passed as a getter delegate rather than the
    /// current value. The entity list holds just the given column, or a single null entry when
    /// called for previews.
    /// </summary>
    public List<ScpPositionConstraint> GetLinkedColumnPositionConstraints(ScpLinkedColumn linkedColumn)
    {
        List<ScpPositionConstraint> positionConstraints = new List<ScpPositionConstraint>();
        positionConstraints.Add(new ScpCompositeDesignPositionConstraint(GetCurrentCompositeDesignInstance, () =>
        {
            List<IScpEntity> entities = new List<IScpEntity>();
            entities.Add(linkedColumn);
            return entities;
        }));

        return positionConstraints;
    }

    public ScpSnappingSettings GetLinkedColumnSnappingSettings(ScpBuildingFloor buildingFloor, ScpLinkedColumn linkedColumn)
    {
        // Shared by every setting below: yields the ports of both sub-columns of the given linked
        // column, or an empty list when it is null, as during creation preview.
        ScpPortSnappingSettings.GetEntityLinkPortsDelegate getPortsDelegate = () =>
        {
            List<ScpEntityLinkPort> ports = new List<ScpEntityLinkPort>();

            if (linkedColumn == null)
            {
                return ports;
            }

            ports.AddRange(linkedColumn.GetColumnA().GetEntityLinksPorts());
            ports.AddRange(linkedColumn.GetColumnB().GetEntityLinksPorts());
            
            return ports;
        };
        
        // Seven settings in CLOSEST mode with the same 0.5f argument, differing only in the port
        // name they target and in being group or single-port settings.
        ScpPortSnappingSettings sizeBoxAnchorPointGroupSnappingSettings =
            new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor,
                "sizebox_anchor_points_group", 0.5f, getPortsDelegate);
        
        ScpPortSnappingSettings sizeBoxSegmentsSnappingSettings = new ScpPortGroupSnappingSettings(
            ESnappingPriorityMode.CLOSEST, buildingFloor, "sizebox_segments_group", 0.5f,
            getPortsDelegate);
        
        ScpPortSnappingSettings compositeSegmentPointGroupSnappingSettings = 
            new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, "composite_segment_point_group", 0.5f, getPortsDelegate);
        
        ScpPortSnappingSettings simpleColumnSegmentPointGroupSnappingSettings = 
            new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, "simple_column_segment_points_group", 0.5f, getPortsDelegate);
        
        ScpPortSnappingSettings compositeSegmentPortSnappingSettings = 
            new ScpPortSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, "composite_segment_port", 0.5f, getPortsDelegate);
        
        ScpPortSnappingSettings simpleColumnSegmentPointSnappingSettings = 
            new ScpPortSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor, "simple_column_segment_port", 0.5f, getPortsDelegate);

        ScpPortSnappingSettings surfaceBorderGroupSnappingSettings =
            new ScpPortGroupSnappingSettings(ESnappingPriorityMode.CLOSEST, buildingFloor,
                "surface_border_points_group", 0.5f, getPortsDelegate);

        // Point-like targets: size box anchor points, composite and simple column segment points,
        // and surface border points, chosen by CLOSEST among themselves.
        ScpPortListSnappingSettings pointPortListSnappingSetting = new ScpPortListSnappingSettings(ESnappingPriorityMode.CLOSEST, new List<ScpSnappingSettings>()
        {
            sizeBoxAnchorPointGroupSnappingSettings,
            compositeSegmentPointGroupSnappingSettings,
            simpleColumnSegmentPointGroupSnappingSettings,
            surfaceBorderGroupSnappingSettings
        });
        ScpPortListSnappingSettings segmentPointListSnappingSetting = new ScpPortListSnappingSettings(ESnappingPriorityMode.CLOSEST, new List<ScpSnappingSettings>()
        {
            sizeBoxSegmentsSnappingSettings,
            compositeSegmentPortSnappingSettings,
            simpleColumnSegmentPointSnappingSettings
        });
        
        // FIRST mode over the two lists, with the point list placed ahead of the segment list.
        ScpPortListSnappingSettings portListSnappingSetting = new ScpPortListSnappingSettings(ESnappingPriorityMode.FIRST,
            new List<ScpSnappingSettings>
            {
                pointPortListSnappingSetting,
                segmentPointListSnappingSetting,
            });

        return portListSnappingSetting;
    }

    #endregion
    
    #region COLUMN CREATION

    /// <summary>
    /// Returns false when nothing is being created, so the cancel input is reported as not handled;
    /// otherwise deletes both previews without building columns. The click flags are left as they
    /// are until the next StartCreatingEntity resets them.
    /// </summary>
    public bool CancelLinkedColumnCreation()
    {
        if (!isCreatingLinkedColumn)
        {
            return false;
        }
        isCreatingLinkedColumn = false;
        
        columnAPreview.Delete();
        columnBPreview.Delete();
        columnAPreview = null;
        columnBPreview = null;
        
        return true;
    }
    
    public bool OnLinkedColumnCreationActionInput()
    {
        if (!isCreatingLinkedColumn)
        {
            return false;
        }

        // First click records column A's start, second its end, third finishes creation; each
        // keeps the snap target from the latest preview frame.
        if (!hasCreatedFirstPoint)
        {
            CreateFirstLinkedColumnPoint();
        }
        else if (!hasCreatedSecondPoint)
        {
            CreateSecondLinkedColumnPoint();
        }
        else
        {
            EndCreatingEntity();
        }

        return true;
    }


    private void CreateFirstLinkedColumnPoint()
    {
        hasCreatedFirstPoint = true;
        linkedColumnPreviewSnappingFirstTarget = linkedColumnPreviewSnappingTarget;
		
    }
    
    private void CreateSecondLinkedColumnPoint()
    {
        hasCreatedSecondPoint = true;
        linkedColumnPreviewSnappingSecondTarget = linkedColumnPreviewSnappingTarget;
    }
    

    
    /// <summary>
    /// Refuses a second start while one is running. Both previews begin at the mouse hit on the
    /// horizontal plane through the origin, as zero-length segments at the same spot.
    /// </summary>
    public override bool StartCreatingEntity()
    {
        if (isCreatingLinkedColumn)
        {
            return false;
        }
        this.UnselectAllEntitiesOfType<ScpLinkedColumn>();
        base.StartCreatingEntity();
        isCreatingLinkedColumn = true;
        hasCreatedFirstPoint = false;
        hasCreatedSecondPoint = false;
        Vector3 columnWorldPos = RayCastingHelper.GetMouseWorldPositionOnPlane(new Plane(Vector3.up, Vector3.zero));
        columnAPreview = CreateEmptySegmentPreview(columnWorldPos);
        columnBPreview = CreateEmptySegmentPreview(columnWorldPos);

        return true;
    }

    private List<ScpPositionConstraint> GetLinkedColumnPreviewPositionConstraints(ScpLinkedColumn linkedColumn)
    {
        return GetLinkedColumnPositionConstraints(linkedColumn);
    }

    private void UpdateLinkedColumnCreationPreview()
    {
        if (!isCreatingLinkedColumn || columnAPreview == null || columnBPreview == null)
        {
            return;
        }

        // The mouse ray is constrained with no specific column, using column B's end point as the
        // reference position, then snapping may move newPos onto a nearby port.
        Vector3 newPos = ScpConstraintApplier.ApplyPositionConstraints(
            Camera.main.ScreenPointToRay(Input.mousePosition),
            GetLinkedColumnPreviewPositionConstraints(null), 
            columnBPreview.GetPointB().GetWorldPosition());

        GetLinkedColumnSnappingSettings( ScpLevelManager.GetCurrentBuildingFloor(), null).ApplySnapping(null, ref newPos, out ISnappingTarget snappingTarget);
        linkedColumnPreviewSnappingTarget = snappingTarget as ScpEntityLinkPort;
        // Before the first click every preview point follows the mouse; after it, column A's start
        // stays and its end plus all of column B follow; after the second click column A is frozen
        // and column B moves as a copy of it.
        if (!hasCreatedFirstPoint)
        {
            columnAPreview.EditPointA(newPos, true);
        }

        if (!hasCreatedSecondPoint)
        {
            columnAPreview.EditPointB(newPos, true);
            columnBPreview.EditPointA(newPos, true);
            columnBPreview.EditPointB(newPos, true);
        }
        else
        {
            columnBPreview.EditPointA(newPos, true);
            // Column B keeps column A's direction and length. Example: A from (0,0,0) to (0,3,0)
            // gives delta (0,3,0); with the mouse at (2,0,0), B runs from (2,0,0) to (2,3,0).
            Vector3 delta = columnAPreview.GetPointBWorldPosition() - columnAPreview.GetPointAWorldPosition();
            columnBPreview.EditPointB(columnBPreview.GetPointAWorldPosition() + delta, true);
        }
        
        // Gizmos are refreshed after all edits so visuals match this frame's final positions.
        columnAPreview.GetGizmo().UpdateGizmos();
        columnBPreview.GetGizmo().UpdateGizmos();
    }

    public override bool EndCreatingEntity()
    {
        // Creation is marked over first, so even the early return leaves the tool out of creation
        // mode.
        isCreatingLinkedColumn = false;
        if (columnAPreview == null && columnBPreview == null)
        {
            return false;
        }
        
        

        base.EndCreatingEntity();
        
        // If column B starts where column A starts, within Unity's approximate Vector3 equality,
        // the two columns would coincide, so the previews are discarded and nothing is built.
        if (columnAPreview.GetPointAWorldPosition() == columnBPreview.GetPointAWorldPosition())
        {
            columnAPreview.Delete();
            columnBPreview.Delete();
            columnAPreview = null;
            columnBPreview = null;
            return false;
        }

        // Preview gizmos are deleted before the segments are handed to real columns; then the
        // action is recorded for undo and the fields cleared so the next start begins fresh.
        columnAPreview.GetGizmo()?.Delete();
        columnBPreview.GetGizmo()?.Delete();
        CompleteLinkedColumnCreation(columnAPreview, columnBPreview);
        ScpUndoRedoManager.ActionDone(false);
        columnAPreview = null;
        columnBPreview = null;
        return true;
    }
    
    
    /// <summary>
    /// Both points share position and parent, giving a zero-length segment whose passive gizmo uses
    /// the column main segment visuals plus the preview constraints and snapping.
    /// </summary>
    public Scp3DSegment CreateEmptySegmentPreview(Vector3 pos)
    {
        ScpWorldPoint pointA = ScpWorldPoint.CreateWorld(pos, linkedColumnToolParams.parentEntity,
            linkedColumnToolParams.parentEntity, -1, true);
        ScpWorldPoint pointB = ScpWorldPoint.CreateWorld(pos, linkedColumnToolParams.parentEntity,
            linkedColumnToolParams.parentEntity, -1, true);
        Scp3DSegment segment = Scp3DSegment.Create(null, pointA, pointB, null, true, -1, true);


        segment.InitializeGizmo(null, this, EGizmoMode.PASSIVE, false,
            linkedColumnToolParams.linkedColumnVisualParams.columnVisualParams.mainSegmentVisualParams,
            GetLinkedColumnPositionConstraints(null),
            GetLinkedColumnSnappingSettings(ScpLevelManager.GetCurrentBuildingFloor(), null), "");

        return segment;
    }


    /// <summary>
    /// Overridable. Both columns share one preset, centred alignment and full length; the as-cast
    /// yields null if the library element is not a ScpSimpleColumnPreset. Ports are created before
    /// the named port lookups below rely on them.
    /// </summary>
    public virtual void CompleteLinkedColumnCreation(Scp3DSegment columnASegment, Scp3DSegment columnBSegment)
    {
        ScpSimpleColumnPreset columnPreset =
            ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>()
                .GetLibElementByID(_currentColumnPresetID) as ScpSimpleColumnPreset;
        ScpSimpleColumn columnA = ScpSimpleColumn.Create(null, linkedColumnToolParams.parentEntity, columnPreset,
            columnASegment, -1, EColumnAlignementMode.CENTER, EColumnLengthMode.FULL_LENGTH, 0f,EColumnPlacementMode.FREE_COMPOSITE_DESIGN, -1, linkedColumnToolParams.shouldRegisterLinkedColumns);
        columnA.CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());
        
        ScpSimpleColumn columnB = ScpSimpleColumn.Create(null, linkedColumnToolParams.parentEntity, columnPreset,
            columnBSegment, -1, EColumnAlignementMode.CENTER, EColumnLengthMode.FULL_LENGTH, 0f,EColumnPlacementMode.FREE_COMPOSITE_DESIGN, -1, linkedColumnToolParams.shouldRegisterLinkedColumns);
        columnB.CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());
        
        
        // Each link is optional: a click that did not snap onto a port leaves that end unlinked.
        if (linkedColumnPreviewSnappingFirstTarget != null)
        {
            ScpPortLinkerManager.TryLinkingPorts( linkedColumnPreviewSnappingFirstTarget, columnA.GetEntityLinksPort("simple_column_point_a_port"));
        }
		
        if (linkedColumnPreviewSnappingSecondTarget != null)
        {
            ScpPortLinkerManager.TryLinkingPorts( linkedColumnPreviewSnappingSecondTarget, columnA.GetEntityLinksPort("simple_column_point_b_port"));
        }

        // Uses the snapping target current at the third click, which is where column B starts.
        if (linkedColumnPreviewSnappingTarget != null)
        {
            ScpPortLinkerManager.TryLinkingPorts( linkedColumnPreviewSnappingTarget, columnB.GetEntityLinksPort("simple_column_point_a_port"));
        }

        // The linked column joins the main port of each simple column; its ID is announced before
        // it is registered and selected.
        ScpLinkedColumn linkedColumn = ScpLinkedColumn.TryCreating(new List<ScpEntityLinkPort>(2)
        {
            columnA.GetEntityLinksPort("simple_column_port"),
            columnB.GetEntityLinksPort("simple_column_port")
        }, EEntityLinkType.LINKED_COLUMN, null, -1, linkedColumnToolParams.shouldRegisterLinkedColumns);
        
        onEntityCreated?.Invoke(linkedColumn.GetEntityID());
        RegisterEntity(linkedColumn);
        SelectEntity(linkedColumn);
    }
    
    #endregion

    #region GIZMO TOOL PART

    public override void InitializeGizmoOfEntity(IScpEntity entity, EGizmoMode gizmoMode)
    {
        if (!(entity is ScpLinkedColumn column))
        {
            return;
        }
        // Passes this column into constraints and snapping so its own sub-column ports feed the
        // port delegate; the gizmo parent is column A's transform parent, or null when column A is
        // missing.
        column.InitializeGizmo( this, column.GetColumnA()?.transform.parent, linkedColumnToolParams.linkedColumnVisualParams, gizmoMode,
            GetLinkedColumnPositionConstraints(column), GetLinkedColumnSnappingSettings(ScpLevelManager.GetCurrentBuildingFloor(), column));
    }
    
    #endregion
}
