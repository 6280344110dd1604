/*
 * Builds a stair that rises from point A to point B of one main segment. From that segment it
 * derives eight border points, nine border segments, a zigzag of left and right step points, and
 * the step, side, back and bottom surface objects, all parented to the stair. Setters store a
 * parameter, call EntityEdited, then request InstantModify or PlanMeshGeneration. The mesh pass
 * calls GenerateSurfaceMeshes, which runs UpdateStair to move border points, resize the step point
 * and step surface lists and reshape the side outlines before the base class builds meshes. The
 * main segment must be supplied before Initialize, which creates borders before surfaces because
 * every surface is built on border points. Link ports expose the main segment, border segments and
 * outer surfaces for snapping, and gizmo handlers show or hide linked entities while the endpoints
 * are dragged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// A meshed stair, with customisable parameters
public class ScpStair : ScpMultiSurfaceMesh
{
    /// <summary>
    /// Segment from point A to point B that every derived point is computed from: its horizontal
    /// span is the stair length and its vertical span the stair height. It can only be replaced
    /// before initialization, through SetMainSegment.
    /// </summary>
    [Header("References")]
    private Scp3DSegment mainSegment;
    /// <summary>
    /// Side closures whose outlines are rebuilt on every UpdateStair from the bottom border points
    /// and the step zigzag, so their point count follows the step count.
    /// </summary>
    private ScpSurfaceObject leftSurface;
    private ScpSurfaceObject rightSurface;
    /// <summary>
    /// Four-point face at the top end over border points 2, 3, 5 and 4, reaching from the B edge
    /// down by the thickness offset.
    /// </summary>
    private ScpSurfaceObject backSurfaceObject;
    /// <summary>
    /// Four-point underside over border points 4, 5, 7 and 6; with no positive thickness it lies
    /// flat at point A's height, because points 4/5 drop the full rise and points 6/7 coincide with
    /// points 0/1.
    /// </summary>
    private ScpSurfaceObject bottomSurfaceObject;
    private MeshCollider _meshCollider;
    /// <summary>
    /// Nine segments in the fixed order appended by SetupBorderSegments; CreateAllSegmentsPorts
    /// refers to them by index, so that order must not change.
    /// </summary>
    private List<Scp3DSegment> borderSegments = new();
    /// <summary>
    /// Eight points: 0/1 at A left/right, 2/3 at B left/right, 4/5 below 2/3 by the thickness
    /// offset, and 6/7 moved from 0/1 toward B by the bottom offset.
    /// </summary>
    private List<ScpWorldPoint> borderPoints = new();
    /// <summary>
    /// Kept parallel to rightStepPoints: every insert and removal touches both lists at the same
    /// index, so entry i of each is the left and right end of the same zigzag corner.
    /// </summary>
    private List<ScpWorldPoint> leftStepPoints = new();
    private List<ScpWorldPoint> rightStepPoints = new();
    /// <summary>
    /// One surface per gap between consecutive step points, so after UpdateStair its count is one
    /// less than the step point count.
    /// </summary>
    private List<ScpSurfaceObject> stepsSurfaces = new();

    private bool isSlopeStair;

    private ScpStairPreset stairPreset;

    // Main params
    private float width = DEFAULT_WIDTH; // m in world space

    /// <summary>
    /// A value above -1 overrides the preset's step height; -1, the reset value, falls back to the
    /// preset and then to DEFAULT_STEP_HEIGHT. An override of 0 produces no steps.
    /// </summary>
    private float overridenStepHeight = -1f; // m in world space

    /// <summary>
    /// Same sentinel rule as overridenStepHeight; a resolved thickness of 0 or less makes the stair
    /// a solid wedge down to point A's height instead of a slab.
    /// </summary>
    private float overrideStairThickness = -1f; // m in world space

    private EStairSegmentAlignmentMode alignmentMode; // Determines whether the stair is centered on the main segment or aligned to one of its sides

    /// <summary>
    /// onStairWidthChanged is raised only by SetStairWidth after initialization with shouldNotify
    /// set; onStairPresetChanged is raised only by SetStairPreset after initialization.
    /// </summary>
    public Action onStairWidthChanged;
    public Action onStairPresetChanged;

    // Defaults
    public const float DEFAULT_STEP_HEIGHT = 0.18f;
    /// <summary>
    /// Fallbacks the getters use when neither an override nor a preset supplies a value.
    /// </summary>
    public const float DEFAULT_STAIR_THICKNESS = 0.3f;
    public const float DEFAULT_WIDTH = 2f;
    public const EStairSegmentAlignmentMode DEFAULT_ALIGNMENT_MODE = EStairSegmentAlignmentMode.CENTER;

    // Limits
    public const float MIN_LENGTH = 1f;
    /// <summary>
    /// MIN_LENGTH, MIN_HEIGHT and MIN_WIDTH are the thresholds below which UpdateStair leaves the
    /// geometry as it was.
    /// </summary>
    public const float MAX_LENGTH = 30f;
    public const float MIN_HEIGHT = .1f;
    public const float MAX_HEIGHT = 20f;
    public const float MIN_WIDTH = .1f;
    public const float MAX_WIDTH = 20f;
    /// <summary>
    /// The -1 minimum on step height and thickness matches the sentinel that means no override.
    /// </summary>
    public const float MIN_STEP_HEIGHT = -1;
    public const float MAX_STEP_HEIGHT = 10;
    public const float MIN_STAIR_THICKNESS = -1;
    public const float MAX_STAIR_THICKNESS = 10f;

    // Ports
    // Main segment
    public const string MAIN_SEGMENT_PORT = "stair_main_segment";
    /// <summary>
    /// Port names passed to CreateSegmentsPort: one for the segment and one for each endpoint.
    /// </summary>
    public const string MAIN_SEGMENT_POINT_A_PORT = "stair_main_segment_point_a";
    public const string MAIN_SEGMENT_POINT_B_PORT = "stair_main_segment_point_b";

    // Border segments
    public const string LEFT_COLUMN_SEGMENT_PORT = "stair_left_column_segment";
    /// <summary>
    /// CreateAllSegmentsPorts binds each border port triple to a borderSegments index; the index,
    /// not the name, decides which segment a port follows.
    /// </summary>
    public const string LEFT_COLUMN_POINT_A_PORT = "stair_left_column_point_a";
    public const string LEFT_COLUMN_POINT_B_PORT = "stair_left_column_point_b";
    public const string RIGHT_COLUMN_SEGMENT_PORT = "stair_right_column_segment";
    public const string RIGHT_COLUMN_POINT_A_PORT = "stair_right_column_point_a";
    public const string RIGHT_COLUMN_POINT_B_PORT = "stair_right_column_point_b";
    public const string BOTTOM_LEFT_HORIZONTAL_COLUMN_SEGMENT_PORT = "stair_bottom_left_horizontal_column_segment";
    public const string BOTTOM_LEFT_HORIZONTAL_COLUMN_POINT_A_PORT = "stair_bottom_left_horizontal_column_point_a";
    public const string BOTTOM_LEFT_HORIZONTAL_COLUMN_POINT_B_PORT = "stair_bottom_left_horizontal_column_point_b";
    public const string BOTTOM_RIGHT_HORIZONTAL_COLUMN_SEGMENT_PORT = "stair_bottom_right_horizontal_column_segment";
    public const string BOTTOM_RIGHT_HORIZONTAL_COLUMN_POINT_A_PORT = "stair_bottom_right_horizontal_column_point_a";
    public const string BOTTOM_RIGHT_HORIZONTAL_COLUMN_POINT_B_PORT = "stair_bottom_right_horizontal_column_point_b";
    public const string BACK_LEFT_VERTICAL_COLUMN_SEGMENT_PORT = "stair_back_left_vertical_column_segment";
    public const string BACK_LEFT_VERTICAL_COLUMN_POINT_A_PORT = "stair_back_left_vertical_column_point_a";
    public const string BACK_LEFT_VERTICAL_COLUMN_POINT_B_PORT = "stair_back_left_vertical_column_point_b";
    public const string BACK_RIGHT_VERTICAL_COLUMN_SEGMENT_PORT = "stair_back_right_vertical_column_segment";
    public const string BACK_RIGHT_VERTICAL_COLUMN_POINT_A_PORT = "stair_back_right_vertical_column_point_a";
    public const string BACK_RIGHT_VERTICAL_COLUMN_POINT_B_PORT = "stair_back_right_vertical_column_point_b";
    public const string BACK_HORIZONTAL_COLUMN_SEGMENT_PORT = "stair_back_horizontal_column_segment";
    public const string BACK_HORIZONTAL_COLUMN_POINT_A_PORT = "stair_back_horizontal_column_point_a";
    public const string BACK_HORIZONTAL_COLUMN_POINT_B_PORT = "stair_back_horizontal_column_point_b";
    public const string FRONT_COLUMN_SEGMENT_PORT = "stair_front_column_segment";
    public const string FRONT_COLUMN_POINT_A_PORT = "stair_front_column_point_a";
    public const string FRONT_COLUMN_POINT_B_PORT = "stair_front_column_point_b";
    public const string BACK_COLUMN_SEGMENT_PORT = "stair_back_column_segment";
    public const string BACK_COLUMN_POINT_A_PORT = "stair_back_column_point_a";
    public const string BACK_COLUMN_POINT_B_PORT = "stair_back_column_point_b";

    // Surfaces (we cannot call them GROUP_... as it is already defines as a field in ScpMultiSurfaceMesh)
    public const string LEFT_SURFACE_PORT = "stair_left_surface_port";
    /// <summary>
    /// Names for the ports that CreateAllSurfacePorts creates on the four outer surfaces; step
    /// surfaces get no port.
    /// </summary>
    public const string RIGHT_SURFACE_PORT = "stair_right_surface_port";
    public const string BACK_SURFACE_PORT = "stair_back_surface_port";
    public const string BOTTOM_SURFACE_PORT = "stair_bottom_surface_port";

    // Groups
    public const string GROUP_STAIR_POINTS = "stair_points_group";
    /// <summary>
    /// Groups attached to the ports: points, segments and surfaces each go in their own group.
    /// </summary>
    public const string GROUP_STAIR_SEGMENTS = "stair_segments_group";
    public const string GROUP_STAIR_SURFACES_PORT = "stair_surfaces_group";
    private const string STAIRS_ICON_CLASS = "Icon_Stair";


    /// <summary>
    /// Returns the vector from a center-line position to one side edge. Example with width 2 and
    /// side direction s: CENTER gives -s for left and +s for right; LEFT gives 0 for left and +2s
    /// for right; RIGHT gives -2s for left and 0 for right. The left side is always on the negative
    /// side direction.
    /// </summary>
    public Vector3 GetSideOffset(bool isLeft)
    {
        Vector3 worldSideDirection = GetWorldStairSideDirection();
        if (alignmentMode == EStairSegmentAlignmentMode.CENTER) return worldSideDirection * width * .5f * (isLeft ? -1 : 1);
        if ((isLeft && alignmentMode == EStairSegmentAlignmentMode.LEFT) || (!isLeft && alignmentMode == EStairSegmentAlignmentMode.RIGHT)) return Vector3.zero;
        return worldSideDirection * width * (isLeft ? -1 : 1);
    }

    /// <summary>
    /// Horizontal unit vector across the stair, from the cross product of the main segment
    /// direction with world up; for a direction along +Z it is -X. A vertical main segment gives a
    /// zero cross product, and normalizing that yields the zero vector.
    /// </summary>
    public Vector3 GetWorldStairSideDirection()
    {
        Vector3 stairDirection = mainSegment.GetWorldDirection();
        Vector3 worldUp = Vector3.up;
        Vector3 side = Vector3.Cross(stairDirection, worldUp);
        return side.normalized;
    }

    /// <summary>
    /// Main segment direction with its vertical part removed and renormalized: the plan-view run
    /// direction used for step depth and the bottom offset.
    /// </summary>
    public Vector3 GetStairWorldHorizontalDirection()
    {
        Vector3 worldDirection = mainSegment.GetWorldDirection();
        worldDirection.y = 0f;
        return worldDirection.normalized;
    }

    /// <summary>
    /// Signed rise from A to B. It is negative when B is below A, and UpdateStair then rejects it
    /// as below MIN_HEIGHT.
    /// </summary>
    public float GetStairHeight()
    {
        if (mainSegment == null) return 0;
        return Vector3.Dot(mainSegment.GetPointBWorldPosition() - mainSegment.GetPointAWorldPosition(), Vector3.up);
    }

    /// <summary>
    /// Moves point B vertically while keeping its horizontal offset from A; RemoveAllNewLinksAsPort
    /// is called on point B before it moves. With updateStair false, the caller must trigger the
    /// rebuild.
    /// </summary>
    public void SetStairHeight(float height, bool updateStair = true)
    {
        if (mainSegment == null) return;
        mainSegment.GetPointB().RemoveAllNewLinksAsPort();
        EntityEdited();

        // Example: A at (0,0,0), B at (4,2,0) and height 3 give direction (4,0,0) and a new B at
        // (4,3,0).
        Vector3 direction = mainSegment.GetPointBWorldPosition() - mainSegment.GetPointAWorldPosition();
        direction.y = 0;
        mainSegment.GetPointB()
            .SetWorldPosition(
                mainSegment.GetPointAWorldPosition() + direction + (Vector3.up * height)
            );

        if (updateStair) InstantModify();
    }

    /// <summary>
    /// Horizontal distance between A and B, ignoring the rise.
    /// </summary>
    public float GetStairLength()
    {
        if (mainSegment == null) return 0;
        Vector3 direction = mainSegment.GetPointBWorldPosition() - mainSegment.GetPointAWorldPosition();
        direction.y = 0;
        return direction.magnitude;
    }

    /// <summary>
    /// Moves point B along the current plan-view direction to the requested run while keeping the
    /// rise; GetStairHeight is evaluated before SetWorldPosition, so it still reads the old B.
    /// </summary>
    public void SetStairLength(float length, bool updateStair = true)
    {
        if (mainSegment == null) return;
        mainSegment.GetPointB().RemoveAllNewLinksAsPort();
        EntityEdited();

        // Example: A at the origin, B at (3,2,4), length 10: the direction (3,0,4) normalizes to
        // (0.6,0,0.8), so B becomes (6,2,8). If B is straight above A, the direction normalizes to
        // zero and B stays above A whatever the length.
        Vector3 direction = mainSegment.GetPointBWorldPosition() - mainSegment.GetPointAWorldPosition();
        direction.y = 0;
        direction.Normalize();
        mainSegment.GetPointB()
            .SetWorldPosition(
                mainSegment.GetPointAWorldPosition() + direction * length + (Vector3.up * GetStairHeight())
            );

        if (updateStair) InstantModify();
    }

    public float GetStairWidth()
    {
        return width;
    }

    /// <summary>
    /// The width is stored even before initialization, but events, EntityEdited and the rebuild
    /// only run once the stair is initialized. With shouldNotify false, the width changes without
    /// raising onStairWidthChanged.
    /// </summary>
    public void SetStairWidth(float width, bool updateStair = true, bool shouldNotify = true)
    {
        this.width = width;
        if (!HasBeenInitialized()) return;
        if (shouldNotify) onStairWidthChanged?.Invoke();
        EntityEdited();
        if (updateStair) InstantModify();
    }

    public ScpStairPreset GetStairPreset()
    {
        return stairPreset;
    }

    /// <summary>
    /// Returns -1 when no preset is set.
    /// </summary>
    public int GetStairPresetID()
    {
        return stairPreset?.GetElementID() ?? -1;
    }

    /// <summary>
    /// The tool sync runs before the initialization check and is skipped for a null preset or when
    /// the owner is not a stair tool.
    /// </summary>
    public void SetStairPreset(ScpStairPreset stairPreset, bool updateStair = true)
    {
        this.stairPreset = stairPreset;
        // Update stair tool current preset if this stair's preset changes
        ScpStairTool stairTool = GetToolOwner() as ScpStairTool;
        if (stairTool != null && stairPreset != null)
        {
            stairTool.SetStairPresetID(stairPreset.GetElementID());
        }
        // Before initialization, only the field and the tool are updated, and onStairPresetChanged
        // is not raised.
        if (!HasBeenInitialized()) return;
        // Overrides are cleared so the new preset's step height and thickness apply; each reset
        // passes updateStair false, leaving a single rebuild below.
        ResetOverridenValues();
        EntityEdited();
        // InitializeStairVisual recreates all borders and surfaces, which is how the surfaces get
        // the new preset's filling parameter, since this class reads GetSurfaceFillingParam only
        // when creating a surface. With updateStair false, the existing surfaces keep their
        // earlier filling.
        if (updateStair)
        {
            InitializeStairVisual();
            PlanMeshGeneration();
        }

        // Notify
        onStairPresetChanged?.Invoke();
    }

    /// <summary>
    /// Important method defining a stair generation seed.
    /// </summary>
    public int GetGenerationSeed()
    {
        return generationSeed;
    }

    /// <summary>
    /// A seed of -1 is replaced by a random int in [0, 1000000); UnityEngine.Random.Range excludes
    /// the upper bound for ints.
    /// </summary>
    public void SetGenerationSeed(int newGenerationSeed)
    {
        if (newGenerationSeed == -1)
        {
            newGenerationSeed = UnityEngine.Random.Range(0, 1000000);
        }

        // EntityEdited runs even when the seed turns out to be unchanged.
        EntityEdited();

        // the seed is not changed?
        if (newGenerationSeed == generationSeed)
            return;

        generationSeed = newGenerationSeed;
        // Reseeds Unity's global random state, so Random draws made after this point repeat for
        // the same seed.
        UnityEngine.Random.InitState(generationSeed);
        if (!HasBeenInitialized()) return;
        // After initialization, every current surface receives -1, then UpdateStair reshapes the
        // geometry.
        foreach (ScpSurfaceObject surfaceObject in GetSurfaceObjects())
        {
            surfaceObject?.SetGenerationSeed(-1);
        }
        UpdateStair();
    }

    public EStairSegmentAlignmentMode GetAlignmentMode()
    {
        return alignmentMode;
    }

    /// <summary>
    /// Calls EntityEdited and PlanMeshGeneration without an initialization check; the mode moves
    /// points through GetSideOffset on the next UpdateStair.
    /// </summary>
    public void SetAlignmentMode(EStairSegmentAlignmentMode alignmentMode, bool updateStair = true)
    {
        this.alignmentMode = alignmentMode;
        EntityEdited();
        if (updateStair) PlanMeshGeneration();
    }



    /// <summary>
    /// Priority is an override above -1, then the preset value, then DEFAULT_STEP_HEIGHT. Example:
    /// override -1 and no preset give 0.18.
    /// </summary>
    public float GetDefaultStepHeight()
    {
        if (overridenStepHeight > -1f) return overridenStepHeight;
        return stairPreset?.GetDefaultStepHeight() ?? DEFAULT_STEP_HEIGHT;
    }

    /// <summary>
    /// The override is stored even before initialization; the step count changes on the next mesh
    /// pass.
    /// </summary>
    public void SetOverridenStepHeight(float stepHeight, bool updateStair = true)
    {
        overridenStepHeight = stepHeight;
        if (!HasBeenInitialized()) return;
        EntityEdited();
        if (updateStair) PlanMeshGeneration();
    }

    /// <summary>
    /// Same priority chain as GetDefaultStepHeight, ending at DEFAULT_STAIR_THICKNESS.
    /// </summary>
    public float GetStairThickness()
    {
        if (overrideStairThickness > -1f) return overrideStairThickness;
        if (stairPreset != null) return stairPreset.GetDefaultStairThickness();
        return DEFAULT_STAIR_THICKNESS;
    }

    public void SetOverrideStairThickness(float stairThickness, bool updateStair = true)
    {
        overrideStairThickness = stairThickness;
        if (!HasBeenInitialized()) return;
        EntityEdited();
        if (updateStair) PlanMeshGeneration();
    }

    /// <summary>
    /// Restores both sentinels without requesting a rebuild; callers such as SetStairPreset
    /// schedule the rebuild themselves.
    /// </summary>
    public void ResetOverridenValues()
    {
        SetOverrideStairThickness(-1f, false);
        SetOverridenStepHeight(-1f, false);
    }



    /// <summary>
    /// Returns the stair's own list when it has entries, so callers share it; an empty or null list
    /// yields a new empty list instead.
    /// </summary>
    public List<ScpWorldPoint> GetBorderPoints()
    {
        if (borderPoints == null || borderPoints.Count == 0)
        {
            return new List<ScpWorldPoint>();
        }

        return borderPoints;
    }

    public List<Scp3DSegment> GetBorderSegments()
    {
        if (borderSegments == null || borderSegments.Count == 0)
        {
            return new List<Scp3DSegment>();
        }
        return borderSegments;
    }

    /// <summary>
    /// Returns null for any index outside the nine segments, or before SetupBorderSegments has run;
    /// the endpoint port lambdas use null propagation on that result.
    /// </summary>
    public Scp3DSegment GetBorderSegmentAtIndex(int index)
    {
        if (borderSegments == null || index < 0 || index >= borderSegments.Count)
        {
            return null;
        }
        return this.borderSegments[index];
    }

    public Scp3DSegment GetMainSegment()
    {
        return mainSegment;
    }

    /// <summary>
    /// Only allowed before initialization. Passing the current segment does nothing; otherwise the
    /// previous segment is deleted before the new one is stored, so the old one must not be reused.
    /// </summary>
    public void SetMainSegment(Scp3DSegment newMainSegment)
    {
        if (HasBeenInitialized()) throw new Exception("Cannot set the main segment after the stair has been initialized");
        if (mainSegment == newMainSegment) return;
        mainSegment?.Delete();
        mainSegment = newMainSegment;
    }

    /// <summary>
    /// Builds a new list on each call, in the order left, right, back, bottom, then the steps, and
    /// skips null entries.
    /// </summary>
    public override List<ScpSurfaceObject> GetSurfaceObjects()
    {
        List<ScpSurfaceObject> surfaceObjects = new();
        if (leftSurface != null) surfaceObjects.Add(leftSurface);
        if (rightSurface != null) surfaceObjects.Add(rightSurface);
        if (backSurfaceObject != null) surfaceObjects.Add(backSurfaceObject);
        if (bottomSurfaceObject != null) surfaceObjects.Add(bottomSurfaceObject);
        foreach (ScpSurfaceObject surfaceObject in stepsSurfaces)
        {
            if (surfaceObject != null) surfaceObjects.Add(surfaceObject);
        }

        return surfaceObjects;
    }

    public override ScpInspectorDescriptor GetInspectorDescriptor()
    {
        return new ScpStairInspectorDescriptor(this);
    }

    public override bool ShouldSupportUndoRedo()
    {
        return true;
    }

    public override int GetPreviewFillingParamID()
    {
        return 22;
    }

    /// <summary>
    /// Looks the filling parameter up by the preset's filling parameter ID; without a preset,
    /// surfaces are created with null wrapped in ScpOptionalSurfaceFillingParam.
    /// </summary>
    private ScpSurfaceFillingParam GetSurfaceFillingParam()
    {
        if (stairPreset == null) return null;
        ScpSurfaceFillingParamLib surfaceFillingParamLib = ScpLibManager.GetSurfaceFillingParamLib();
        return surfaceFillingParamLib.GetSurfaceFillingParamByID(stairPreset.GetFillingParamID());
    }

    /// <summary>
    /// Preview mode also removes all steps, because GetDesiredStepCount returns 0; the next update
    /// then leaves a single sloped step surface from A to B.
    /// </summary>
    public override void SetIsPreview(bool isPreview)
    {
        base.SetIsPreview(isPreview);
        foreach (ScpSurfaceObject surfaceObject in GetSurfaceObjects())
        {
            if (surfaceObject == null) continue;
            surfaceObject.SetIsPreview(isPreview);
        }
    }

    public override EToolName GetToolName()
    {
        return EToolName.STAIR;
    }

    public override string GetHierarchyIconClassName()
    {
        return STAIRS_ICON_CLASS;
    }

    #region Entity Creation Methods
    /// <summary>
    /// Overloads: this one places both ends at the origin, and the next parents the stair to the
    /// current building floor with no transform origin entity.
    /// </summary>
    public static ScpStair CreateEmpty(IScpEntity parentEntity, ScpMBEntity worldPointsTransformOriginEntity)
    {
        return CreateEmpty(parentEntity, worldPointsTransformOriginEntity, Vector3.zero, Vector3.zero);
    }

    public static ScpStair CreateEmpty(Vector3 from, Vector3 to)
    {
        return CreateEmpty(ScpLevelManager.GetCurrentBuildingFloor(), null, from, to);
    }

    /// <summary>
    /// Creates an empty stair entity with the minimum required parameters.
    /// </summary>
    public static ScpStair CreateEmpty(IScpEntity parentEntity, ScpMBEntity worldPointsTransformOriginEntity, Vector3 from, Vector3 to)
    {
        // The main segment is created without a parent; Initialize later parents it to the stair.
        Scp3DSegment mainSegment = Scp3DSegment.CreateEmpty(null, worldPointsTransformOriginEntity, from, to);
        // Uses no preset, zero numeric values and center alignment; without a preset UpdateStair
        // returns early, so no geometry is shaped until a preset is set.
        ScpStairCreationParams stairCreationParams = new ScpStairCreationParams(
            null,
            mainSegment,
            0f,
            0f,
            0,
            EStairSegmentAlignmentMode.CENTER
        );

        return Create(null, parentEntity, stairCreationParams);
    }

    /// <summary>
    /// Wraps the main segment in ScpOptional3DSegment and copies the preset, width, step height
    /// override, seed and alignment into the factory params before CreateEntity builds the stair.
    /// </summary>
    public static ScpStair Create(ScpStair existingStair, IScpEntity parentEntity, ScpStairCreationParams stairCreationParams, int entityID = -1, bool shouldRegisterEntity = true)
    {
        return new ScpStairFactory(new ScpStairFactoryParams
        {
            existingEntity = existingStair,
            entityID = entityID,
            shouldRegisterEntity = shouldRegisterEntity,
            // inherited params (through ScpEntityFactory)
            parentEntity = parentEntity,
            // params
            mainSegment = new ScpOptional3DSegment(stairCreationParams.mainSegment),
            stairPreset = stairCreationParams.stairPreset,
            width = stairCreationParams.width,
            overridenStepHeight = stairCreationParams.overridenStepHeight,
            generationSeed = stairCreationParams.generationSeed,
            alignmentMode = stairCreationParams.alignmentMode,
        }).CreateEntity();
    }
    #endregion

    // Update()
    public void Update()
    {
        // Quick test of the seed generation
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // SetGenerationSeed(-1) picks a random seed and, once the stair is initialized,
            // already runs UpdateStair; PlanMeshGeneration then schedules the mesh pass.
            SetGenerationSeed(-1);
            PlanMeshGeneration();
        }
    }
    #region Init

    /// <summary>
    /// Copies the creation params straight into the fields, bypassing the setters, so no
    /// EntityEdited, events or rebuilds happen; the main segment is assigned without SetMainSegment
    /// deleting a previous one.
    /// </summary>
    public void SetProperties(ScpStairCreationParams stairCreationParams, IScpEntity parentEntity, string newEntityName = "")
    {
        base.SetProperties(parentEntity, newEntityName);
        this.stairPreset = stairCreationParams.stairPreset;
        this.mainSegment = stairCreationParams.mainSegment;
        this.width = stairCreationParams.width;
        this.generationSeed = stairCreationParams.generationSeed;
        this.alignmentMode = stairCreationParams.alignmentMode;
    }

    /// <summary>
    /// Order matters: the main segment is parented first, the visuals are created before
    /// base.Initialize, a mesh pass is planned, and then the preview flag is reapplied.
    /// </summary>
    public override void Initialize()
    {
        mainSegment?.SetParentEntity(this);
        InitializeStairVisual();
        base.Initialize();
        PlanMeshGeneration();
        // Surfaces created in InitializeStairVisual did not exist when the preview flag was first
        // set, so the current flag is pushed to them here.
        SetIsPreview(IsPreview());
    }

    /// <summary>
    /// Borders must come first, because the surface setup indexes borderPoints 0 to 7 and would
    /// throw on an empty list.
    /// </summary>
    private void InitializeStairVisual()
    {
        SetupAllBorders();
        SetupAllSurfaces();
    }
    #endregion

    #region Update Stair
    /// <summary>
    /// Reshapes points and surface outlines before the base class builds meshes, so the meshes use
    /// current positions.
    /// </summary>
    protected override void GenerateSurfaceMeshes()
    {
        // Stair update
        UpdateStair();
        base.GenerateSurfaceMeshes();
    }

    /// <summary>
    /// Updates the steps according to the main segment parameters.
    /// </summary>
    public void UpdateStair()
    {
        // Nothing changes outside the PLAYING state, without a preset, or when the stair is below
        // the minimum height, length or width; the previous geometry stays as it was.
        if (ScpStateManager.GetGameState() != EGameState.PLAYING) return;
        if (stairPreset == null) return;
        // Example: a rise of 0.05 m fails MIN_HEIGHT (0.1) and a run of 0.8 m fails MIN_LENGTH
        // (1), so either one returns early.
        if (GetStairHeight() < MIN_HEIGHT || GetStairLength() < MIN_LENGTH || GetStairWidth() < MIN_WIDTH) return;
        // Debug log
        ScpLog.Debug("Updating stair", LogCategories.STAIR);
        // Border points move first, because the side outlines rebuilt in UpdateAllSurfaces include
        // border points 4 to 7.
        UpdateBorders();
        UpdateAllSurfaces();
        UpdateStairCollider();
        // Update gizmo
        GetGizmo()?.UpdateGizmos();
    }
    #endregion

    #region Listeners
    /// <summary>
    /// Changes to the main segment mark the stair as edited; UnbindListeners removes the same
    /// handler, so the two calls must stay paired.
    /// </summary>
    public override void BindListeners()
    {
        base.BindListeners();
        // Update port when point A or point B are deleted
        mainSegment.onSegmentChanged += EntityEdited;
    }

    public override void UnbindListeners()
    {
        base.UnbindListeners();
        // Update port when point A or point B are deleted
        mainSegment.onSegmentChanged -= EntityEdited;
    }
    #endregion

    #region Delete Function
    /// <summary>
    /// Surfaces are removed before the border points they were built on; DeleteAllSurfaces calls
    /// DeleteBorderSurfaces again, which finds the fields nulled and does nothing.
    /// </summary>
    public override void Delete()
    {
        // Delete surfaces
        DeleteBorderSurfaces();
        DeleteAllSurfaces();
        DeleteAllBorders();

        // Delete main segment
        mainSegment?.Delete();

        // Removing the entity from the registry
        if (GetShouldRegisterEntity())
        {
            // Only a registered stair is removed from the current floor's registry.
            ScpLevelManager.GetCurrentBuildingFloor()?.UnregisterStair(this);
        }

        // Delete entity
        base.Delete();
    }

    /// <summary>
    /// While the stair is selected, entities linked to either endpoint of the main segment show
    /// passive gizmos; OnUnselected disables them again.
    /// </summary>
    public override void OnSelected()
    {
        base.OnSelected();
        SetGizmoModeOfLinkTargets(mainSegment.GetPointA(), EGizmoMode.PASSIVE);
        SetGizmoModeOfLinkTargets(mainSegment.GetPointB(), EGizmoMode.PASSIVE);
    }

    /// <summary>
    /// For each link on which the point is a port entity, sets the gizmo mode of every other port
    /// entity on that link; entities without a gizmo are skipped.
    /// </summary>
    private void SetGizmoModeOfLinkTargets(ScpWorldPoint wp, EGizmoMode gizmoMode)
    {
        List<ScpEntityLink2> pointALinks = wp.GetEntityLinksAsPortEntity();
        foreach (var link in pointALinks)
        {
            var portEntities = link.GetOtherPortEntities(wp);
            foreach (var portEntity in portEntities)
            {
                portEntity.GetGizmo()?.SetGizmoMode(gizmoMode);
            }
        }
    }

    public override void OnUnselected()
    {
        base.OnUnselected();
        SetGizmoModeOfLinkTargets(mainSegment.GetPointA(), EGizmoMode.DISABLED);
        SetGizmoModeOfLinkTargets(mainSegment.GetPointB(), EGizmoMode.DISABLED);
    }
    #endregion

    #region Visual Update
    #region Borders
    /// <summary>
    /// Setups the border points and segments that will define the general shape of the stair.
    /// </summary>
    private void SetupAllBorders()
    {
        SetupBorderPoints();
        SetupBorderSegments();
    }

    /// <summary>
    /// Updates the border points and segments that define the general shape of the stair.
    /// At the end of this method, the stair's visual should only use points and surfaces defined by this method.
    /// </summary>
    private void UpdateBorders()
    {
        // Update border points
        UpdateBorderPoints();

        // Update border segments
        UpdateBorderSegments();
    }

    /// <summary>
    /// Deletes the border points and segments that define the general shape of the stair.
    /// </summary>
    private void DeleteAllBorders()
    {
        DeleteBorderPoints();
        DeleteBorderSegments();
    }

    /// <summary>
    /// Setups the border (points) of the current stair and stores them in <see cref="borderPoints"/>.
    /// Must be called after the main segment is setup.
    /// </summary>
    private void SetupBorderPoints()
    {
        // Old points are deleted first, then eight registered points are created at default
        // positions; UpdateBorderPoints sets their real positions later.
        DeleteBorderPoints();
        for (int i = 0; i < 8; i++)
        {
            ScpWorldPoint point = CreateBorderPoint(i);
            borderPoints.Add(point);
        }
    }

    /// <summary>
    /// Each point is named after the stair plus its index, for example Stair12_border_point_3.
    /// </summary>
    private ScpWorldPoint CreateBorderPoint(int index)
    {

        return new ScpWorldPointFactory(new ScpWorldPointFactoryParams
        {
            // inherited params (through ScpEntityFactory)
            parentEntity = this,
            shouldRegisterEntity = true,
            entityName = GetEntityName() + "_border_point_" + index,
        }).CreateEntity();

    }

    /// <summary>
    /// Does nothing before SetupBorderPoints has filled the list.
    /// </summary>
    private void UpdateBorderPoints()
    {
        if (borderPoints == null || borderPoints.Count == 0)
        {
            return;
        }
        for (int i = 0; i < borderPoints.Count; i++)
        {
            UpdateBorderPoint(i);
        }
    }

    private void UpdateBorderPoint(int index)
    {
        if (index < 0 || index >= borderPoints.Count)
        {
            throw new ArgumentOutOfRangeException("index", "Index is out of range for border points");
        }
        // Determine the new position of the border point
        Vector3 worldPosition = GetBorderPointDesiredWorldPosition(index);
        // Set the new position of the border point
        borderPoints[index].SetWorldPosition(worldPosition);
    }

    /// <summary>
    /// Uses the same index layout as borderPoints: the A corners, the B corners, the B corners
    /// lowered by GetStairThicknessOffset, and the A corners moved along the plan direction by
    /// GetStairThicknessBottomOffset.
    /// </summary>
    private Vector3 GetBorderPointDesiredWorldPosition(int index)
    {
        if (index < 0 || index >= borderPoints.Count)
        {
            throw new ArgumentOutOfRangeException("index", "Index is out of range for border points");
        }
        // Determine the new position of the border point
        Vector3 mainSegmentPointA = mainSegment.GetPointAWorldPosition();
        Vector3 mainSegmentPointB = mainSegment.GetPointBWorldPosition();
        Vector3 stairPlanViewDirection = GetStairWorldHorizontalDirection();
        float stairThicknessOffset = GetStairThicknessOffset();
        float stairThicknessBottomOffset = GetStairThicknessBottomOffset();
        switch (index)
        {
            case 0:
                // Left column points
                return mainSegmentPointA + GetSideOffset(true);
            case 1:
                // Right column points
                return mainSegmentPointA + GetSideOffset(false);
            case 2:
                // Left column points
                return mainSegmentPointB + GetSideOffset(true);
            case 3:
                // Right column points
                return mainSegmentPointB + GetSideOffset(false);
            // Example: A (0,0,0), B (4,3,0), width 2 centered, thickness 0.3: the side direction
            // is +Z, so point 2 is (4,3,-1) and point 4 is (4,2.7,-1).
            case 4:
                // Bottom left column points
                return mainSegmentPointB + GetSideOffset(true) - Vector3.up * stairThicknessOffset;
            case 5:
                // Bottom right column points
                return mainSegmentPointB + GetSideOffset(false) - Vector3.up * stairThicknessOffset;
            // In the same example the bottom offset is 0.4, so point 6 is (0.4,0,-1), where an
            // underside parallel to the slope through point 4 reaches A's height.
            case 6:
                // Back left column points
                return mainSegmentPointA + GetSideOffset(true) + stairPlanViewDirection * stairThicknessBottomOffset;
            case 7:
                // Back right column points
                return mainSegmentPointA + GetSideOffset(false) + stairPlanViewDirection * stairThicknessBottomOffset;
            default:
                throw new ArgumentOutOfRangeException("index", "Index is out of range for border points");
        }
    }

    /// <summary>
    /// Vertical drop from the top edge to points 4/5; without a positive thickness it drops the
    /// full rise, down to A's height.
    /// </summary>
    private float GetStairThicknessOffset()
    {
        float stairThickness = GetStairThickness();
        if (stairThickness <= 0) return GetStairHeight();
        return stairThickness;
    }

    /// <summary>
    /// Horizontal distance from A at which a slab of vertical thickness t, parallel to the slope,
    /// reaches A's height: t / tan(slope). Example: a rise of 3 over a run of 4 gives tan 0.75, so
    /// t = 0.3 yields 0.4. Zero or negative thickness yields 0.
    /// </summary>
    private float GetStairThicknessBottomOffset()
    {
        float stairThickness = GetStairThickness();
        if (stairThickness <= 0) return 0;
        Vector3 mainSegmentDirection = mainSegment.GetWorldDirection();
        Vector3 stairPlanViewDirection = GetStairWorldHorizontalDirection();
        float angle = Vector3.Angle(mainSegmentDirection, stairPlanViewDirection);
        return stairThickness / Mathf.Tan(angle * Mathf.Deg2Rad);
    }

    /// <summary>
    /// Recreates a null list, deletes each non-null point, then empties the list.
    /// </summary>
    private void DeleteBorderPoints()
    {
        if (borderPoints == null)
        {
            borderPoints = new List<ScpWorldPoint>();
        }
        foreach (ScpWorldPoint point in borderPoints)
        {
            point?.Delete();
        }
        borderPoints.Clear();
    }

    /// <summary>
    /// Appends in a fixed order, giving the border point pairs 0:(0,2), 1:(1,3), 2:(0,1), 3:(2,3),
    /// 4:(0,4), 5:(1,5), 6:(4,2), 7:(5,3), 8:(4,5).
    /// </summary>
    private void SetupBorderSegments()
    {
        DeleteBorderSegments();
        // Left and right columns (vertical)
        borderSegments.Add(CreateBorderSegment(0, 2));
        borderSegments.Add(CreateBorderSegment(1, 3));

        // Top and bottom horizontal columns on left and right side
        borderSegments.Add(CreateBorderSegment(0, 1));
        borderSegments.Add(CreateBorderSegment(2, 3));

        // Bottom left and right columns (vertical)
        borderSegments.Add(CreateBorderSegment(0, 4));
        borderSegments.Add(CreateBorderSegment(1, 5));

        // Bottom left and right horizontal columns
        borderSegments.Add(CreateBorderSegment(4, 2));
        borderSegments.Add(CreateBorderSegment(5, 3));

        // Bottom center column
        borderSegments.Add(CreateBorderSegment(4, 5));
    }

    /// <summary>
    /// Requires the border points to exist; each segment gets hasControlOverPoints false and is
    /// named after both indices, for example _border_segment_0_2.
    /// </summary>
    private Scp3DSegment CreateBorderSegment(int borderPointIndexFrom, int borderPointIndexTo)
    {
        // Vertical line on the left side from point A to B
        ScpWorldPoint pointFromVerticalLeft = borderPoints[borderPointIndexFrom];
        ScpWorldPoint pointToVerticalLeft = borderPoints[borderPointIndexTo];
        return new Scp3DSegmentFactory(new()
        {
            // inherited params (through ScpEntityFactory)
            parentEntity = this,
            shouldRegisterEntity = true,
            entityName = GetEntityName() + "_border_segment_" + borderPointIndexFrom + "_" + borderPointIndexTo,
            // params
            hasControlOverPoints = false,
            pointA = new ScpOptionalWorldPoint(pointFromVerticalLeft),
            pointB = new ScpOptionalWorldPoint(pointToVerticalLeft),
        }).CreateEntity();
    }

    private void UpdateBorderSegments()
    {
        // Should not update anything for now
        return;
    }

    private void DeleteBorderSegments()
    {
        if (borderSegments == null)
        {
            borderSegments = new List<Scp3DSegment>();
        }
        foreach (Scp3DSegment segment in borderSegments)
        {
            segment?.Delete();
        }
        borderSegments.Clear();
    }


    #endregion

    #region Surfaces
    /// <summary>
    /// Creates the start and end step points, one step surface and the four border surfaces;
    /// UpdateAllSurfaces adjusts the counts later.
    /// </summary>
    private void SetupAllSurfaces()
    {
        DeleteAllSurfaces();
        SetupStepPoints();
        SetupStepSurfaces();
        SetupBorderSurfaces();
    }

    /// <summary>
    /// Step points are resized and moved before the step surfaces read pairs i and i+1, and before
    /// the side outlines list them.
    /// </summary>
    private void UpdateAllSurfaces()
    {
        UpdateStepPoints();
        UpdateStepsSurfaces();
        UpdateAllBorderSurfaces();
    }

    private void DeleteAllSurfaces()
    {
        DeleteStepsSurfaces();
        DeleteBorderSurfaces();
    }

    private void SetupStepPoints()
    {
        DeleteStepPoints();
        CreateStepPoints();
    }

    /// <summary>
    /// Starts each side with two points, the A end and the B end; AdaptStepPointsCount inserts the
    /// rest between them.
    /// </summary>
    private void CreateStepPoints()
    {
        leftStepPoints = new List<ScpWorldPoint>();
        rightStepPoints = new List<ScpWorldPoint>();
        // Initializing start and end points in both left and right step points lists.
        leftStepPoints.Add(CreateStepPoint());
        leftStepPoints.Add(CreateStepPoint());
        rightStepPoints.Add(CreateStepPoint());
        rightStepPoints.Add(CreateStepPoint());
    }

    /// <summary>
    /// Step points are parented to the stair but never registered, unlike border points.
    /// </summary>
    private ScpWorldPoint CreateStepPoint()
    {
        return new ScpWorldPointFactory(new ScpWorldPointFactoryParams
        {
            // inherited params (through ScpEntityFactory)
            parentEntity = this,
            shouldRegisterEntity = false,
        }).CreateEntity();
    }

    /// <summary>
    /// Inserts a new point into each list at the same index, keeping the lists parallel; the range
    /// check uses the left list only.
    /// </summary>
    private void CreateStepPointsAtIndex(int index)
    {
        if (index < 0 || index >= leftStepPoints.Count)
        {
            throw new ArgumentOutOfRangeException("index", "Index is out of range for step points");
        }
        ScpWorldPoint leftPoint = CreateStepPoint();
        leftStepPoints.Insert(index, leftPoint);
        ScpWorldPoint rightPoint = CreateStepPoint();
        rightStepPoints.Insert(index, rightPoint);
    }

    /// <summary>
    /// Updates the points that define the surfaces of the stair.
    /// </summary>
    private void UpdateStepPoints()
    {
        // Update the points count
        AdaptStepPointsCount();

        // Update the points positions
        UpdateStepPointsPositions();
    }

    /// <summary>
    /// Moves every step point pair; empty or missing lists are left alone.
    /// </summary>
    private void UpdateStepPointsPositions()
    {
        if (leftStepPoints == null || rightStepPoints == null || leftStepPoints.Count == 0 || rightStepPoints.Count == 0)
        {
            return;
        }
        for (int i = 0; i < leftStepPoints.Count; i++)
        {
            UpdateStepPointPosition(i);
        }
    }

    /// <summary>
    /// Both ends of a corner share the same center-line position, offset sideways by GetSideOffset,
    /// so the alignment mode moves steps and border points alike.
    /// </summary>
    private void UpdateStepPointPosition(int index)
    {
        if (index < 0 || index >= leftStepPoints.Count || index >= rightStepPoints.Count)
        {
            throw new ArgumentOutOfRangeException("index", "Index is out of range for step points");
        }
        Vector3 centerWorldPosition = GetStepPointDesiredCenterWorldPosition(index); // Either from step position, or final position on last point

        Vector3 stepPointA = centerWorldPosition + GetSideOffset(true);
        leftStepPoints[index].SetWorldPosition(stepPointA);
        Vector3 stepPointB = centerWorldPosition + GetSideOffset(false);
        rightStepPoints[index].SetWorldPosition(stepPointB);
    }

    /// <summary>
    /// Zigzag rule for index i: rise floor((i+1)/2) steps and advance floor(i/2) steps from A.
    /// Example: i=0 is A, i=1 the top of the first riser, i=2 the end of the first tread, i=3 the
    /// top of the second riser.
    /// </summary>
    private Vector3 GetStepPointDesiredCenterWorldPosition(int index)
    {
        if (index < 0 || index >= leftStepPoints.Count || index >= rightStepPoints.Count)
        {
            throw new ArgumentOutOfRangeException("index", "Index is out of range for step points");
        }
        // Either from step position, or final position on last point
        if (index == leftStepPoints.Count - 1)
        {
            // The last point is taken from B itself, so the top ends exactly at B whatever the
            // rounding of step height and depth.
            return mainSegment.GetPointBWorldPosition();
        }

        // Actual position of the point if the stair was able to fit all steps at once on the stairs
        // Could be used as an absolute position for the points in the scenario we are generating more steps than the available number of steps;
        // in this case the steps need to be packed together starting from the first one.
        float stepHeight = GetActualStepHeight();
        float stepDepth = GetStepDepth();

        Vector3 stairWorldHorizontalDirection = GetStairWorldHorizontalDirection();
        Vector3 mainSegmentPointACenter = mainSegment.GetPointAWorldPosition();
        // Example: rise 3, run 4 and 17 steps give a step height of 3/17 ≈ 0.176 and a depth of
        // 4/17 ≈ 0.235; i=5 rises 3 steps (≈0.529) and advances 2 (≈0.471).
        int upStepsCount = Mathf.FloorToInt((index + 1f) / 2f);
        int forwardStepsCount = Mathf.FloorToInt((index) / 2f);
        Vector3 pointPosition = mainSegmentPointACenter + (Vector3.up * stepHeight * upStepsCount) + (stairWorldHorizontalDirection * stepDepth * forwardStepsCount);
        return pointPosition;
    }

    /// <summary>
    /// Adapts the number of step points to the newly generated steps count.
    /// </summary>
    private void AdaptStepPointsCount()
    {
        // Points are added and removed at index 1, so the first (A end) and last (B end) point
        // objects persist across updates; every point is repositioned afterwards anyway.
        int desiredPointsCount = GetDesiredStepPointsCount();
        // Adapt the number of points to the desired number of points
        while (leftStepPoints.Count < desiredPointsCount)
        {
            CreateStepPointsAtIndex(1);
        }
        while (leftStepPoints.Count > desiredPointsCount)
        {
            DeleteStepPointAtIndex(1);
        }
        return;
    }

    /// <summary>
    /// Returns 2n+1 points for n steps (the start plus a riser top and a tread end per step), and
    /// never fewer than 2. Example: 17 steps need 35 points; no steps need 2.
    /// </summary>
    private int GetDesiredStepPointsCount()
    {
        int desiredStepSurfacesCount = GetDesiredStepCount();
        return Mathf.Max(2, desiredStepSurfacesCount * 2 + 1);
    }

    /// <summary>
    /// Rounds up so that no step exceeds the default height. Example: rise 3 and step height 0.18
    /// give 16.67, rounded to 17. Preview mode, or a step height of 0 or less, gives 0.
    /// </summary>
    private int GetDesiredStepCount()
    {
        if (IsPreview()) return 0; // No steps at all in preview mode
        if (GetDefaultStepHeight() <= 0) return 0;
        float stairHeight = GetStairHeight();
        float defaultStepHeight = GetDefaultStepHeight();
        return Mathf.CeilToInt(stairHeight / defaultStepHeight);
    }

    /// <summary>
    /// Spreads the rise evenly over the rounded step count; returns 0 when there are no steps.
    /// </summary>
    private float GetActualStepHeight()
    {
        float stairHeight = GetStairHeight();
        int desiredStepCount = GetDesiredStepCount();
        if (desiredStepCount <= 0) return 0;
        return stairHeight / desiredStepCount;
    }

    /// <summary>
    /// Spreads the horizontal run evenly over the same step count.
    /// </summary>
    private float GetStepDepth()
    {
        float stairLength = GetStairLength();
        int desiredStepCount = GetDesiredStepCount();
        if (desiredStepCount <= 0) return 0;
        return stairLength / desiredStepCount;
    }

    /// <summary>
    /// Creates fresh lists first if either is missing, then drains both lists from the front.
    /// </summary>
    private void DeleteStepPoints()
    {
        if (leftStepPoints == null || rightStepPoints == null)
        {
            CreateStepPoints();
        }

        while (leftStepPoints.Count > 0)
        {
            DeleteStepPointAtIndex(0);
        }
    }

    /// <summary>
    /// Deletes and removes the same index from both lists; the range check uses the left list, so
    /// the lists must stay equal in length.
    /// </summary>
    private void DeleteStepPointAtIndex(int index)
    {
        if (index < 0 || index >= leftStepPoints.Count)
        {
            throw new ArgumentOutOfRangeException("index", "Index is out of range for step points");
        }
        ScpWorldPoint leftPoint = leftStepPoints[index];
        leftPoint?.Delete();
        leftStepPoints.RemoveAt(index);

        ScpWorldPoint rightPoint = rightStepPoints[index];
        rightPoint?.Delete();
        rightStepPoints.RemoveAt(index);
    }

    /// <summary>
    /// Leaves exactly one step surface, which UpdateStepsSurfaces relies on because it returns
    /// early on an empty list.
    /// </summary>
    private void SetupStepSurfaces()
    {
        DeleteStepsSurfaces();
        if (stepsSurfaces == null) stepsSurfaces = new();
        CreateNewStepSurface();
    }

    /// <summary>
    /// Created with no border points and as a rectangle; UpdateStepSurface assigns its four corners
    /// later.
    /// </summary>
    private void CreateNewStepSurface()
    {
        ScpSurfaceObject newStepSurface = new ScpSurfaceObjectFactory(new ScpSurfaceObjectFactoryParams
        {
            // inherited params (through ScpEntityFactory)
            parentEntity = this,
            shouldRegisterEntity = false,
            // params
            borderPoints = new(),
            shouldIntersectOuterSurface = false,
            shouldGenerateMeshOnObject = false,
            surfaceFillingParam = new ScpOptionalSurfaceFillingParam(GetSurfaceFillingParam()),
            isRectangleSurface = true
        }).CreateEntity();
        stepsSurfaces.Add(newStepSurface);
    }

    /// <summary>
    /// The count is adjusted before the loop so that index i+1 exists in the step point lists for
    /// every surface.
    /// </summary>
    private void UpdateStepsSurfaces()
    {
        if (stepsSurfaces == null || stepsSurfaces.Count == 0) return;
        UpdateStepSurfacesCount();
        for (int i = 0; i < stepsSurfaces.Count; i++)
        {
            UpdateStepSurface(i);
        }
    }

    /// <summary>
    /// Targets 2n surfaces for n steps, or 1 when there are no steps; surplus surfaces are removed
    /// from the end.
    /// </summary>
    private void UpdateStepSurfacesCount()
    {
        int desiredStepSurfacesCount = GetDesiredStepSurfacesCount();
        // Adapt the number of step surfaces to the desired number of step surfaces
        while (stepsSurfaces.Count < desiredStepSurfacesCount)
        {
            CreateNewStepSurface();
        }
        while (stepsSurfaces.Count > desiredStepSurfacesCount)
        {
            DeleteStepsSurfaceAtIndex(stepsSurfaces.Count - 1);
        }
    }

    /// <summary>
    /// A null entry is skipped and keeps its slot.
    /// </summary>
    private void UpdateStepSurface(int index)
    {
        if (index < 0 || index >= stepsSurfaces.Count)
        {
            throw new ArgumentOutOfRangeException("index", "Index is out of range for step surfaces");
        }
        ScpSurfaceObject stepSurface = stepsSurfaces[index];
        if (stepSurface == null)
        {
            return;
        }
        List<ScpWorldPoint> stepSurfaceBorderPoints = GetStepSurfaceBorderPoints(index);
        stepSurface.SetBorderPoints(stepSurfaceBorderPoints);
    }

    /// <summary>
    /// Surface i spans step points i and i+1 on both sides, so with steps, even indices are risers
    /// and odd indices are treads; with no steps, surface 0 is the whole slope from A to B.
    /// </summary>
    private List<ScpWorldPoint> GetStepSurfaceBorderPoints(int index)
    {
        if (index < 0 || index >= stepsSurfaces.Count)
        {
            throw new ArgumentOutOfRangeException("index", "Index is out of range for step surfaces");
        }
        if (stepsSurfaces[index] == null)
        {
            return new List<ScpWorldPoint>();
        }

        // We need to make sure to deliver that list in the right order to form a rectangle of the left and right step points.
        // The expected order is 0: front right, 1: back right, 2: back left, 3: front left
        List<ScpWorldPoint> resultList = new List<ScpWorldPoint>();
        resultList.Add(rightStepPoints[index]);
        resultList.Add(rightStepPoints[index + 1]);
        resultList.Add(leftStepPoints[index + 1]);
        resultList.Add(leftStepPoints[index]);
        return resultList;
    }

    /// <summary>
    /// Always one less than GetDesiredStepPointsCount: 2n against 2n+1, or 1 against 2.
    /// </summary>
    private int GetDesiredStepSurfacesCount()
    {
        int desiredStepCount = GetDesiredStepCount();
        return Mathf.Max(1, desiredStepCount * 2);
    }

    /// <summary>
    /// Deletes from the front until the list is empty, creating the list if it is null.
    /// </summary>
    private void DeleteStepsSurfaces()
    {
        if (stepsSurfaces == null)
        {
            stepsSurfaces = new List<ScpSurfaceObject>();
        }


        while (stepsSurfaces.Count > 0)
        {
            DeleteStepsSurfaceAtIndex(0);
        }
    }

    private void DeleteStepsSurfaceAtIndex(int index)
    {
        if (index < 0 || index >= stepsSurfaces.Count)
        {
            throw new ArgumentOutOfRangeException("index", "Index is out of range for step surfaces");
        }
        ScpSurfaceObject stepSurface = stepsSurfaces[index];
        if (stepSurface != null)
        {
            stepSurface.Delete();
        }
        stepsSurfaces.RemoveAt(index);
    }

    /// <summary>
    /// The side surfaces start as triangles over border points 2, 4, 0 and 5, 3, 1;
    /// UpdateSideSurfaces replaces those outlines with the stepped ones on each update.
    /// </summary>
    private void SetupBorderSurfaces()
    {
        DeleteBorderSurfaces();
        SetupSideSurfaces();
        SetupBackSurface();
        SetupBottomSurface();
    }

    /// <summary>
    /// Setups the surfaces of the main left and right side columns as well as the bottom left and right side surfaces.
    /// </summary>
    private void SetupSideSurfaces()
    {
        // Left side of the stair closure
        leftSurface = CreateBorderSurface(new List<ScpWorldPoint>() {
            borderPoints[2], borderPoints[4], borderPoints[0],
        }, "left_surface");

        // Right side of the stair closure
        rightSurface = CreateBorderSurface(new List<ScpWorldPoint>() {
            borderPoints[5], borderPoints[3], borderPoints[1],
        }, "right_surface");
    }

    /// <summary>
    /// Setups the surface of the back side of the stair. (i.e. the side that goes from the top of the stair to the bottom of the stair)
    /// </summary>
    private void SetupBackSurface()
    {
        // The back from the main segment A border (front) to the main segment B border (back)
        backSurfaceObject = CreateBorderSurface(new List<ScpWorldPoint>() {
            borderPoints[2], borderPoints[3],
            borderPoints[5], borderPoints[4],
        }, "back_surface", true);
    }

    /// <summary>
    /// Sets up the surface of the bottom side of the stair. (i.e. the side that touches the ground)
    /// </summary>
    private void SetupBottomSurface()
    {
        // The bottom horizontal line from the left bottom column to the right bottom column
        bottomSurfaceObject = CreateBorderSurface(new List<ScpWorldPoint>() {
            borderPoints[4], borderPoints[5],
            borderPoints[7], borderPoints[6],
        }, "bottom_surface", true);
    }

    /// <summary>
    /// Null points are dropped from the outline; each surface is parented to the stair, left
    /// unregistered and named by appending the suffix to the stair name.
    /// </summary>
    private ScpSurfaceObject CreateBorderSurface(List<ScpWorldPoint> borderSurfacePoints, string surfaceNameSuffix, bool isRectangle = false)
    {
        // Convert the list of world points to a list of optional world points
        List<ScpOptionalWorldPoint> optionalBorderSurfacePoints = new();
        foreach (var borderSurfacePoint in borderSurfacePoints)
        {
            if (borderSurfacePoint == null) continue;
            optionalBorderSurfacePoints.Add(new ScpOptionalWorldPoint(borderSurfacePoint));
        }

        // Actually create the surface object
        ScpSurfaceObject surfaceObject = new ScpSurfaceObjectFactory(new ScpSurfaceObjectFactoryParams
        {
            // inherited params (through ScpEntityFactory)
            parentEntity = this,
            shouldRegisterEntity = false,
            entityName = GetEntityName() + surfaceNameSuffix,
            // params
            borderPoints = optionalBorderSurfacePoints,
            shouldIntersectOuterSurface = false,
            shouldGenerateMeshOnObject = false,
            surfaceFillingParam = new ScpOptionalSurfaceFillingParam(GetSurfaceFillingParam()),
            isRectangleSurface = isRectangle,
        }).CreateEntity();
        return surfaceObject;
    }

    /// <summary>
    /// Only the side outlines are rebuilt, since their point lists follow the step count and
    /// thickness; the back and bottom surfaces keep their four border points, which
    /// UpdateBorderPoints repositions.
    /// </summary>
    private void UpdateAllBorderSurfaces()
    {
        UpdateSideSurfaces();

    }

    private void UpdateSideSurfaces()
    {
        UpdateSideSurface(true);
        UpdateSideSurface(false);
    }

    /// <summary>
    /// Skipped until SetupSideSurfaces has created the surface.
    /// </summary>
    private void UpdateSideSurface(bool isLeft)
    {
        ScpSurfaceObject surface = isLeft ? leftSurface : rightSurface;
        if (surface == null) return;
        List<ScpWorldPoint> sideSurfaceBorderPoints = GetSideSurfaceBorderPoints(isLeft);
        surface.SetBorderPoints(sideSurfaceBorderPoints);
    }

    /// <summary>
    /// Left outline: point 4 below B, point 6 when the thickness is positive, then the step zigzag
    /// from A to B, closing back at point 4. Right outline: point 7 when the thickness is positive,
    /// point 5, then the zigzag from B to A, which is the left cycle in reverse.
    /// </summary>
    private List<ScpWorldPoint> GetSideSurfaceBorderPoints(bool isLeft)
    {
        List<ScpWorldPoint> resultList;
        if (isLeft)
        {
            // The expected order is 0: Point A, 1: Bottom A, 2: Steps, 4: Bottom B
            resultList = new List<ScpWorldPoint>() {
                borderPoints[4], // Bottom A
            };
            // Without a positive thickness, point 6 coincides with point 0 and the first step
            // point, so it is left out.
            if (GetStairThickness() > 0) resultList.Add(borderPoints[6]); // The border point to use to generate the surface below the stair
            for (int i = 0; i < leftStepPoints.Count; i++)
            {
                resultList.Add(leftStepPoints[i]);
            }
            return resultList;
        }
        else
        {
            // This is the same set of points as the left side, but in the opposite direction
            resultList = new List<ScpWorldPoint>() {
                borderPoints[5], // Bottom A
            };
            // Placed before point 5 so the right list keeps the reversed order of the left
            // outline.
            if (GetStairThickness() > 0) resultList.Insert(0, borderPoints[7]); // The border point to use to generate the surface below the stair
            // Iterate backwards to keep the order of the points
            for (int i = rightStepPoints.Count - 1; i >= 0; i--)
            {
                resultList.Add(rightStepPoints[i]);
            }
            return resultList;
        }
    }


    /// <summary>
    /// Each field is nulled after deletion, so a second call finds nothing to delete.
    /// </summary>
    void DeleteBorderSurfaces()
    {
        if (leftSurface != null)
        {
            leftSurface.Delete();
            leftSurface = null;
        }
        if (rightSurface != null)
        {
            rightSurface.Delete();
            rightSurface = null;
        }
        if (backSurfaceObject != null)
        {
            backSurfaceObject.Delete();
            backSurfaceObject = null;
        }
        if (bottomSurfaceObject != null)
        {
            bottomSurfaceObject.Delete();
            bottomSurfaceObject = null;
        }
    }
    #endregion

    #region Collider

    void UpdateStairCollider()
    {
    }

    /// <summary>
    /// Gathers mesh data from every surface returned by GetSurfaceObjects and merges it into one
    /// mesh named stairColliderMesh; GetSurfaceObjects builds a new list on each loop pass.
    /// </summary>
    Mesh GetStairColliderMesh()
    {
        List<TileMeshBuilder.MeshData> meshDatas = new();
        for (int i = 0; i < GetSurfaceObjects().Count; i++)
        {
            ScpSurfaceObject surfaceObject = GetSurfaceObjects()[i];
            if (surfaceObject == null) continue;
            TileMeshBuilder.MeshData meshData = surfaceObject.GetSurface().ComputeMeshDataFromSurface();
            meshDatas.Add(meshData);
        }

        TileMeshBuilder tileMeshBuilder = TileMeshBuilder.GetRef();
        TileMeshBuilder.MeshData mergedMeshData = tileMeshBuilder.MergeMeshDatas(meshDatas);
        Mesh colliderMesh = tileMeshBuilder.CreateMeshFromData(mergedMeshData, "stairColliderMesh");
        return colliderMesh;
    }
    #endregion
    #endregion

    #region Gizmo
    /// <summary>
    /// Returns null without a main segment; otherwise creates or reuses the stair gizmo and stores
    /// it. Drag handlers are attached only when both endpoint gizmos provide handles.
    /// </summary>
    public ScpStairGizmo InitializeGizmo(ScpTool toolOwner, ScpStairVisualParams visualParams, EGizmoMode gizmoMode)
    {
        if (mainSegment == null) return null;
        ScpStairGizmo stairGizmo = ScpStairGizmo.Create(GetGizmo() as ScpStairGizmo, transform, toolOwner, this, visualParams, gizmoMode);
        SetGizmo(stairGizmo);

        ScpWorldPoint pointA = mainSegment.GetPointA();
        ScpWorldPoint pointB = mainSegment.GetPointB();
        ScpGizmoHandle pointAHandle = pointA.GetGizmo<ScpWorldPointGizmo>()?.GetHandle();
        ScpGizmoHandle pointBHandle = pointB.GetGizmo<ScpWorldPointGizmo>()?.GetHandle();
        if (pointAHandle == null || pointBHandle == null)
        {
            return stairGizmo;
        }

        // While either endpoint is dragged, its linked entities are hidden at the start, the
        // current snap target is shown during the move, and linked entities are set passive again
        // at the end.
        pointAHandle.onStartGrabbing += () =>
        {
            // Hide link if not linked
            SetGizmoModeOfLinkTargets(pointA, EGizmoMode.DISABLED);
        };

        pointBHandle.onStartGrabbing += () =>
        {
            // Hide link if not linked
            SetGizmoModeOfLinkTargets(pointB, EGizmoMode.DISABLED);
        };

        pointAHandle.onUpdateGrabbing += () =>
        {
            UpdateLinkTargetGizmoVisibility(pointA, pointAHandle);
        };

        pointBHandle.onUpdateGrabbing += () =>
        {
            UpdateLinkTargetGizmoVisibility(pointB, pointBHandle);
        };

        pointAHandle.onEndGrabbing += () =>
        {
            // Show link if linked
            SetGizmoModeOfLinkTargets(pointA, EGizmoMode.PASSIVE);
        };

        pointBHandle.onEndGrabbing += () =>
        {
            // Show link if linked
            SetGizmoModeOfLinkTargets(pointB, EGizmoMode.PASSIVE);
        };

        return stairGizmo;
    }

    /// <summary>
    /// Last snap target shown for each endpoint during a drag, so UpdateLinkTargetGizmoVisibility
    /// changes gizmo modes only when the target changes.
    /// </summary>
    private IScpEntity pointALinkTarget;
    private IScpEntity pointBLinkTarget;

    /// <summary>
    /// Reads the handle's last snapping target as a link port and resolves its port entity; any
    /// other target counts as null. When the target changes, the old one is disabled, the new one
    /// set passive, and the stored target replaced.
    /// </summary>
    private void UpdateLinkTargetGizmoVisibility(ScpWorldPoint wp, ScpGizmoHandle handle)
    {
        bool isWpPointA = wp == mainSegment.GetPointA();
        IScpEntity localLinkTarget = isWpPointA ? pointALinkTarget : pointBLinkTarget;
        IScpEntity currentLinkTarget = (handle.GetLastSnappingTarget() as ScpEntityLinkPort)?.getPortEntity.Invoke();
        if (localLinkTarget == currentLinkTarget) return;
        // At this point the current target is different, we need to hide the old one and show the new one
        // Hide the old one
        if (localLinkTarget != null)
        {
            localLinkTarget.GetGizmo()?.SetGizmoMode(EGizmoMode.DISABLED);
        }
        // Show the new one
        if (currentLinkTarget != null)
        {
            currentLinkTarget.GetGizmo()?.SetGizmoMode(EGizmoMode.PASSIVE);
        }

        if (isWpPointA)
        {
            pointALinkTarget = currentLinkTarget;
        }
        else
        {
            pointBLinkTarget = currentLinkTarget;
        }
    }

    /// <summary>
    /// Example: entity ID 12 gives Stair12.
    /// </summary>
    public override string GetDefaultEntityName()
    {
        return "Stair" + GetEntityID();
    }
    #endregion

    #region Ports
    /// <summary>
    /// Snapshot of the stair's parameters with the main segment's key infos nested inside; the
    /// parent ID is -1 when there is no parent.
    /// </summary>
    public override ScpEntityKeyInfos GetKeyInfos()
    {
        Scp3DSegmentKeyInfos mainSegmentKeyInfos = mainSegment.GetKeyInfos() as Scp3DSegmentKeyInfos;
        return ScpStairKeyInfos.Create(
            GetEntityID(),
            GetParentEntity() != null ? GetParentEntity().GetEntityID() : -1,
            mainSegmentKeyInfos,
            generationSeed,
            GetStairPresetID(),
            overridenStepHeight,
            overrideStairThickness,
            width,
            alignmentMode);
    }

    /// <summary>
    /// Without a floor, nothing is created; otherwise the old ports are deleted, then segment
    /// ports, surface ports and the base class ports are added in that order.
    /// </summary>
    public override void CreateEntityLinkPorts(ScpBuildingFloor buildingFloor)
    {
        if (buildingFloor == null)
        {
            return;
        }

        DeleteEntityLinkPorts();
        CreateAllSegmentsPorts(buildingFloor);
        CreateAllSurfacePorts(buildingFloor);
        base.CreateEntityLinkPorts(buildingFloor);
    }

    /// <summary>
    /// Only the four outer surfaces get ports, each one only if it exists at the time of the call.
    /// </summary>
    private void CreateAllSurfacePorts(ScpBuildingFloor buildingFloor)
    {
        // Surface groups
        if (leftSurface != null) CreateSurfacePort(leftSurface, LEFT_SURFACE_PORT, new() { GROUP_STAIR_SURFACES_PORT }, buildingFloor);
        if (rightSurface != null) CreateSurfacePort(rightSurface, RIGHT_SURFACE_PORT, new() { GROUP_STAIR_SURFACES_PORT }, buildingFloor);
        if (backSurfaceObject != null) CreateSurfacePort(backSurfaceObject, BACK_SURFACE_PORT, new() { GROUP_STAIR_SURFACES_PORT }, buildingFloor);
        if (bottomSurfaceObject != null) CreateSurfacePort(bottomSurfaceObject, BOTTOM_SURFACE_PORT, new() { GROUP_STAIR_SURFACES_PORT }, buildingFloor);
    }

    /// <summary>
    /// The lambdas capture this surface object itself, not the field, so after the surfaces are
    /// recreated, the port keeps the earlier object until the ports are created again.
    /// </summary>
    private void CreateSurfacePort(ScpSurfaceObject surfaceObject, string surfacePortName, List<string> surfacePortGroups, ScpBuildingFloor buildingFloor)
    {
        ScpEntityLinkPort surfacePort = new ScpPositionLinkPort(surfacePortName, this, () => surfaceObject, new ScpSurfaceObjectSnapHandler(() => surfaceObject), buildingFloor, surfacePortGroups);
        entityLinksPorts.Add(surfacePort);
    }

    /// <summary>
    /// Border segment ports fetch their segment through GetBorderSegmentAtIndex on each call, so
    /// they follow segments recreated by SetupBorderSegments, provided the append order is kept.
    /// </summary>
    private void CreateAllSegmentsPorts(ScpBuildingFloor buildingFloor)
    {
        // Main Segment
        CreateSegmentsPort(GetMainSegment, MAIN_SEGMENT_PORT, new() { GROUP_STAIR_SEGMENTS }, MAIN_SEGMENT_POINT_A_PORT, MAIN_SEGMENT_POINT_B_PORT, new() { GROUP_STAIR_POINTS }, buildingFloor);

        // Bottom left horizontal column
        CreateSegmentsPort(() => GetBorderSegmentAtIndex(4), BOTTOM_LEFT_HORIZONTAL_COLUMN_SEGMENT_PORT, new() { GROUP_STAIR_SEGMENTS }, BOTTOM_LEFT_HORIZONTAL_COLUMN_POINT_A_PORT, BOTTOM_LEFT_HORIZONTAL_COLUMN_POINT_B_PORT, new() { GROUP_STAIR_POINTS }, buildingFloor);

        // Bottom right horizontal column
        CreateSegmentsPort(() => GetBorderSegmentAtIndex(5), BOTTOM_RIGHT_HORIZONTAL_COLUMN_SEGMENT_PORT, new() { GROUP_STAIR_SEGMENTS }, BOTTOM_RIGHT_HORIZONTAL_COLUMN_POINT_A_PORT, BOTTOM_RIGHT_HORIZONTAL_COLUMN_POINT_B_PORT, new() { GROUP_STAIR_POINTS }, buildingFloor);

        // Back left vertical column
        CreateSegmentsPort(() => GetBorderSegmentAtIndex(6), BACK_LEFT_VERTICAL_COLUMN_SEGMENT_PORT, new() { GROUP_STAIR_SEGMENTS }, BACK_LEFT_VERTICAL_COLUMN_POINT_A_PORT, BACK_LEFT_VERTICAL_COLUMN_POINT_B_PORT, new() { GROUP_STAIR_POINTS }, buildingFloor);

        // Back right vertical column
        CreateSegmentsPort(() => GetBorderSegmentAtIndex(7), BACK_RIGHT_VERTICAL_COLUMN_SEGMENT_PORT, new() { GROUP_STAIR_SEGMENTS }, BACK_RIGHT_VERTICAL_COLUMN_POINT_A_PORT, BACK_RIGHT_VERTICAL_COLUMN_POINT_B_PORT, new() { GROUP_STAIR_POINTS }, buildingFloor);

        // Back horizontal column
        CreateSegmentsPort(() => GetBorderSegmentAtIndex(8), BACK_HORIZONTAL_COLUMN_SEGMENT_PORT, new() { GROUP_STAIR_SEGMENTS }, BACK_HORIZONTAL_COLUMN_POINT_A_PORT, BACK_HORIZONTAL_COLUMN_POINT_B_PORT, new() { GROUP_STAIR_POINTS }, buildingFloor);

        // Left column
        CreateSegmentsPort(() => GetBorderSegmentAtIndex(0), LEFT_COLUMN_SEGMENT_PORT, new() { GROUP_STAIR_SEGMENTS }, LEFT_COLUMN_POINT_A_PORT, LEFT_COLUMN_POINT_B_PORT, new() { GROUP_STAIR_POINTS }, buildingFloor);

        // Right column
        CreateSegmentsPort(() => GetBorderSegmentAtIndex(1), RIGHT_COLUMN_SEGMENT_PORT, new() { GROUP_STAIR_SEGMENTS }, RIGHT_COLUMN_POINT_A_PORT, RIGHT_COLUMN_POINT_B_PORT, new() { GROUP_STAIR_POINTS }, buildingFloor);

        // Front column
        CreateSegmentsPort(() => GetBorderSegmentAtIndex(2), FRONT_COLUMN_SEGMENT_PORT, new() { GROUP_STAIR_SEGMENTS }, FRONT_COLUMN_POINT_A_PORT, FRONT_COLUMN_POINT_B_PORT, new() { GROUP_STAIR_POINTS }, buildingFloor);

        // Back column
        CreateSegmentsPort(() => GetBorderSegmentAtIndex(3), BACK_COLUMN_SEGMENT_PORT, new() { GROUP_STAIR_SEGMENTS }, BACK_COLUMN_POINT_A_PORT, BACK_COLUMN_POINT_B_PORT, new() { GROUP_STAIR_POINTS }, buildingFloor);
    }

    /// <summary>
    /// Creates three ports per segment: the segment itself in the segment groups and its two
    /// endpoints in the point groups; the endpoint lookups yield null while the segment is missing.
    /// </summary>
    private void CreateSegmentsPort(ScpSegmentSnapHandler.GetSegmentDelegate getSegment, string segmentPortName, List<string> segmentPortGroups, string pointAPortName, string pointBPortName, List<string> pointsPortGroups, ScpBuildingFloor buildingFloor)
    {
        ScpEntityLinkPort segmentPort = new ScpPositionLinkPort(segmentPortName, this, () => getSegment(), new ScpSegmentSnapHandler(getSegment), buildingFloor, segmentPortGroups);
        entityLinksPorts.Add(segmentPort);

        ScpEntityLinkPort pointAPort = new ScpPositionLinkPort(pointAPortName, this, () => getSegment()?.GetPointA(), new ScpWorldPointSnapHandler(() => getSegment()?.GetPointA()), buildingFloor, pointsPortGroups);
        ScpEntityLinkPort pointBPort = new ScpPositionLinkPort(pointBPortName, this, () => getSegment()?.GetPointB(), new ScpWorldPointSnapHandler(() => getSegment()?.GetPointB()), buildingFloor, pointsPortGroups);
        entityLinksPorts.Add(pointAPort);
        entityLinksPorts.Add(pointBPort);
    }
    #endregion

    #region Modification Tree
    public override int GetModificationTreePriority()
    {
        return 2;
    }

    public override List<IScpEntity> GetChildrenEntitiesFromWhichThisDepends()
    {
        List<IScpEntity> childrenEntities = base.GetChildrenEntitiesFromWhichThisDepends();
        if (mainSegment != null)
        {
            childrenEntities.Add(mainSegment);
        }
        return childrenEntities;
    }

    /// <summary>
    /// Adds every surface, border point and border segment to the base list; step points are not
    /// included.
    /// </summary>
    public override List<IScpEntity> GetModificationDependantEntities()
    {
        List<IScpEntity> dependantEntities = base.GetModificationDependantEntities();
        // The top surface is not a port entity and not its parent, so we need to add it manually so it is notified when the stair changes
        // Same for the bottom surface
        dependantEntities.AddRange(GetSurfaceObjects());
        dependantEntities.AddRange(GetBorderPoints());
        dependantEntities.AddRange(GetBorderSegments());
        return dependantEntities;
    }

    /// <summary>
    /// Keeps the surfaces whose own port entity has at least one link.
    /// </summary>
    List<IScpEntity> GetSurfaceObectsWithLinks()
    {
        List<IScpEntity> surfaceObectsWithLinks = new();
        foreach (var surface in GetSurfaceObjects())
        {
            var portEntity = surface.GetEntityLinkPortAsPortEntity();
            if(portEntity != null && portEntity.GetLinks().Count > 0)
            {
                surfaceObectsWithLinks.Add(surface);
            }
        }
        return surfaceObectsWithLinks;
    }

    /// <summary>
    /// Applies the same filter to the border segments.
    /// </summary>
    List<IScpEntity> GetBorderSegmentsWithLinks()
    {
        List<IScpEntity> borderSegmentsWithLinks = new();
        foreach (var segment in borderSegments)
        {
            var portEntity = segment.GetEntityLinkPortAsPortEntity();
            if (portEntity != null && portEntity.GetLinks().Count > 0)
            {
                borderSegmentsWithLinks.Add(segment);
            }
        }
        return borderSegmentsWithLinks;
    }

    public override void OnUpdateModification(IScpEntity sourceEntity)
    {
        base.OnUpdateModification(sourceEntity);
    }

    public override void OnStartModification(IScpEntity sourceEntity)
    {
        base.OnStartModification(sourceEntity);
    }

    /// <summary>
    /// After the base handling, the stair's material is refreshed with the preview filling
    /// parameter.
    /// </summary>
    public override void OnEndModification(IScpEntity sourceEntity)
    {
        base.OnEndModification(sourceEntity);
        TileMeshBuilder.GetRef().UpdateMaterialOnGameObject(gameObject, GetPreviewFillingParamID());
    }

    public override void OnInstantModification(IScpEntity sourceEntity)
    {
        base.OnInstantModification(sourceEntity);
    }
    #endregion
}
