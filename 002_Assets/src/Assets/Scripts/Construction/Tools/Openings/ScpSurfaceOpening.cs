/*
 * Models a rectangular opening cut into a parent wall. The opening is defined by a base segment
 * lying on that wall, a height, and an offset of its bottom edge above the segment. Setters always
 * store their value, but they only mark the entity edited, trigger an instant modify and raise
 * change events once the entity has been initialized. Create picks the door or window factory from
 * the exact type argument. Initialize parents the segment, registers with the building floor and
 * refreshes the wall cut and visuals. Modification callbacks switch preview mode on and off,
 * rebuild a box-shaped preview mesh and collider, and reposition the frame and inside composite
 * design spawners along an offset copy of the base segment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScpSurfaceOpening : ScpMBEntity
{
    // Free parameters
    protected ScpWall _parentWall;
    /// <summary>
    /// A value of -1 is the "no seed" sentinel. SetFrameGenerationSeed replaces it with a random
    /// value, but InitializeDesignSpawners passes the field to the spawner as it is.
    /// </summary>
    protected int frameGenerationSeed = -1;
    protected int insideGenerationSeed = -1;

    /// <summary>
    /// Both spawners stay null until InitializeDesignSpawners runs, and each is only created when
    /// its design infos are set. That is why most members here null-check them first.
    /// </summary>
    protected ScpCompositeDesignSpawner _frameCompositeDesignSpawner;
    protected ScpCompositeDesignSpawner _insideCompositeDesignSpawner;

    /// <summary>
    /// Only SetIsPreview touches these in this class: it hides them while previewing and shows them
    /// again afterwards.
    /// </summary>
    protected List<ScpSurfaceObject> insideSurfaceObjects = new();
    private List<(TileMeshSurface, ScpSurface)> appliedCuts = new();

    // Constraint parameters
    private BoxCollider _boxCollider;
    /// <summary>
    /// The filter and the renderer are added together on the first UpdatePreviewMesh call, so a
    /// non-null filter implies a non-null renderer.
    /// </summary>
    private MeshFilter _previewMeshFilter;
    private MeshRenderer _previewMeshRenderer;
    /// <summary>
    /// None of the setters in this class clamp against these height, width or offset bounds.
    /// </summary>
    public const float MIN_OPENING_HEIGHT = 0.1f;
    public const float MAX_OPENING_HEIGHT = 3f;
    public const float MIN_OPENING_WIDTH = 0.1f;
    public const float MAX_OPENING_WIDTH = 10f;
    public const float MIN_BASE_HEIGHT_OFFSET = 0;
    public const float MAX_BASE_HEIGHT_OFFSET = 2.8f;
    /// <summary>
    /// CreateEmpty picks the window or door defaults from its isWindow flag. For example, a default
    /// window spans 0.4 to 1.9 above the base segment, while a default door spans 0 to 1.9.
    /// </summary>
    public const float DEFAULT_WINDOW_HEIGHT = 1.5f;
    public const float DEFAULT_WINDOW_BASE_HEIGHT_OFFSET = 0.4f;
    public const float DEFAULT_DOOR_HEIGHT = 1.9f;
    public const float DEFAULT_DOOR_BASE_HEIGHT_OFFSET = 0f;
    public const float DEFAULT_OPENING_WIDTH = 1f;

    /// <summary>
    /// Events fire only after initialization and only when the caller's notify flag is true.
    /// onGenerationSeedChanged is shared by the frame and inside seed setters.
    /// </summary>
    public Action onOpeningHeightChanged;
    public Action onBaseHeightOffsetChanged;
    public Action onOpeningWidthChanged;
    public Action onGenerationSeedChanged;

    // Free parameters that need to be serialized
    protected Scp3DSegment openingBaseSegment;
    protected float openingHeight;
    protected float baseHeightOffset;
    protected ScpCompositeDesignKeyInfos frameCompositeDesignKeyInfos;
    protected ScpCompositeDesignKeyInfos insideCompositeDesignKeyInfos;
    /// <summary>
    /// When true, the frame spawner's main segment is added to the modification dependents, so it
    /// follows every step. When false, the spawner is only refreshed through InstantModify when the
    /// modification ends.
    /// </summary>
    protected bool shouldUpdateVisualsInRealTime = false;

    /// <summary>
    /// Names of the two position ports built in CreateEntityLinkPorts. CreateEmptyAndLink uses them
    /// to attach both endpoints to the wall.
    /// </summary>
    public const string POINT_A_PORT = "opening_base_segment_point_a";
    public const string POINT_B_PORT = "opening_base_segment_point_b";

    private const string OPENING_ICON_CLASS = "Icon_Opening";

    public override bool ShouldSupportUndoRedo()
    {
        return true;
    }

    /// <summary>
    /// Forwards the edit to every link this opening holds that supports undo/redo, so the link
    /// state is recorded together with the opening's.
    /// </summary>
    public override void EntityEdited()
    {
        base.EntityEdited();

        foreach (ScpEntityLink2 link in GetEntityLinksAsHolder())
        {
            if (link.ShouldSupportUndoRedo())
            {
                link.EntityEdited();
            }
        }
    }

    /// <summary>
    /// Get the wall that is the parent of the opening.
    /// </summary>
    public ScpWall GetParentWall()
    {
        return _parentWall;
    }

    /// <summary>
    /// Detaches from the old wall before attaching to the new one. Passing null only detaches, and
    /// passing the current wall removes the opening and then adds it back.
    /// </summary>
    public void SetParentWall(ScpWall wall)
    {
        if (_parentWall != null)
        {
            _parentWall.RemoveOpening(this);
        }

        _parentWall = wall;

        if (_parentWall != null)
        {
            _parentWall.AddOpening(this);
        }
    }

    public Scp3DSegment GetOpeningBaseSegment()
    {
        return openingBaseSegment;
    }

    /// <summary>
    /// BindListeners subscribes to this segment's points, so swapping the segment is only allowed
    /// before initialization, while no listeners are attached yet.
    /// </summary>
    public void SetOpeningBaseSegment(Scp3DSegment newSegment)
    {
        if (HasBeenInitialized())
        {
            throw new Exception("Cannot change the opening base segment after initialization");
        }

        openingBaseSegment = newSegment;
    }

    public float GetOpeningHeight()
    {
        return openingHeight;
    }

    /// <summary>
    /// Before initialization only the field changes, with no edit, move or event. With
    /// withMoveEvent, InstantModify leads to OnInstantModification, which refreshes the visuals and
    /// both spawners.
    /// </summary>
    public void SetOpeningHeight(float height, bool withMoveEvent = false, bool shouldNotify = true)
    {
        openingHeight = height;

        if (HasBeenInitialized() == false)
        {
            return;
        }

        EntityEdited();

        if (withMoveEvent)
        {
            InstantModify();
        }

        if (shouldNotify)
        {
            onOpeningHeightChanged?.Invoke();
        }
    }

    public float GetBaseHeightOffset()
    {
        return baseHeightOffset;
    }

    /// <summary>
    /// Same flow as SetOpeningHeight. The offset is the distance from the base segment up to the
    /// bottom of the opening.
    /// </summary>
    public void SetBaseHeightOffset(float offset, bool withMoveEvent = false, bool shouldNotify = true)
    {
        baseHeightOffset = offset;

        if (HasBeenInitialized() == false)
        {
            return;
        }

        EntityEdited();

        if (withMoveEvent)
        {
            InstantModify();
        }

        if (shouldNotify)
        {
            onBaseHeightOffsetChanged?.Invoke();
        }
    }

    public float GetOpeningWidth()
    {
        return openingBaseSegment.GetLength();
    }

    /// <summary>
    /// Keeps one endpoint fixed and places the other at the new width along the segment direction.
    /// If the world direction is +x, A is at (0,0,0) and B is at (2,0,0), then newWidth 1.5 with
    /// shouldMovePointA false puts B at (1.5,0,0); with it true, A goes to (2,0,0) - 1.5x =
    /// (0.5,0,0). Unlike the other setters there is no initialization check, and the edit and
    /// notification happen before the point moves.
    /// </summary>
    public void SetOpeningWidth(float newWidth, bool shouldMovePointA, bool withMoveEvent, bool withNotify = true)
    {
        ScpWorldPoint pointToMove = shouldMovePointA ? openingBaseSegment.GetPointA() : openingBaseSegment.GetPointB();
        ScpWorldPoint sourcePoint = shouldMovePointA ? openingBaseSegment.GetPointB() : openingBaseSegment.GetPointA();
        // Negated when A moves, so the offset is measured from B in the opposite sense to the
        // segment's world direction.
        Vector3 sourcePointToMovePointDir = shouldMovePointA ? -openingBaseSegment.GetWorldDirection() : openingBaseSegment.GetWorldDirection();
        Vector3 targetPos = sourcePoint.GetWorldPosition() + sourcePointToMovePointDir * newWidth;

        EntityEdited();

        if (withNotify)
        {
            onOpeningWidthChanged?.Invoke();
        }

        if (withMoveEvent)
        {
            // The moved point's port is then re-linked to the wall's base segment port. This needs
            // a non-null parent wall.
            pointToMove.SetWorldPositionWithMoveEvent(targetPos);

            ScpEntityLinkPort pointToMovePort = GetEntityLinksPort(pointToMove);
            ScpEntityLinkPort parentWallPort = _parentWall.GetEntityLinksPort("wall_base_segment");

            ScpPortLinkerManager.TryLinkingPorts(parentWallPort, pointToMovePort);
        }
        else
        {
            pointToMove.SetWorldPosition(targetPos);
        }
    }

    public ScpDesignSpawner GetFrameDesignSpawner()
    {
        return _frameCompositeDesignSpawner;
    }

    public ScpDesignSpawner GetInsideDesignSpawner()
    {
        return _insideCompositeDesignSpawner;
    }

    /// <summary>
    /// Returns -1 when no design is set, the same sentinel that Create&lt;T&gt; maps back to "no
    /// design".
    /// </summary>
    public int GetFrameCompositeDesignID()
    {
        if (frameCompositeDesignKeyInfos == null)
        {
            return -1;
        }
        return frameCompositeDesignKeyInfos.GetCompositeDesignID();
    }

    public int GetInsideCompositeDesignID()
    {
        if (insideCompositeDesignKeyInfos == null)
        {
            return -1;
        }
        return insideCompositeDesignKeyInfos.GetCompositeDesignID();
    }

    public ScpCompositeDesignKeyInfos GetFrameCompositeDesign()
    {
        return frameCompositeDesignKeyInfos;
    }

    public ScpCompositeDesignKeyInfos GetInsideCompositeDesign()
    {
        return insideCompositeDesignKeyInfos;
    }

    /// <summary>
    /// Before initialization this only stores the infos. After it, any missing spawners are created
    /// from the current infos, the design is applied and repositioned, and the design ID is
    /// reported to the owning tool when that tool is a surface opening tool.
    /// </summary>
    public void SetFrameCompositeDesign(ScpCompositeDesignKeyInfos newFrameCompositeDesign)
    {
        frameCompositeDesignKeyInfos = newFrameCompositeDesign;

        if (HasBeenInitialized() == false)
        {
            return;
        }

        if (_frameCompositeDesignSpawner == null)
        {
            InitializeDesignSpawners();
        }

        ScpLog.Debug("Setting frame composite design to " + newFrameCompositeDesign.GetCompositeDesignName(), LogCategories.OPENING);

        _frameCompositeDesignSpawner.SetCompositeDesign(newFrameCompositeDesign);
        // UpdateDesignSpawner repositions the frame spawner's main segment. It logs a warning and
        // does nothing if the frame spawner or the parent wall is missing.
        UpdateDesignSpawner();
        EntityEdited();

        if (GetToolOwner() is ScpSurfaceOpeningTool tool)
        {
            tool.SetFrameOpeningID(frameCompositeDesignKeyInfos.GetCompositeDesignID());
        }
    }

    /// <summary>
    /// Mirrors SetFrameCompositeDesign for the inside design. Repositioning still goes through
    /// UpdateDesignSpawner, which keys on the frame spawner.
    /// </summary>
    public void SetInsideCompositeDesign(ScpCompositeDesignKeyInfos newInsideCompositeDesign)
    {
        insideCompositeDesignKeyInfos = newInsideCompositeDesign;

        if (HasBeenInitialized() == false)
        {
            return;
        }

        if (_insideCompositeDesignSpawner == null)
        {
            InitializeDesignSpawners();
        }

        _insideCompositeDesignSpawner.SetCompositeDesign(newInsideCompositeDesign);
        UpdateDesignSpawner();
        EntityEdited();

        if (GetToolOwner() is ScpSurfaceOpeningTool tool)
        {
            tool.SetInsideOpeningID(insideCompositeDesignKeyInfos.GetCompositeDesignID());
        }
    }

    /// <summary>
    /// Returns null until the frame spawner exists.
    /// </summary>
    public ScpCompositeDesignInstance GetFrameCompositeDesignInstance()
    {
        return _frameCompositeDesignSpawner?.GetCompositeDesignInstance();
    }

    public ScpCompositeDesignInstance GetInsideCompositeDesignInstance()
    {
        return _insideCompositeDesignSpawner?.GetCompositeDesignInstance();
    }

    public int GetFrameGenerationSeed()
    {
        return frameGenerationSeed;
    }

    /// <summary>
    /// A seed of -1 is replaced by UnityEngine.Random.Range(0, 1000000), which gives 0 to 999999
    /// because the int upper bound is exclusive. An existing spawner receives the new seed only
    /// after initialization.
    /// </summary>
    public void SetFrameGenerationSeed(int newSeed)
    {
        if (newSeed == -1)
        {
            newSeed = UnityEngine.Random.Range(0, 1000000);
        }
        frameGenerationSeed = newSeed;

        if (HasBeenInitialized() == false)
        {
            return;
        }

        if (_frameCompositeDesignSpawner != null)
        {
            _frameCompositeDesignSpawner.SetGenerationSeed(newSeed);
        }
        EntityEdited();

        onGenerationSeedChanged?.Invoke();
    }

    public int GetInsideGenerationSeed()
    {
        return insideGenerationSeed;
    }

    /// <summary>
    /// Same sentinel handling as the frame seed. Here EntityEdited runs before the spawner is
    /// reseeded.
    /// </summary>
    public void SetInsideGenerationSeed(int newSeed)
    {
        if (newSeed == -1)
        {
            newSeed = UnityEngine.Random.Range(0, 1000000);
        }
        insideGenerationSeed = newSeed;

        if (HasBeenInitialized() == false)
        {
            return;
        }

        EntityEdited();

        if (_insideCompositeDesignSpawner != null)
        {
            _insideCompositeDesignSpawner.SetGenerationSeed(newSeed);
        }

        onGenerationSeedChanged?.Invoke();
    }

    /// <summary>
    /// Returns the live list, so changes the caller makes are seen by SetIsPreview.
    /// </summary>
    public List<ScpSurfaceObject> GetInsideSurfaceObjects()
    {
        return insideSurfaceObjects;
    }

    public bool ShouldUpdateVisualsInRealTime()
    {
        return shouldUpdateVisualsInRealTime;
    }

    public void SetShouldUpdateVisualsInRealTime(bool shouldUpdate)
    {
        shouldUpdateVisualsInRealTime = shouldUpdate;
    }

    /// <summary>
    /// The difference is measured before the base call changes IsVisible(). Spawner GameObjects are
    /// only toggled on a real change, so showing an already visible opening leaves them untouched.
    /// </summary>
    public override void SetIsVisible(bool newIsVisible)
    {
        bool isDifferent = newIsVisible != IsVisible();

        base.SetIsVisible(newIsVisible);

        if (isDifferent == false)
        {
            return;
        }

        if (_frameCompositeDesignSpawner != null)
        {
            _frameCompositeDesignSpawner.gameObject.SetActive(newIsVisible);
        }

        if (_insideCompositeDesignSpawner != null)
        {
            _insideCompositeDesignSpawner.gameObject.SetActive(newIsVisible);
        }
    }

    /// <summary>
    /// The preview state is pushed to the parent wall only when the two differ. While previewing,
    /// the spawners and inside objects are hidden and the preview box from UpdatePreviewMesh stands
    /// in for them.
    /// </summary>
    public override void SetIsPreview(bool isPreview)
    {
        base.SetIsPreview(isPreview);

        if (_parentWall != null && _parentWall.IsPreview() != isPreview)
        {
            _parentWall.SetIsPreview(isPreview);
        }

        if (_frameCompositeDesignSpawner != null)
        {
            _frameCompositeDesignSpawner.SetIsPreview(isPreview);
            _frameCompositeDesignSpawner.SetIsVisible(isPreview == false);
        }
        if (_insideCompositeDesignSpawner != null)
        {
            _insideCompositeDesignSpawner.SetIsPreview(isPreview);
            _insideCompositeDesignSpawner.SetIsVisible(isPreview == false);
        }

        foreach (var surfaceObject in insideSurfaceObjects)
        {
            surfaceObject.SetIsVisible(isPreview == false);
        }

        UpdatePreviewMesh();
    }

    /// <summary>
    /// CreatePreviewMesh looks this ID up in the surface filling param library to choose the
    /// preview material.
    /// </summary>
    public override int GetPreviewFillingParamID()
    {
        return 23;
    }

    public override EToolName GetToolName()
    {
        return EToolName.OPENING;
    }

    public override string GetHierarchyIconClassName()
    {
        return OPENING_ICON_CLASS;
    }

    /// <summary>
    /// Builds an empty opening, then tries to link both endpoint ports to the wall's base segment
    /// port. Each link attempt is made separately through ScpPortLinkerManager.
    /// </summary>
    public static T CreateEmptyAndLink<T>(ScpWall wall, Vector3 from, Vector3 to, bool isWindow) where T : ScpSurfaceOpening
    {
        T opening = CreateEmpty<T>(wall, from, to, isWindow);
        ScpEntityLinkPort pointAPort = opening.GetEntityLinksPort(POINT_A_PORT);
        ScpEntityLinkPort pointBPort = opening.GetEntityLinksPort(POINT_B_PORT);
        ScpEntityLinkPort wallTargetPort = wall.GetEntityLinksPort("wall_base_segment");

        ScpPortLinkerManager.TryLinkingPorts(wallTargetPort, pointAPort);
        ScpPortLinkerManager.TryLinkingPorts(wallTargetPort, pointBPort);

        return opening;
    }

    /// <summary>
    /// Both endpoints start at Vector3.zero, so the opening has zero width until its points are
    /// moved.
    /// </summary>
    public static T CreateEmpty<T>(ScpWall wall, bool isWindow) where T : ScpSurfaceOpening
    {
        return CreateEmpty<T>(wall, Vector3.zero, Vector3.zero, isWindow);
    }

    /// <summary>
    /// isWindow only chooses the default height and offset; the factory is still chosen by T. For
    /// example, CreateEmpty&lt;ScpDoor&gt;(wall, true) builds a door with window dimensions. The
    /// base segment is created with the wall as parent, with no tool, no preview, and -1 IDs
    /// meaning no designs.
    /// </summary>
    public static T CreateEmpty<T>(ScpWall wall, Vector3 from, Vector3 to, bool isWindow, int frameCompositeDesignID = -1, int insideCompositeDesignID = -1) where T : ScpSurfaceOpening
    {
        Scp3DSegment baseSegment = Scp3DSegment.CreateEmpty(null, wall, from, to);
        float baseHeightOffset = isWindow ? DEFAULT_WINDOW_BASE_HEIGHT_OFFSET : DEFAULT_DOOR_BASE_HEIGHT_OFFSET;
        float height = isWindow ? DEFAULT_WINDOW_HEIGHT : DEFAULT_DOOR_HEIGHT;

        return Create<T>(null, null, wall, baseSegment, height, baseHeightOffset, frameCompositeDesignID, insideCompositeDesignID, false);
    }

    /// <summary>
    /// Resolves design IDs through the composite design library; -1 becomes null before delegating
    /// to the infos overload.
    /// </summary>
    public static T Create<T>(T existingOpening, ScpSurfaceOpeningTool tool, ScpWall parentWall, Scp3DSegment openingBaseSegment, float openingHeight, float baseHeightOffset, int frameCompositeDesignID, int insideCompositeDesignID = -1, bool isPreview = false, int newEntityID = -1, bool shouldRegisterEntity = true) where T : ScpSurfaceOpening
    {
        ScpCompositeDesignLib compositeDesignLib = ScpLibManager.GetCompositeDesignLib();

        ScpCompositeDesignKeyInfos frameCompositeDesign = frameCompositeDesignID != -1 ? compositeDesignLib.GetCompositeDesignByID(frameCompositeDesignID) : null;
        ScpCompositeDesignKeyInfos insideCompositeDesign = insideCompositeDesignID != -1 ? compositeDesignLib.GetCompositeDesignByID(insideCompositeDesignID) : null;

        return Create(existingOpening, tool, parentWall, openingBaseSegment, openingHeight, baseHeightOffset, frameCompositeDesign, insideCompositeDesign, isPreview, newEntityID, shouldRegisterEntity);
    }

    /// <summary>
    /// Dispatch compares exact types, so any T other than ScpDoor or ScpWindow, including
    /// subclasses of them and the base class itself, reaches the exception below. The segment and
    /// the design infos are wrapped in the factories' optional types.
    /// </summary>
    public static T Create<T>(T existingOpening, ScpSurfaceOpeningTool tool, ScpWall parentWall, Scp3DSegment openingBaseSegment, float openingHeight, float baseHeightOffset, ScpCompositeDesignKeyInfos frameCompositeDesign, ScpCompositeDesignKeyInfos insideCompositeDesign = null, bool isPreview = false, int newEntityID = -1, bool shouldRegisterEntity = true) where T : ScpSurfaceOpening
    {
        if (typeof(T) == typeof(ScpDoor))
        {
            return new ScpDoorFactory(new ScpDoorFactoryParams
            {
                existingEntity = existingOpening as ScpDoor,
                entityID = newEntityID,
                shouldRegisterEntity = shouldRegisterEntity,
                bIsPreview = isPreview,
                parentEntity = parentWall,
                toolOwner = tool,
                baseSegment = new ScpOptional3DSegment(openingBaseSegment),
                openingHeight = openingHeight,
                baseHeightOffset = baseHeightOffset,
                frameCompositeDesignKeyInfos = new ScpOptionalCompositeDesignKeyInfos(frameCompositeDesign),
                insideCompositeDesignKeyInfos = new ScpOptionalCompositeDesignKeyInfos(insideCompositeDesign)
            }).CreateEntity() as T;
        }
        else if (typeof(T) == typeof(ScpWindow))
        {
            return new ScpWindowFactory(new ScpWindowFactoryParams
            {
                existingEntity = existingOpening as ScpWindow,
                entityID = newEntityID,
                shouldRegisterEntity = shouldRegisterEntity,
                bIsPreview = isPreview,
                parentEntity = parentWall,
                toolOwner = tool,
                baseSegment = new ScpOptional3DSegment(openingBaseSegment),
                openingHeight = openingHeight,
                baseHeightOffset = baseHeightOffset,
                frameCompositeDesignKeyInfos = new ScpOptionalCompositeDesignKeyInfos(frameCompositeDesign),
                insideCompositeDesignKeyInfos = new ScpOptionalCompositeDesignKeyInfos(insideCompositeDesign)
            }).CreateEntity() as T;
        }

        throw new Exception("Cannot create a surface opening of type " + typeof(T));
    }

    /// <summary>
    /// Assigns the fields directly rather than through the setters. No events, EntityEdited, or
    /// wall AddOpening happen here.
    /// </summary>
    public void SetProperties(ScpSurfaceOpeningTool tool, ScpWall parentWall, Scp3DSegment openingBaseSegment, float openingHeight, float baseHeightOffset, ScpCompositeDesignKeyInfos frameCompositeDesign, ScpCompositeDesignKeyInfos insideCompositeDesign, string entityName = "")
    {
        // The base overload receives the parent wall as the parent entity, along with the name and
        // the tool.
        SetProperties(parentWall, entityName, tool);

        _parentWall = parentWall;
        this.openingBaseSegment = openingBaseSegment;
        this.openingHeight = openingHeight;
        this.baseHeightOffset = baseHeightOffset;
        frameCompositeDesignKeyInfos = frameCompositeDesign;
        insideCompositeDesignKeyInfos = insideCompositeDesign;
    }

    /// <summary>
    /// The segment and its points are parented first so the later steps see a complete hierarchy.
    /// Registration happens only if the wall's parent is a building floor and registration is
    /// enabled. UpdateAppliedCuts runs here and again inside UpdateOpeningVisuals when the game is
    /// in the PLAYING state.
    /// </summary>
    public override void Initialize()
    {
        SetupOpeningBaseSegment();

        ScpBuildingFloor buildingFloor = GetParentWall()?.GetParentEntity() as ScpBuildingFloor;
        if (GetShouldRegisterEntity() && buildingFloor != null)
        {
            buildingFloor.RegisterSurfaceOpening(this);
        }

        UpdateAppliedCuts();

        UpdateOpeningVisuals();

        base.Initialize();
    }

    /// <summary>
    /// Every move of either endpoint marks the opening edited. UnbindListeners must detach from the
    /// same two points.
    /// </summary>
    public override void BindListeners()
    {
        openingBaseSegment.GetPointA().onPositionChanged += EntityEdited;
        openingBaseSegment.GetPointB().onPositionChanged += EntityEdited;
    }

    public override void UnbindListeners()
    {
        openingBaseSegment.GetPointA().onPositionChanged -= EntityEdited;
        openingBaseSegment.GetPointB().onPositionChanged -= EntityEdited;
    }

    /// <summary>
    /// Builds the chain opening → segment → points, then makes the nearest ScpMBEntity found by
    /// GetParentOfType the transform origin for both points.
    /// </summary>
    private void SetupOpeningBaseSegment()
    {
        openingBaseSegment.SetParentEntity(this);
        openingBaseSegment.SetParentEntity(this);

        openingBaseSegment.GetPointA().SetParentEntity(openingBaseSegment);
        openingBaseSegment.GetPointB().SetParentEntity(openingBaseSegment);

        ScpMBEntity parentMBEntity = this.GetParentOfType<ScpMBEntity>();
        openingBaseSegment.GetPointA().SetTransformOriginMBEntity(parentMBEntity);
        openingBaseSegment.GetPointB().SetTransformOriginMBEntity(parentMBEntity);
    }

    /// <summary>
    /// The hasBeenDestroyed guard makes a second call a no-op. The segment and spawners are removed
    /// first, then the opening leaves the wall, whose mesh is regenerated after the removal.
    /// Unregistering targets the current building floor from ScpLevelManager.
    /// </summary>
    public override void Delete()
    {
        if (hasBeenDestroyed)
        {
            // Already destroyed
            return;
        }

        openingBaseSegment.Delete();

        if (_frameCompositeDesignSpawner != null)
        {
            _frameCompositeDesignSpawner.Delete();
        }
        if (_insideCompositeDesignSpawner != null)
        {
            _insideCompositeDesignSpawner.Delete();
        }

        _parentWall?.RemoveOpening(this);
        _parentWall?.GenerateWallMeshWithoutPropagation();
        ScpLevelManager.GetCurrentBuildingFloor()?.UnregisterSurfaceOpening(this);

        base.Delete();
    }

    /// <summary>
    /// While this opening's tool is active, selecting it puts the wall's gizmo in passive mode.
    /// OnUnselected disables that gizmo under the same condition.
    /// </summary>
    public override void OnSelected()
    {
        base.OnSelected();

        ScpLog.Debug("Opening selected: " + GetEntityName(), LogCategories.OPENING);

        if (_parentWall != null)
        {
            if (ScpToolManager.GetRef().GetToolFromEntity(this)?.GetToolState() == EToolState.ACTIVE)
            {
                _parentWall.GetGizmo()?.SetGizmoMode(EGizmoMode.PASSIVE);
            }
        }
    }

    public override void OnUnselected()
    {
        base.OnUnselected();

        ScpLog.Debug("Opening unselected: " + GetEntityName(), LogCategories.OPENING);

        if (_parentWall != null)
        {
            if (ScpToolManager.GetRef()?.GetToolFromEntity(this)?.GetToolState() == EToolState.ACTIVE)
            {
                _parentWall.GetGizmo()?.SetGizmoMode(EGizmoMode.DISABLED);
            }
        }
    }

    /// <summary>
    /// The gizmo comes from CreateOpeningGizmo, which subclasses must override because the base
    /// version throws.
    /// </summary>
    public void InitializeGizmos(ScpOpeningVisualParams openingVisualParams, ScpSurfaceOpeningTool tool, EGizmoMode gizmoMode)
    {
        ScpSurfaceOpeningGizmo openingGizmo = CreateOpeningGizmo(openingVisualParams, tool, gizmoMode);

        SetGizmo(openingGizmo);

        InitSpawnerGizmos();
    }

    public virtual ScpSurfaceOpeningGizmo CreateOpeningGizmo(ScpOpeningVisualParams openingVisualParams, ScpSurfaceOpeningTool tool, EGizmoMode gizmoMode)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// The design IDs are -1 when no design is set. Building the infos reads the parent wall's ID,
    /// so it needs a parent wall.
    /// </summary>
    public override ScpEntityKeyInfos GetKeyInfos()
    {
        return ScpSurfaceOpeningKeyInfos.Create(
                GetEntityID(),
                openingHeight,
                baseHeightOffset,
                false,
                openingBaseSegment.GetKeyInfos() as Scp3DSegmentKeyInfos,
                _parentWall.GetEntityID(),
                GetFrameCompositeDesignID(),
                GetInsideCompositeDesignID()
            );
    }

    public override string GetDescription()
    {
        return "OPENING[" + GetEntityID() + "] (" + GetOpeningBaseSegment().GetDescription() + ")";
    }

    public void OnConnexionChanged(int propagateDepth = 1)
    {
    }

    /// <summary>
    /// Ports are rebuilt from scratch on each call. The lambdas fetch the segment's points when
    /// they are invoked rather than capturing them here.
    /// </summary>
    public override void CreateEntityLinkPorts(ScpBuildingFloor buildingFloor)
    {
        DeleteEntityLinkPorts();

        ScpEntityLinkPort pointAPort = new ScpPositionLinkPort(POINT_A_PORT, this, () => GetOpeningBaseSegment().GetPointA(), new ScpWorldPointSnapHandler(() => GetOpeningBaseSegment().GetPointA()), buildingFloor);
        ScpEntityLinkPort pointBPort = new ScpPositionLinkPort(POINT_B_PORT, this, () => GetOpeningBaseSegment().GetPointB(), new ScpWorldPointSnapHandler(() => GetOpeningBaseSegment().GetPointB()), buildingFloor);

        entityLinksPorts = new()
        {
            pointAPort,
            pointBPort
        };

        base.CreateEntityLinkPorts(buildingFloor);
    }

    /// <summary>
    /// Steps are skipped outside the PLAYING state. The count measurement is opened and closed at
    /// once so it records the number of calls. The rotation is set before the collider because the
    /// collider size is expressed in local axes.
    /// </summary>
    public void UpdateOpeningVisuals()
    {
        if (ScpStateManager.GetGameState() != EGameState.PLAYING)
        {
            // Will cause editor not refreshing in real time
            return;
        }

        ScpProfiler.StartMeasurement("Update opening visuals count", EMeasurementMode.COUNT);
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("Update opening visuals", EMeasurementMode.SUM);

        ScpProfiler.StartMeasurement("Update design spawner", EMeasurementMode.SUM);
        SetLocalRotation(GetOpeningLocalRotation());
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("Update cutting", EMeasurementMode.SUM);
        UpdateAppliedCuts();
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("Update collider", EMeasurementMode.SUM);
        UpdateOpeningCollider();
        ScpProfiler.EndCurrentMeasurement();
    }

    /// <summary>
    /// Does nothing when neither design is set. Passing the existing spawner to Create lets it be
    /// reused instead of always building a new one.
    /// </summary>
    public void InitializeDesignSpawners()
    {
        if (frameCompositeDesignKeyInfos == null && insideCompositeDesignKeyInfos == null)
        {
            return;
        }

        ScpLog.Debug("Initializing design spawners", LogCategories.OPENING);

        SetLocalRotation(GetOpeningLocalRotation());

        // Y offset at point A and Point B
        ScpWorldPoint pointA = openingBaseSegment.GetPointA().Clone(false);
        pointA.SetWorldPosition(GetDesignSpawnerSegmentPointPos(true));
        pointA.SetTransformOriginMBEntity(this);
        ScpWorldPoint pointB = openingBaseSegment.GetPointB().Clone(false);
        pointB.SetWorldPosition(GetDesignSpawnerSegmentPointPos(false));
        pointB.SetTransformOriginMBEntity(this);
        // One segment, parented to this opening, is passed to both spawners. It is a diagonal of
        // the opening's volume: A sits at the bottom on the wall's negative face, and B at the top
        // on the positive face.
        Scp3DSegment segment = Scp3DSegment.Create(null, pointA, pointB, this, true, -1, false);

        if (frameCompositeDesignKeyInfos != null)
        {
            _frameCompositeDesignSpawner = ScpCompositeDesignSpawner.Create(_frameCompositeDesignSpawner, this, frameCompositeDesignKeyInfos, segment, Quaternion.identity, frameGenerationSeed, false, -1, true);
        }

        if (insideCompositeDesignKeyInfos != null)
        {
            _insideCompositeDesignSpawner = ScpCompositeDesignSpawner.Create(_insideCompositeDesignSpawner, this, insideCompositeDesignKeyInfos, segment, Quaternion.identity, insideGenerationSeed, false, -1, true);
        }

        InitSpawnerGizmos();
    }

    public void InitSpawnerGizmos()
    {

    }

    public void UpdateDesignSpawner()
    {
        if (_frameCompositeDesignSpawner == null || _parentWall == null)
        {
            ScpLog.Warning("Failed to update design spawner; frameCompositeDesignSpawner: " + _frameCompositeDesignSpawner + ", insideCompositeDesignSpawner: " + _insideCompositeDesignSpawner + ", parentWall: " + _parentWall);
            return;
        }

        ScpProfiler.StartMeasurement("Set position and rot", EMeasurementMode.SUM);

        SetLocalRotation(GetOpeningLocalRotation());

        ScpWorldPoint pointA = _frameCompositeDesignSpawner.GetMainSegment().GetPointA();
        ScpWorldPoint pointB = _frameCompositeDesignSpawner.GetMainSegment().GetPointB();

        Vector3 pointAPos = GetDesignSpawnerSegmentPointPos(true);
        pointA.SetWorldPosition(pointAPos);

        Vector3 pointBPos = GetDesignSpawnerSegmentPointPos(false);
        pointB.SetWorldPosition(pointBPos);

        ScpProfiler.EndCurrentMeasurement();
    }

    /// <summary>
    /// Faces the local forward axis along the wall's world normal with world up. It falls back to
    /// identity when the wall or the segment is missing.
    /// </summary>
    private Quaternion GetOpeningLocalRotation()
    {
        if (_parentWall == null || openingBaseSegment == null)
        {
            return Quaternion.identity;
        }

        return Quaternion.LookRotation(_parentWall.GetWallWorldNormal(), Vector3.up);
    }

    /// <summary>
    /// Example: with base A at (0,0,0), normal +z, negative thickness 0.1, offset 0.4 and height
    /// 1.5, A maps to (0,0.4,-0.1). A base B with positive thickness 0.15 maps to B plus
    /// (0,1.9,0.15).
    /// </summary>
    private Vector3 GetDesignSpawnerSegmentPointPos(bool isPointA)
    {
        Vector3 normal = _parentWall.GetWallWorldNormal();
        Vector3 originPos = isPointA ? openingBaseSegment.GetPointA().GetWorldPosition() : openingBaseSegment.GetPointB().GetWorldPosition();
        Vector3 baseSegmentNormalOffset = normal * (isPointA ? -_parentWall.GetWallNegativeThickness() : _parentWall.GetWallPositiveThickness());
        Vector3 baseHeightOffsetOffset = isPointA ? Vector3.up * baseHeightOffset : Vector3.up * (openingHeight + baseHeightOffset);

        return originPos + baseSegmentNormalOffset + baseHeightOffsetOffset;
    }

    /// <summary>
    /// Regenerates the wall mesh only after a link held by this opening connects it to the parent
    /// wall. Regeneration does not propagate to other entities.
    /// </summary>
    public void UpdateAppliedCuts()
    {
        if (_parentWall == null)
        {
            return;
        }

        bool parentWallHasThisOpening = false;
        foreach (var link in GetEntityLinksAsHolder())
        {
            if (link.GetOtherHolderEntities<ScpWall>(this).Contains(_parentWall))
            {
                parentWallHasThisOpening = true;
                break;
            }
        }

        if (!parentWallHasThisOpening)
        {
            // Don't propagate cut if the parent wall is not already linked to this opening
            // Will cause a stack overflow
            return;
        }

        _parentWall.GenerateWallMeshWithoutPropagation();
    }

    /// <summary>
    /// Builds the opening's rectangle from clones, so the real base points are not moved. The
    /// corners run top-A, top-B, bottom-B, bottom-A. With height 1.5 and offset 0.4, the top edge
    /// is at 1.9 and the bottom at 0.4. The winding is flipped when the normal points away from
    /// targetNormal.
    /// </summary>
    public ScpSurface GetBaseCutSurface(Vector3 targetNormal)
    {
        List<ScpWorldPoint> quadPoints = new()
        {
            openingBaseSegment.GetPointA().Clone(false).Move(Vector3.up * (openingHeight + baseHeightOffset), true),
            openingBaseSegment.GetPointB().Clone(false).Move(Vector3.up * (openingHeight + baseHeightOffset), true),
            openingBaseSegment.GetPointB().Clone(false).Move(Vector3.up * baseHeightOffset, true),
            openingBaseSegment.GetPointA().Clone(false).Move(Vector3.up * baseHeightOffset, true)
        };

        ScpSurface baseCutSurface = new(quadPoints, this, openingBaseSegment.GetWorldDirection(), Vector3.up, true);

        if (Vector3.Dot(baseCutSurface.GetWorldSurfaceNormal(), targetNormal) < 0)
        {
            baseCutSurface.ReverseBorderPoints();
        }

        return baseCutSurface;
    }

    /// <summary>
    /// The size is length × height × total wall thickness, enlarged by 5%. For example, length 1,
    /// height 1.5 and thickness 0.25 give (1.05, 1.575, 0.2625). The center is the segment midpoint
    /// in local space, raised to half the opening's height above the offset.
    /// </summary>
    private void UpdateOpeningCollider()
    {
        if (_parentWall == null || openingBaseSegment == null)
        {
            return;
        }

        if (_boxCollider == null)
        {
            _boxCollider = gameObject.AddComponent<BoxCollider>();
        }

        Vector3 baseRectSize = new(openingBaseSegment.GetLength(), openingHeight, _parentWall.GetWallPositiveThickness() + _parentWall.GetWallNegativeThickness());
        _boxCollider.size = baseRectSize * 1.05f;

        Vector3 pointAWorldPos = openingBaseSegment.GetMiddleWorldPos();
        Vector3 centerPos = transform.InverseTransformPoint(pointAWorldPos) + Vector3.up * (baseHeightOffset + (openingHeight / 2));
        _boxCollider.center = centerPos;
    }

    /// <summary>
    /// Returns null without a segment or wall. Otherwise builds two quads just beyond the wall
    /// faces, 0.01 past each thickness: vertices 0-3 on the negative side and 4-7 on the positive
    /// side. The UVs are in segment length and height units. The material is applied only if the
    /// renderer already exists.
    /// </summary>
    private Mesh CreatePreviewMesh()
    {
        if (openingBaseSegment == null || _parentWall == null)
        {
            return null;
        }

        Vector3 centerWorldPos = openingBaseSegment.GetMiddleWorldPos() + Vector3.up * (baseHeightOffset + (openingHeight / 2));
        Vector3 tangentWorldVector = openingBaseSegment.GetWorldDirection() * (openingBaseSegment.GetLength() / 2f);
        Vector3 normalPositiveWorldVector = _parentWall.GetWallWorldNormal() * (_parentWall.GetWallPositiveThickness() + 0.01f);
        Vector3 normalNegativeWorldVector = -_parentWall.GetWallWorldNormal() * (_parentWall.GetWallNegativeThickness() + 0.01f);
        Vector3 binormalWorldVector = Vector3.up * (openingHeight / 2);

        Vector3 centerLocalPos = transform.InverseTransformPoint(centerWorldPos);
        Vector3 tangentLocalVector = transform.InverseTransformDirection(tangentWorldVector);
        Vector3 normalPositiveLocalVector = transform.InverseTransformDirection(normalPositiveWorldVector);
        Vector3 normalNegativeLocalVector = transform.InverseTransformDirection(normalNegativeWorldVector);
        Vector3 binormalLocalVector = transform.InverseTransformDirection(binormalWorldVector);

        // The mesh comes from the object pool, so Clear() wipes any data left from a previous use.
        // UpdatePreviewMesh returns the previous mesh to the pool.
        Mesh mesh = ScpObjectPooler.Get<Mesh>();
        mesh.Clear();
        mesh.name = GetEntityName() + "_preview";
        mesh.vertices = new Vector3[]
        {
            centerLocalPos - tangentLocalVector - binormalLocalVector + normalNegativeLocalVector,
            centerLocalPos - tangentLocalVector + binormalLocalVector + normalNegativeLocalVector,
            centerLocalPos + tangentLocalVector + binormalLocalVector + normalNegativeLocalVector,
            centerLocalPos + tangentLocalVector - binormalLocalVector + normalNegativeLocalVector,
            centerLocalPos - tangentLocalVector - binormalLocalVector + normalPositiveLocalVector,
            centerLocalPos + tangentLocalVector - binormalLocalVector + normalPositiveLocalVector,
            centerLocalPos + tangentLocalVector + binormalLocalVector + normalPositiveLocalVector,
            centerLocalPos - tangentLocalVector + binormalLocalVector + normalPositiveLocalVector
        };

        mesh.triangles = GetPreviewMeshTriangles();

        mesh.uv = new Vector2[]
        {
            new(0,0),
            new(0, openingHeight),
            new(openingBaseSegment.GetLength(), openingHeight),
            new(openingBaseSegment.GetLength(), 0),
            new(0, 0),
            new(openingBaseSegment.GetLength(), 0),
            new(openingBaseSegment.GetLength(), openingHeight),
            new(0, openingHeight)
        };

        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();

        Material material = ScpLibManager.GetLibOfType<ScpSurfaceFillingParamLib>().GetSurfaceFillingParamByID(GetPreviewFillingParamID())?.GetMaterial();
        if (_previewMeshRenderer != null)
        {
            _previewMeshRenderer.sharedMaterial = material;
        }
        return mesh;
    }

    /// <summary>
    /// Only the two wall-facing quads get triangles. The first index set is used when the opening's
    /// direction and the wall base segment's direction have a positive dot product; otherwise the
    /// flipped winding is used.
    /// </summary>
    private int[] GetPreviewMeshTriangles()
    {
        int[] trianglesIndexes = new int[]{
            0, 1, 2,
            0, 2, 3,
            4, 5, 6,
            4, 6, 7
        };

        int[] reversedTrianglesIndexes = new int[]{
            0, 2, 1,
            0, 3, 2,
            4, 6, 5,
            4, 7, 6
        };

        Vector3 openingWallNormal = openingBaseSegment.GetWorldDirection();
        Vector3 parentWallNormal = _parentWall.GetWallBaseSegment().GetWorldDirection();
        bool reversed = Vector3.Dot(openingWallNormal, parentWallNormal) > 0;

        return reversed ? trianglesIndexes : reversedTrianglesIndexes;
    }

    /// <summary>
    /// The renderer follows IsPreview(), and the mesh is only rebuilt while previewing. Outside
    /// preview the old mesh is kept but not drawn.
    /// </summary>
    private void UpdatePreviewMesh()
    {
        if (_previewMeshFilter == null)
        {
            _previewMeshFilter = gameObject.AddComponent<MeshFilter>();
            _previewMeshRenderer = gameObject.AddComponent<MeshRenderer>();
        }

        _previewMeshRenderer.enabled = IsPreview();

        if (!IsPreview())
        {
            return;
        }

        ScpObjectPooler.DisposeOf(_previewMeshFilter.sharedMesh);
        _previewMeshFilter.sharedMesh = CreatePreviewMesh();
    }

    /// <summary>
    /// A new link may be the one connecting this opening to its wall, which UpdateAppliedCuts
    /// requires before it cuts. The visuals are refreshed on every added link.
    /// </summary>
    public override void OnLinkAdded(ScpEntityLink2 newLink)
    {
        base.OnLinkAdded(newLink);

        UpdateOpeningVisuals();
    }

    public override int GetModificationTreePriority()
    {
        return 2;
    }

    /// <summary>
    /// Adds the base segment to the base class's list of entities this opening depends on.
    /// </summary>
    public override List<IScpEntity> GetChildrenEntitiesFromWhichThisDepends()
    {
        List<IScpEntity> parentEntities = base.GetChildrenEntitiesFromWhichThisDepends();

        if (openingBaseSegment != null)
        {
            parentEntities.Add(openingBaseSegment);
        }

        return parentEntities;
    }

    public override List<IScpEntity> GetModificationDependantEntities()
    {
        List<IScpEntity> modificationDependentEntities = base.GetModificationDependantEntities();

        if (ShouldUpdateVisualsInRealTime() && _frameCompositeDesignSpawner != null && _frameCompositeDesignSpawner.GetMainSegment() != null)
        {
            modificationDependentEntities.Add(_frameCompositeDesignSpawner.GetMainSegment());
        }

        return modificationDependentEntities;
    }

    /// <summary>
    /// Preview mode is switched on before the base handling, which hides the spawners and shows the
    /// preview box.
    /// </summary>
    public override void OnStartModification(IScpEntity sourceEntity)
    {
        SetIsPreview(true);

        base.OnStartModification(sourceEntity);
    }

    /// <summary>
    /// Rebuilds the visuals and the preview box on every modification step.
    /// </summary>
    public override void OnUpdateModification(IScpEntity sourceEntity)
    {
        UpdateOpeningVisuals();
        UpdatePreviewMesh();

        base.OnUpdateModification(sourceEntity);
    }

    /// <summary>
    /// Leaves preview mode, then refreshes. In non-real-time mode the frame spawner was not a
    /// dependent during the drag, so it gets a single InstantModify here.
    /// </summary>
    public override void OnEndModification(IScpEntity sourceEntity)
    {
        SetIsPreview(false);

        UpdateOpeningVisuals();

        if (!ShouldUpdateVisualsInRealTime() && _frameCompositeDesignSpawner != null)
        {
            _frameCompositeDesignSpawner.InstantModify();
        }

        base.OnEndModification(sourceEntity);
    }

    /// <summary>
    /// Unlike OnEndModification, this refreshes both spawners without regard to the real-time flag.
    /// </summary>
    public override void OnInstantModification(IScpEntity sourceEntity)
    {
        ScpLog.Debug("Instant modification on " + GetEntityName(), LogCategories.OPENING);

        UpdateOpeningVisuals();

        if (_frameCompositeDesignSpawner != null)
        {
            _frameCompositeDesignSpawner.InstantModify();
        }

        if (_insideCompositeDesignSpawner != null)
        {
            _insideCompositeDesignSpawner.InstantModify();
        }

        base.OnInstantModification(sourceEntity);
    }
}
