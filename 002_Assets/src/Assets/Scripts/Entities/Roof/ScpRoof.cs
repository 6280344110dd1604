/*
 * Models a roof as a closed loop of bottom border segments, optionally with top segments or a
 * single top point, plus a preset and one overhang offset per bottom point. Each setter stores its
 * input; once the roof is initialized, it also marks the entity edited and rebuilds through
 * UpdateRoof. A rebuild runs only while the game state is PLAYING. It asks ScpRoofBuilder for
 * ScpRoofBuildingData from the overhang-enlarged bottom polygon. It then reuses or creates columns
 * along the bottom, top and linking segments, and two surface objects per roof face, one shifted
 * half the roof thickness up and one down. Outside preview mode it finally merges those surfaces
 * into a mesh collider. Initialize parents and registers the input entities, clears old columns
 * and surfaces, and performs the first build; link ports and modification callbacks keep the roof
 * in step with its bottom points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Derives from ScpMultiSurfaceMesh but builds no surface mesh of its own; all visible geometry
/// lives in child column and surface objects that are recreated on each UpdateRoof.
/// </summary>
public class ScpRoof : ScpMultiSurfaceMesh
{
    // ===========================================
    //  CONSTANTS

    public const float                          MIN_ROOF_HEIGHT = 0.1f;
    public const float                          MAX_ROOF_HEIGHT = 10f;
    public const float                          DEFAULT_ROOF_HEIGHT =           2.5f;
    public const float                          MAX_EXCEEDING_DISTANCE_FROM_WALL = 5f;
    /// <summary>
    /// Used as the default entity ID in Create and as the preset ID written to key infos when no
    /// preset is set.
    /// </summary>
    public const int                            UNASSIGNED_ID = -1;

    /// <summary>
    /// Prefix of each bottom point port name; CreateBottomBorderPointsPorts appends "_" and the
    /// point index, so the third point gets "bottom_border_point_port_2".
    /// </summary>
    public const string                         BOTTOM_BORDER_POINT_PORT =      "bottom_border_point_port";
    /// <summary>
    /// Single group name shared by every bottom border point port, so all of them can be addressed
    /// together.
    /// </summary>
    public const string                         GROUP_BOTTOM_BORDER_POINT_PORTS = "group_bottom_border_point_ports";
    private const string                        ROOF_ICON_CLASS =               "Icon_Roof";

    // ===========================================
    //  ATTRIBUTES/PROPERTIES

    // the segments that form the bottom border of the roof 
    private List<Scp3DSegment>                  bottomBorderSegments            = new List<Scp3DSegment>();

    // the segments that form the top border of the roof (only for custom roofs)
    private List<Scp3DSegment>                  roofTopSegments                 = new List<Scp3DSegment>();

    // the points that form the bottom border of the roof (used for custom roofs as cache)
    private List<ScpWorldPoint>                 _bottomBorderPoints             = null;

    // the point that forms the roof top (only for auto-generated roofs)
    private ScpWorldPoint                       roofTopPoint                    = null;

    // the mesh collider of the roof top and bottom surfaces
    private MeshCollider                        _meshCollider                   = null;

    // the columns of the bottom border segments
    private List<ScpSimpleColumn>               bottomBorderColumns             = new List<ScpSimpleColumn>();
    // the columns of the tooop border segments (only for custom roofs)
    private List<ScpSimpleColumn>               roofTopColumns                  = new List<ScpSimpleColumn>();

    /// <summary>
    /// Columns placed along roofData.linkingSegments, the inner edges between roof faces; they use
    /// the in-surface edge column preset instead of the border preset.
    /// </summary>
    private List<ScpSimpleColumn>               linkingColumns                  = new List<ScpSimpleColumn>();

    // the surface objects of the top roof surfaces
    private List<ScpSurfaceObject>              topRoofSurfacesObjects          = new List<ScpSurfaceObject>();
    // the surface objects of the bottom roof surfaces
    private List<ScpSurfaceObject>              bottomRoofSurfacesObjects       = new List<ScpSurfaceObject>();

    /// <summary>
    /// Overhang distances passed to GeometryHelper.ResizePolygon together with the bottom points,
    /// indexed in the order GetBottomBorderPoints returns them; an index missing from this list
    /// reads as 0 through GetRoofBottomSegementExceedingOffset.
    /// </summary>
    private List<float>                         roofBottomSegmentExceedingOffsets = new List<float>();
    
    /// <summary>
    /// While this is null, a non-preview CreateRoof returns at once, so no columns, surfaces or
    /// roofData are produced.
    /// </summary>
    private ScpRoofPreset                       roofPreset                      = null;

    /// <summary>
    /// Latest builder result; CreateRoof resets it to null before rebuilding, and the GetComputed*
    /// methods throw while it is null.
    /// </summary>
    private ScpRoofBuildingData                 roofData                        = null;

    /// <summary>
    /// Raised at the end of every UpdateRoof that passes the game state check, even when CreateRoof
    /// bailed out early.
    /// </summary>
    public Action                               onUpdateRoof;

    // =================================================================================
    // GETTERS / SETTERS
    
                        

    // ===========================================
    //  BOTTOM BORDER POINTS/SEGMENTS

    public List<Scp3DSegment>                   GetBottomBorderSegments ()                   { return bottomBorderSegments; }
    /// <summary>
    /// Replaces the bottom loop by reference; before initialization the value is only stored, since
    /// Initialize performs its own UpdateRoof.
    /// </summary>
    public void                                 SetBottomBorderSegments (
                                                    List<Scp3DSegment> bottomBorderSegments, 
                                                    bool shouldUpdateRoof = true
                                                )
    {
        this.bottomBorderSegments = bottomBorderSegments;
        // Drops the cached point list so the next GetBottomBorderPoints rebuilds it from the new
        // segments.
        _bottomBorderPoints = null;

        if (!HasBeenInitialized())
            return;

        // Marks the entity edited even when shouldUpdateRoof is false, so callers batching several
        // setters can trigger a single rebuild at the end.
        EntityEdited();
        if(shouldUpdateRoof)
            UpdateRoof();
    }


    /// <summary>
    /// Lazily builds the unique segment endpoints in segment order and caches them; for a loop A-B,
    /// B-C, C-A the result is A, B, C. The same list instance is returned on every call until a new
    /// bottom loop is set.
    /// </summary>
    public List<ScpWorldPoint>                  GetBottomBorderPoints ()
    {
        if (_bottomBorderPoints == null)
        {
            _bottomBorderPoints = new List<ScpWorldPoint>();
            foreach (Scp3DSegment segment in bottomBorderSegments)
            {
                ScpWorldPoint pointA = segment.GetPointA();
                ScpWorldPoint pointB = segment.GetPointB();

                // Contains uses the points' equality, so shared endpoints of neighbouring segments
                // are added once; the check makes the build quadratic in the point count.
                if (!_bottomBorderPoints.Contains(pointA))
                    _bottomBorderPoints.Add(pointA);
                if (!_bottomBorderPoints.Contains(pointB))
                    _bottomBorderPoints.Add(pointB);
            }
        }
        return _bottomBorderPoints;
    }


    /// <summary>
    /// Projects the bottom points onto the XZ plane, grows or shrinks the polygon by the per-point
    /// offsets, then lifts the result back to 3D; at least one bottom point is required because the
    /// first point's height is read.
    /// </summary>
    public List<ScpWorldPoint>                  GetBottomBorderPointsWithRoofExceedingOffset ()
    {
        List<ScpWorldPoint> bottomBorderPoints = GetBottomBorderPoints();

        List<Vector2> bottomBorderPoints2D = new List<Vector2>();
        foreach(ScpWorldPoint point in bottomBorderPoints)
        {
            bottomBorderPoints2D.Add(new Vector2(point.GetWorldPosition().x, point.GetWorldPosition().z));
        }

        List<Vector2> bottomBorderPointsWithExceedingOffset = GeometryHelper.ResizePolygon(
            bottomBorderPoints2D, 
            roofBottomSegmentExceedingOffsets
        );

        // Every output point gets the height of the first bottom point, so the offset polygon is
        // flat even if the stored border is not.
        float height = bottomBorderPoints[0].GetWorldPosition().y;

        List<ScpWorldPoint> bottomBorderPointsWithExceedingOffset3D = new List<ScpWorldPoint>();
        foreach(Vector2 point in bottomBorderPointsWithExceedingOffset)
        {
            // Fresh world points are created on every call; they are not the stored input points
            // and are not registered here.
            ScpWorldPoint newPoint = ScpWorldPoint.CreateWorld(
                new Vector3(point.x, height, point.y)
            );
            bottomBorderPointsWithExceedingOffset3D.Add(newPoint);
        }

        return bottomBorderPointsWithExceedingOffset3D;
    }

    /// <summary>
    /// Turns the offset points into a closed loop of unregistered segments owned by this roof.
    /// </summary>
    public List<Scp3DSegment>                   GetBottomBorderSegmentsWithRoofExceedingOffset ()
    {
        List<ScpWorldPoint> bottomBorderPointsWithExceedingOffset = GetBottomBorderPointsWithRoofExceedingOffset();

        List<Scp3DSegment> bottomBorderSegmentsWithExceedingOffset = new List<Scp3DSegment>();
        for (int i = 0; i < bottomBorderPointsWithExceedingOffset.Count; i++)
        {
            ScpWorldPoint pointA = bottomBorderPointsWithExceedingOffset[i];
            // The modulo wraps the last point back to the first; with 4 points the segments are
            // 0-1, 1-2, 2-3 and 3-0.
            ScpWorldPoint pointB = bottomBorderPointsWithExceedingOffset[(i + 1) % bottomBorderPointsWithExceedingOffset.Count];
            Scp3DSegment segment = Scp3DSegment.Create(null, pointA, pointB, this, shouldRegisterEntity: false);
            bottomBorderSegmentsWithExceedingOffset.Add(segment);
        }

        return bottomBorderSegmentsWithExceedingOffset;
    }


    /// <summary>
    /// Returns the bottom segments produced by the builder (after the overhang), not the stored
    /// input segments; throws until a CreateRoof has succeeded.
    /// </summary>
    public List<Scp3DSegment>                   GetComputedBottomBorderSegments ()
    {
        if (roofData == null)
        {
            throw new Exception("Roof data is null");
        }

        return roofData.bottomBorderSegments;
    }


    // ===========================================
    //  ROOF TOP POINTS/SEGMENTS

    public List<Scp3DSegment>                   GetRoofTopSegments ()                   { return roofTopSegments; }
    /// <summary>
    /// Replaces the top segments by reference; the bottom point cache is unaffected because it is
    /// derived only from bottom segments.
    /// </summary>
    public void                                 SetRoofTopSegments (
                                                    List<Scp3DSegment> roofTopSegments,
                                                    bool shouldUpdateRoof = true
                                                )
    {
        this.roofTopSegments = roofTopSegments;

        if (!HasBeenInitialized())
            return;

        EntityEdited();
        if (shouldUpdateRoof)
            UpdateRoof();
    }


    public ScpWorldPoint                        GetRoofTopPoint ()                      { return roofTopPoint; }

    // gets a list of extremeties of all roof top segments
    public List<ScpWorldPoint>                  GetRoofTopPoints ()
    {
        // Collects unique endpoints of the stored top segments, deduplicated like
        // GetBottomBorderPoints but rebuilt on every call; the separate roofTopPoint is not
        // included.
        List<ScpWorldPoint> roofTopPoints = new List<ScpWorldPoint>();
        foreach (Scp3DSegment segment in roofTopSegments)
        {
            ScpWorldPoint pointA = segment.GetPointA();
            ScpWorldPoint pointB = segment.GetPointB();

            if (!roofTopPoints.Contains(pointA))
                roofTopPoints.Add(pointA);
            if (!roofTopPoints.Contains(pointB))
                roofTopPoints.Add(pointB);
        }
        return roofTopPoints;
    }


    public List<Scp3DSegment>                   GetComputedRoofTopSegments ()
    {
        if (roofData == null)
        {
            throw new Exception("Roof data is null");
        }

        return roofData.roofTopSegments;
    }

    /// <summary>
    /// Top points as reported by the builder data; throws while roofData is null.
    /// </summary>
    public List<ScpWorldPoint>                  GetComputedRoofTopPoints ()
    {
        if (roofData == null)
        {
            throw new Exception("Roof data is null");
        }

        return roofData.GetTopPoints();
    }

    /// <summary>
    /// Averages the stored bottom points (without overhang); three points at heights 3, 3 and 3
    /// give a center at height 3. With no points the division by zero yields a NaN vector.
    /// </summary>
    public Vector3                              GetRoofBottomBorderCenter ()
    {
        List<ScpWorldPoint> bottomBorderPoints = GetBottomBorderPoints();

        Vector3 bottomBorderCenter = Vector3.zero;
        foreach (ScpWorldPoint point in bottomBorderPoints)
        {
            bottomBorderCenter += point.GetWorldPosition();
        }
        bottomBorderCenter /= bottomBorderPoints.Count;

        return bottomBorderCenter;
    }

    /// <summary>
    /// Averages the builder's top points, so this depends on a successful CreateRoof and throws
    /// otherwise.
    /// </summary>
    public Vector3                              GetRoofTopCenter ()
    {
        List<ScpWorldPoint> roofTopPoints = GetComputedRoofTopPoints();

        Vector3 roofTopCenter = Vector3.zero;
        foreach (ScpWorldPoint point in roofTopPoints)
        {
            roofTopCenter += point.GetWorldPosition();
        }
        roofTopCenter /= roofTopPoints.Count;

        return roofTopCenter;
    }

    /// <summary>
    /// Height is the difference of the two centers' y values; bottom points at y 3 and top points
    /// at y 5.5 give 2.5.
    /// </summary>
    public float                                GetRoofHeight ()
    {
        Vector3 bottomBorderCenter = GetRoofBottomBorderCenter();

        Vector3 roofTopCenter = GetRoofTopCenter();

        return roofTopCenter.y - bottomBorderCenter.y;
    }

    /// <summary>
    /// Measures against point A of the first bottom segment instead of the bottom center, and
    /// returns 0 when there is no bottom loop.
    /// </summary>
    public float                                GetRoofTopPointRelativeHeight (ScpWorldPoint topPoint)
    {
        if (bottomBorderSegments.Count == 0)
        {
            return 0;
        }

        Vector3 firstPoint = GetBottomBorderSegments().First().GetPointA().GetWorldPosition();
        return topPoint.GetWorldPosition().y - firstPoint.y;
    }



    // ===========================================
    //  ROOF PRESET

    public ScpRoofPreset                        GetRoofPreset ()                                { return roofPreset; }
    /// <summary>
    /// Stores the preset; before initialization it is only kept for the first build.
    /// </summary>
    public void                                 SetRoofPreset (
                                                    ScpRoofPreset roofPreset, 
                                                    bool shouldUpdateRoof = true
                                                )
    {
        this.roofPreset = roofPreset;

        if (!HasBeenInitialized())
            return;

        EntityEdited();
        if (shouldUpdateRoof)
            UpdateRoof();
    }


    // ===========================================
    //  ROOF GENERATION PARAMETERS

    public List<float>                          GetRoofBottomSegementExceedingOffsets ()             { return roofBottomSegmentExceedingOffsets; }

    /// <summary>
    /// Stores the offset list by reference, so later in-place edits through
    /// SetExceedingDistanceFromWall also change the caller's list.
    /// </summary>
    public void                                 SetRoofBottomSegementExceedingOffsets (
                                                    List<float> roofBottomSegmentExceedingOffsets, 
                                                    bool shouldUpdateRoof = true
                                                )
    {
        this.roofBottomSegmentExceedingOffsets = roofBottomSegmentExceedingOffsets;

        if (!HasBeenInitialized())
            return;

        EntityEdited();
        if (shouldUpdateRoof)
            UpdateRoof();
    }


    /// <summary>
    /// Out-of-range indices, including every index of an empty list, read as 0, meaning no overhang
    /// at that point.
    /// </summary>
    public float                                GetRoofBottomSegementExceedingOffset (
                                                    int indexBottomPoint
                                                )
    {
        if (indexBottomPoint < 0 || indexBottomPoint >= roofBottomSegmentExceedingOffsets.Count)
            return 0;

        return roofBottomSegmentExceedingOffsets[indexBottomPoint];
    }
    /// <summary>
    /// Sets one point's overhang in place; out-of-range indices are ignored without error and
    /// without marking the entity edited. There is no initialization check, unlike the other
    /// setters.
    /// </summary>
    public void                                 SetExceedingDistanceFromWall (
                                                    float exceedingDistanceFromWall, 
                                                    int indexBottomPoint, 
                                                    bool shouldUpdateRoof = true
                                                )
    {
        if (indexBottomPoint < 0 || indexBottomPoint >= roofBottomSegmentExceedingOffsets.Count)
            return;

        EntityEdited();
        roofBottomSegmentExceedingOffsets[indexBottomPoint] = exceedingDistanceFromWall;

        if (shouldUpdateRoof)
            UpdateRoof();
    }


    // ===========================================
    //   IS GENERATED

    public      bool                            IsCustom ()
    {
        return (roofTopSegments != null && roofTopSegments.Count > 0) || roofTopPoint != null;
    }
    public void                                 SetIsCustom (bool newValue)
    {
        if (IsCustom() == newValue)
            return;

        EntityEdited();

        if (newValue)   // custom generated
        {
            roofTopSegments = roofData.roofTopSegments;
            roofTopPoint    = roofData.roofTopPoint;

            // The copied builder entities are parented to this roof and registered, as Initialize
            // does for the other inputs.
            SetupInputEntities(roofTopSegments);
            SetupInputEntities(new List<IScpEntity> { roofTopPoint });
        }
        else            // not custom generated
        {
            // Clearing both inputs makes IsCustom false, so the next CreateRoof uses
            // auto-generation from the bottom points.
            roofTopSegments = null;
            roofTopPoint    = null;
        }
    }

    // ===========================================
    //  ROOF BUILDING DATA

    public ScpRoofBuildingData                  GetRoofData ()              { return roofData; }

    // ===========================================
    //  TOOL INTERACTIONS

    public override ScpInspectorDescriptor      GetInspectorDescriptor ()       { return new ScpRoofInspectorDescriptor(this); }
    public override bool                        ShouldSupportUndoRedo ()        { return true; }
    /// <summary>
    /// Returns a new list with all top surface objects followed by all bottom ones; changing it
    /// does not affect the roof's own lists.
    /// </summary>
    public override List<ScpSurfaceObject>      GetSurfaceObjects ()            { return new List<ScpSurfaceObject>(
                                                                                        topRoofSurfacesObjects
                                                                                        .Concat(bottomRoofSurfacesObjects)); }

    public override EToolName                   GetToolName ()                  { return EToolName.ROOF; }

    public override string                      GetHierarchyIconClassName ()    { return ROOF_ICON_CLASS; }



    // ===========================================
    //  FACTORY

    public static ScpRoof CreateEmpty (List<Vector3> bottomBorderPointPositions)
    {
        // Uses the current building floor as parent and no preset, so the roof builds no geometry
        // until a preset is set.
        return CreateEmpty(
            bottomBorderPointPositions, 
            ScpLevelManager.GetCurrentBuildingFloor(),
            roofPreset: null
        );
    }
    /// <summary>
    /// Creates a world point for each position and closes them into a loop; 3 positions give
    /// segments 0-1, 1-2 and 2-0, and an empty list gives no segments. Seed 0, no top segments and
    /// an empty offset list are used.
    /// </summary>
    public static ScpRoof CreateEmpty (List<Vector3> bottomBorderPointPositions, IScpEntity parentEntity, ScpRoofPreset roofPreset = null)
    {
        // create the bottom border points
        List<ScpWorldPoint> bottomBorderPoints = new List<ScpWorldPoint>();
        foreach (Vector3 pointPosition in bottomBorderPointPositions)
        {
            bottomBorderPoints.Add(ScpWorldPoint.CreateWorld(pointPosition));
        }

        // create the bottom border segments
        List<Scp3DSegment> bottomBorderSegments = new List<Scp3DSegment>();
        for (int i = 0; i < bottomBorderPoints.Count; i++)
        {
            ScpWorldPoint pointA = bottomBorderPoints[i];
            ScpWorldPoint pointB = bottomBorderPoints[(i + 1) % bottomBorderPoints.Count];
            bottomBorderSegments.Add(Scp3DSegment.Create(null, pointA, pointB));
        }

        ScpRoofCreationParams roofCreationParams = new ScpRoofCreationParams(
            0,
            bottomBorderSegments,
            new List<Scp3DSegment>(),
            roofPreset,
            new List<float>()
        );

        return Create(
            existingRoof:   null,
            parentEntity:   parentEntity,
            roofCreationParams: roofCreationParams
        );
    }

    /// <summary>
    /// Creates a roof with an empty bottom loop, no top segments, no preset and seed 0, to be
    /// filled in later through the setters.
    /// </summary>
    public static ScpRoof CreateEmpty (IScpEntity parentEntity, ScpMBEntity worldPointsTransformOriginEntity)
    {
        // create the bottom border segments
        List<Scp3DSegment> bottomBorderSegments = new List<Scp3DSegment>();
        
        ScpRoofCreationParams roofCreationParams = new ScpRoofCreationParams(
            0,
            bottomBorderSegments,
            new List<Scp3DSegment>(),
            null,
            new List<float>()
        );

        return Create(
            existingRoof:   null,
            parentEntity:   parentEntity,
            roofCreationParams: roofCreationParams
        );
    }

    /// <summary>
    /// Wraps each segment in ScpOptional3DSegment and the preset in ScpOptionRoofPreset, copies the
    /// offset list so the factory does not share the caller's list, and lets ScpRoofFactory create
    /// or reuse the entity.
    /// </summary>
    public static ScpRoof Create (
        ScpRoof             existingRoof,
        IScpEntity          parentEntity,
        ScpRoofCreationParams  roofCreationParams,
        int                 entityID =              UNASSIGNED_ID,
        bool                shouldRegisterEntity =  true
    )
    {
        ScpRoofFactory factory = new ScpRoofFactory(new ScpRoofFactoryParams
        {
            existingEntity =                    existingRoof,
            entityID =                          entityID,
            shouldRegisterEntity =              shouldRegisterEntity,
            parentEntity =                      parentEntity,
            bottomBorderSegments =              roofCreationParams.bottomBorderSegments .ConvertAll(segment => new ScpOptional3DSegment(segment)),
            topSegments =                       roofCreationParams.roofTopSegments      .ConvertAll(segment => new ScpOptional3DSegment(segment)),
            roofPreset =                        new ScpOptionRoofPreset(roofCreationParams.roofPreset),
            bottomSegmentsExceedingDistanceFromWall = new List<float>(roofCreationParams.roofBottomSegementExceedingOffsets)
        });      

        return factory.CreateEntity();
    }


    /// <summary>
    /// Assigns the creation parameters by reference without rebuilding or clearing the bottom point
    /// cache, so it is meant to be followed by Initialize.
    /// </summary>
    public void SetProperties (
        IScpEntity parentEntity,
        string newEntityName,
        ScpRoofCreationParams roofCreationParams
    )
    {
        // The base mesh params carry only the generation seed, which is later passed to every
        // surface object.
        SetProperties(new ScpMultiSurfaceMeshParams(roofCreationParams.generationSeed), parentEntity, newEntityName);

        this.bottomBorderSegments = roofCreationParams.bottomBorderSegments;
        this.roofTopSegments = roofCreationParams.roofTopSegments;
        this.roofPreset = roofCreationParams.roofPreset;
        this.roofBottomSegmentExceedingOffsets = roofCreationParams.roofBottomSegementExceedingOffsets;
    }





    // ===========================================
    //  INITIALIZATION

    public override void Initialize ()
    {
        // Inputs are parented and registered first so the build below sees them as children of
        // this roof; columns and surfaces are then cleared, the roof is built, and only afterwards
        // does the base initialization run.
        SetupInputEntities();

        InitializeColumns ();
        InitializeSurfaces();

        UpdateRoof();
        
        base.Initialize();
    }
    /// <summary>
    /// Registers the bottom segments, their endpoints, the top segments and their endpoints, in
    /// that order.
    /// </summary>
    private void SetupInputEntities ()
    {
        SetupInputEntities(bottomBorderSegments);
        SetupInputEntities(GetBottomBorderPoints());
        SetupInputEntities(roofTopSegments);
        SetupInputEntities(GetRoofTopPoints());
    }
    /// <summary>
    /// Null entries are skipped; each other entity is reparented to this roof, allowed to register,
    /// and registered with its manager.
    /// </summary>
    private void SetupInputEntities<T>(List<T> inputEntities) where T : IScpEntity
    {
        foreach (T inputEntity in inputEntities)
        {
            IScpEntity inputScpEntity = inputEntity;
            if (inputScpEntity != null)
            {
                inputScpEntity.SetParentEntity(this);
                inputScpEntity.SetShouldRegisterEntity(true);
                inputScpEntity.RegisterToManager();
            }
        }
    }


    /// <summary>
    /// Deletes existing columns before replacing the lists, so a second Initialize does not leave
    /// orphaned columns.
    /// </summary>
    private void                                InitializeColumns ()
    {
        DeleteAllColumns();
        bottomBorderColumns     = new List<ScpSimpleColumn>();
        roofTopColumns          = new List<ScpSimpleColumn>();
        linkingColumns          = new List<ScpSimpleColumn>();
    }
    /// <summary>
    /// Same clearing as for columns, applied to the top and bottom surface objects.
    /// </summary>
    private void                                InitializeSurfaces ()
    {
        DeleteAllSurfaces ();
        topRoofSurfacesObjects = new List<ScpSurfaceObject>();
        bottomRoofSurfacesObjects = new List<ScpSurfaceObject>();
    }

    /// <summary>
    /// Moving any bottom point marks the roof edited; the subscription is made on the points in the
    /// cache at bind time.
    /// </summary>
    public override void        BindListeners ()
    {
        base.BindListeners();

        foreach (ScpWorldPoint point in GetBottomBorderPoints())
        {
            point.onPositionChanged += EntityEdited;
        }
    }

    /// <summary>
    /// Unsubscribes from the points the cache holds now, which are the bound ones only if the
    /// bottom loop was not replaced in between.
    /// </summary>
    public override void        UnbindListeners ()
    {
        base.UnbindListeners();

        foreach (ScpWorldPoint bottomBorderPoint in GetBottomBorderPoints())
        {
            bottomBorderPoint.onPositionChanged -= EntityEdited;
        }
    }

    // the surface meshes are composed of as many submeshes as they have tile renderers : it must not be computed as a whole
    // so no mesh generation here
    protected override void     GenerateSurfaceMeshes ()
    {
        // roof segments don't have surfaces, but they have tiles that are on columns
    }



    // ===========================================
    //  DELETION

    public override void        Delete ()
    {
        // Segments are deleted first, then generated surfaces and columns, then the roof is
        // removed from the current floor if there is one, and finally the base deletion runs.
        DeleteAllSegments();
        DeleteAllSurfaces ();
        DeleteAllColumns ();

        ScpLevelManager.GetCurrentBuildingFloor()?.UnregisterRoof(this);

        base.Delete();
    }

    /// <summary>
    /// Each column entity is deleted before its list is emptied.
    /// </summary>
    private void                DeleteAllColumns ()
    {
        foreach (ScpSimpleColumn column in bottomBorderColumns)
        {
            column.Delete();
        }
        bottomBorderColumns.Clear();

        foreach (ScpSimpleColumn column in roofTopColumns)
        {
            column.Delete();
        }
        roofTopColumns.Clear();

        foreach (ScpSimpleColumn column in linkingColumns)
        {
            column.Delete();
        }
        linkingColumns.Clear();
    }
    /// <summary>
    /// Deletes every top and bottom surface object and empties both lists.
    /// </summary>
    private void                DeleteAllSurfaces ()
    {
        foreach (ScpSurfaceObject surfaceObject in topRoofSurfacesObjects)
        {
            surfaceObject.Delete();
        }
        topRoofSurfacesObjects.Clear();

        foreach(ScpSurfaceObject surfaceObject in bottomRoofSurfacesObjects)
        {
            surfaceObject.Delete();
        }
        bottomRoofSurfacesObjects.Clear();
    }
    /// <summary>
    /// Deletes the input segments themselves; their endpoints are not deleted here.
    /// </summary>
    private void                DeleteAllSegments ()
    {
        foreach(Scp3DSegment segment in bottomBorderSegments)
        {
            segment.Delete();
        }
        bottomBorderSegments.Clear();

        foreach(Scp3DSegment segment in roofTopSegments)
        {
            segment.Delete();
        }
        roofTopSegments.Clear();
    }


    // ===========================================
    //  UPDATE ROOF

    public void                 UpdateRoof ()
    {
        // Normal rebuild, using the roof's own preset and updating the collider.
        UpdateRoof(false);
    }
    /// <summary>
    /// Preview mode uses the roof tool's preview preset and leaves the collider untouched, so the
    /// collider keeps the last committed shape.
    /// </summary>
    public void                 UpdateRoof (bool isInPreviewMode)
    {
        // the gizmo cannot be regenerated if the game is not playing
        if (ScpStateManager.GetGameState() != EGameState.PLAYING)
        {
            // Nothing is rebuilt and neither onUpdateRoof nor EntityEdited is raised in this case.
            return;
        }

        CreateRoof(isInPreviewMode);
        if(!isInPreviewMode)
        {
            UpdateRoofCollider();
        }

        // Gizmos are refreshed after the geometry so their handles match the new roof.
        if (GetGizmo() != null)
        {
            GetGizmo().UpdateGizmos();
        }

        onUpdateRoof?.Invoke();
        EntityEdited();
    }

    /// <summary>
    /// Selects the preset, rebuilds roofData from the inputs, then reconciles columns and surfaces
    /// with it.
    /// </summary>
    private void                CreateRoof (bool isInPreviewMode)
    {
        ScpRoofPreset preset = isInPreviewMode ? ScpRoofTool.GetRoofPreviewPreset() : this.roofPreset;
        // This return happens before roofData is reset, so the previous builder data and geometry
        // stay in place when no preset is available.
        if (preset == null)
            return;
        
        // in edit mode, we need to clean useless components
        roofData = null;

        // (re)compute the base 3D mesh
        if (IsCustom())
        {
            // Custom roofs pass the builder the overhang-applied bottom segments together with the
            // stored top segments and top point.
            roofData = ScpRoofBuilder.GenerateRoofBuildingData(
                GetBottomBorderSegmentsWithRoofExceedingOffset(),
                roofTopSegments,
                roofTopPoint
            );
        }
        else
        {
            roofData = ScpRoofBuilder.AutoGenerateRoofBuildingDataFromBottomPoints(
                GetBottomBorderPointsWithRoofExceedingOffset()
            );
        }

        // A failed build leaves roofData null and keeps the previous columns and surfaces.
        if (roofData == null)
            return;

        CreateColumns(roofData, preset);
        CreateSurfaces(roofData, preset);
    }

    private void                CreateColumns (ScpRoofBuildingData roofData, ScpRoofPreset correspondingPreset)
    {
        // they are 3 kinds of columns :
        // - bottom border columns
        // - roof top columns (custom roofs only)
        // - "linking" columns : columns on the mesh when they are several points
        CreateColumns(bottomBorderColumns,      roofData.bottomBorderSegments,      correspondingPreset.GetBorderColumnPresetID());
        // Top edges use the border column preset like the bottom edges; only the linking edges use
        // a different one.
        CreateColumns(roofTopColumns,           roofData.roofTopSegments,           correspondingPreset.GetBorderColumnPresetID());
        CreateColumns(linkingColumns,           roofData.linkingSegments,           correspondingPreset.GetInSurfaceEdgeColumnPresetID());
    }
    /// <summary>
    /// Reconciles existing columns with the segments by index: surplus columns are deleted from the
    /// end, existing ones are reused, and missing ones are appended. With 5 columns and 3 segments,
    /// 2 are deleted and 0 to 2 are reused; with 2 columns and 4 segments, 0 and 1 are reused and 2
    /// and 3 are created.
    /// </summary>
    private void                CreateColumns (List<ScpSimpleColumn> existingColumns, List<Scp3DSegment> columnSegments, int columnPresetID)
    {
        // remove the exceeding columns
        while (existingColumns.Count > columnSegments.Count)
        {
            existingColumns.Last().Delete();
            existingColumns.RemoveAt(existingColumns.Count - 1);
        }

        for (int i = 0; i < columnSegments.Count; i++)
        {
            Scp3DSegment segment = columnSegments[i];
            ScpSimpleColumn column = CreateColumn(i < existingColumns.Count ? existingColumns[i] : null, segment, columnPresetID);
            if (i >= existingColumns.Count)
            {
                existingColumns.Add(column);
            }
        }
    }
    /// <summary>
    /// Looks up the column preset by ID (the as cast yields null if the entry has another type),
    /// uses centered full-length free placement, and builds the column on an unregistered copy of
    /// the segment endpoints owned by this roof.
    /// </summary>
    private ScpSimpleColumn     CreateColumn (ScpSimpleColumn existingColumn, Scp3DSegment segment, int columnPresetID)
    {
        // get the column preset
        ScpSimpleColumnPreset preset = (ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>().GetLibElementByID(
            columnPresetID) 
        as ScpSimpleColumnPreset);

        // create the column params
        ScpSimpleColumnInstanceParams columnInstanceParams = new ScpSimpleColumnInstanceParams(
            0,
            EColumnAlignementMode.CENTER,
            EColumnLengthMode.FULL_LENGTH,
            0,
            EColumnPlacementMode.FREE_COMPOSITE_DESIGN
        );

        // much clone the input so that the segment will never be deleted or registered by accident
        Scp3DSegment freshCloneSegment = Scp3DSegment.Create(null, segment.GetPointA(), segment.GetPointB(), this, false, shouldRegisterEntity: false);

        // create the column
        return ScpSimpleColumn.Create(existingColumn, this, preset, freshCloneSegment, columnInstanceParams);
    }

    /// <summary>
    /// The same builder surfaces and texture rotations are used twice, once offset upward for the
    /// top skin and once downward for the bottom skin.
    /// </summary>
    private void                CreateSurfaces (ScpRoofBuildingData roofData, ScpRoofPreset correspondingPreset)
    {
        CreateSurfaces(
            topRoofSurfacesObjects,
            roofData.roofSurfaces,
            roofData.roofSurfaceRotations,
            Vector3.up,
            correspondingPreset
        );
        CreateSurfaces(
            bottomRoofSurfacesObjects,
            roofData.roofSurfaces,
            roofData.roofSurfaceRotations,
            Vector3.down,
            correspondingPreset
        );
    }
    /// <summary>
    /// Same index-based reconciliation as for columns; surfaceRotations must hold at least as many
    /// entries as surfaces.
    /// </summary>
    private void                CreateSurfaces (List<ScpSurfaceObject> existingSurfaceObjects, List<ScpSurface> surfaces, 
                                    List<float> surfaceRotations, Vector3 dir, ScpRoofPreset correspondingPreset)
    {
        while (existingSurfaceObjects.Count > surfaces.Count)
        {
            existingSurfaceObjects.Last().Delete();
            existingSurfaceObjects.RemoveAt(existingSurfaceObjects.Count - 1);
        }

        for (int i = 0; i < surfaces.Count; i++)
        {
            ScpSurface surface = surfaces[i];
            float surfaceTextureRotation = surfaceRotations[i];
            ScpSurfaceObject surfaceObject = CreateSurface(
                i < existingSurfaceObjects.Count ? existingSurfaceObjects[i] : null,
                surface,
                surfaceTextureRotation,
                dir,
                correspondingPreset
            );
            if (i >= existingSurfaceObjects.Count)
            {
                existingSurfaceObjects.Add(surfaceObject);
            }
        }
    }
    private ScpSurfaceObject     CreateSurface (ScpSurfaceObject existingSurfaceObject, ScpSurface surface, 
                                    float textureRotation, Vector3 dir, ScpRoofPreset correspondingPreset)
    {
        // use ScpWorldPoints
        List<ScpWorldPoint> worldPoints = new List<ScpWorldPoint>();
        // Half the preset thickness along dir; a thickness of 0.2 moves the top skin 0.1 up and
        // the bottom skin 0.1 down, so the two skins are 0.2 apart.
        Vector3 thicknessTranslation = dir * correspondingPreset.GetRoofThickness() / 2;
        Vector3 center = Vector3.zero;
        foreach (ScpWorldPoint point in surface.GetBorderPoints())
        {
            // New world points owned by this roof carry the shifted positions, so the builder's
            // surface points are not moved.
            ScpWorldPoint worldPoint = ScpWorldPoint.CreateWorld(null, point.GetWorldPosition() + thicknessTranslation, this);
            worldPoints.Add(worldPoint);
            center += worldPoint.GetWorldPosition();
        }
        center /= worldPoints.Count;

        // check that the normal is in the right direction
        Vector3 normal = surface.GetWorldSurfaceNormal();
        // When the surface normal faces away from dir, the border winding is reversed so the top
        // skin faces up and the bottom skin faces down; this needs at least two border points.
        if (Vector3.Dot(normal, dir) < 0)
        {
            // invert the points array
            // for that, recompute the surface rotation and invert the texture rotation
            Vector3 referenceOldDirection = (worldPoints[1].GetWorldPosition() - worldPoints[0].GetWorldPosition()).normalized;
            // Reversing changes the first edge that the texture orientation is measured from.
            worldPoints.Reverse();
            Vector3 referenceNewDirection = (worldPoints[1].GetWorldPosition() - worldPoints[0].GetWorldPosition()).normalized;
            // The signed angle between the old and new first edges around the normal re-expresses
            // the rotation in the new winding, subtracting the old rotation to turn its direction
            // around.
            textureRotation = Vector3.SignedAngle(referenceOldDirection, referenceNewDirection, normal) - textureRotation;
        }
        
        // create the surface
        ScpSurfaceFillingParam fillingParam = ScpLibManager.GetSurfaceFillingParamLib()
            .GetSurfaceFillingParamByID(correspondingPreset.GetRoofSurfaceFillingParamID());

        // create the surface params
        ScpSurfaceObjectParams surfaceObjectParams = new ScpSurfaceObjectParams(
            borderPoints: worldPoints,
            generationSeed: GetGenerationSeed(),
            isDoubleSided: false,
            textureRotation: textureRotation + correspondingPreset.GetRoofSurfaceTextureRotation(),
            surfaceFillingParam: fillingParam
        );

        // Reuses the existing surface object when one is given, otherwise creates a new child of
        // this roof.
        ScpSurfaceObject surfaceObject = ScpSurfaceObject.Create(
            existingSurfaceObject: existingSurfaceObject,
            parentEntity: this,
            surfaceObjectParams: surfaceObjectParams
        );

        // Each surface object builds its own tile mesh instead of the roof building one combined
        // mesh.
        surfaceObject.SetShouldGenerateMeshOnObject(true);
        surfaceObject.GenerateTileMesh();

        return surfaceObject;
    }

    /// <summary>
    /// The collider component is added on first use and its mesh is replaced on every non-preview
    /// update.
    /// </summary>
    private void                UpdateRoofCollider ()
    {
        if (_meshCollider == null)
        {
            _meshCollider = gameObject.AddComponent<MeshCollider>();
        }

        _meshCollider.sharedMesh = GetRoofColliderMesh();
    }

    /// <summary>
    /// Pairs top and bottom surfaces by index, which match in count because both come from the same
    /// builder surfaces; a pair is skipped when either side has no mesh data, and the rest are
    /// merged into one mesh.
    /// </summary>
    private Mesh                GetRoofColliderMesh()
    {
        List<TileMeshBuilder.MeshData> columnMeshData = new List<TileMeshBuilder.MeshData>();

        for(int i = 0 ; i < topRoofSurfacesObjects.Count ; i++)
        {
            ScpSurfaceObject    topRoofSurfaceObject            = topRoofSurfacesObjects[i];
            TileMeshBuilder.MeshData topRoofSurfaceMeshData = topRoofSurfaceObject?.GetSurface()?.ComputeMeshDataFromSurface();

            ScpSurfaceObject    bottomRoofSurfaceObject         = bottomRoofSurfacesObjects[i];
            TileMeshBuilder.MeshData bottomRoofSurfaceMeshData = bottomRoofSurfaceObject?.GetSurface()?.ComputeMeshDataFromSurface();

            if (topRoofSurfaceMeshData == null || bottomRoofSurfaceMeshData == null) continue;
            
            columnMeshData.Add(topRoofSurfaceMeshData);
            columnMeshData.Add(bottomRoofSurfaceMeshData);
        }

        TileMeshBuilder meshBuilder = TileMeshBuilder.GetRef();
        TileMeshBuilder.MeshData mergedMeshData = meshBuilder.MergeMeshDatas(columnMeshData);

        return meshBuilder.CreateMeshFromData(mergedMeshData, "roofColliderMesh");
    }

    
     

    // ===========================================
    //  GIZMO MANIPULATION

    public ScpRoofGizmo                        InitializeGizmo (
                                                    ScpTool     toolOwner,
                                                    ScpRoofVisualParams visualParams,
                                                    EGizmoMode  gizmoMode)
    {
        // An existing gizmo is reused only if it is an ScpRoofGizmo; otherwise the as cast gives
        // null and a new one is created under this transform.
        ScpRoofGizmo myGizmo = ScpRoofGizmo.Create (
            existingGizmo:  GetGizmo() as ScpRoofGizmo,
            parent:         transform,
            toolOwner:      toolOwner,
            roof:           this,
            visualParams:   visualParams,
            gizmoMode:      gizmoMode);

        SetGizmo (myGizmo);
        
        return myGizmo;
    }




    // ===========================================
    //  ENTITY KEY INFOS

    public override string                      GetDefaultEntityName ()
    {
        // Name is "Roof" followed by the entity ID, for example "Roof12".
        return "Roof" + GetEntityID();
    }

    /// <summary>
    /// Captures the bottom and top segment key infos, the seed, the preset ID (or UNASSIGNED_ID
    /// without a preset) and a copy of the offsets, enough to recreate the roof through Create.
    /// </summary>
    public override ScpEntityKeyInfos           GetKeyInfos ()
    {
        List<Scp3DSegmentKeyInfos> bottomBorderSegmentIDs = new();
        foreach (Scp3DSegment segment in bottomBorderSegments)
        {
            Scp3DSegmentKeyInfos segmentKeyInfos = segment.GetKeyInfos() as Scp3DSegmentKeyInfos;
            bottomBorderSegmentIDs.Add(segmentKeyInfos);
        }
        List<Scp3DSegmentKeyInfos> topBorderSegmentIDs = new();
        foreach (Scp3DSegment segment in roofTopSegments)
        {
            Scp3DSegmentKeyInfos segmentKeyInfos = segment.GetKeyInfos() as Scp3DSegmentKeyInfos;
            topBorderSegmentIDs.Add(segmentKeyInfos);
        }

        return ScpRoofKeyInfos.Create(
            GetEntityID(),
            GetParentEntityID(),
            bottomBorderSegmentIDs,
            topBorderSegmentIDs,
            GetGenerationSeed(),
            roofPreset != null ? roofPreset.GetElementID() : UNASSIGNED_ID,
            new List<float>(GetRoofBottomSegementExceedingOffsets())
        );
    }


    // ===========================================
    //   PORT LINKS

    public override void        CreateEntityLinkPorts       (ScpBuildingFloor buildingFloor)
    {
        // Existing ports are deleted first so repeated calls do not add duplicate ports.
        DeleteEntityLinkPorts();

        CreateBottomBorderPointsPorts(buildingFloor);

        base.CreateEntityLinkPorts(buildingFloor);
    }
    /// <summary>
    /// Adds one position link port per bottom point, all sharing the bottom point group.
    /// </summary>
    private void                CreateBottomBorderPointsPorts(ScpBuildingFloor buildingFloor)
    {
        List<ScpWorldPoint> bottomBorderPoints = GetBottomBorderPoints();
        for (int i = 0; i < bottomBorderPoints.Count; i++)
        {
            // Copying the loop variable gives each lambda its own index; the lambdas re-read
            // GetBottomBorderPoints when called, so they follow the cache rather than a point
            // captured now.
            int index = i;
            entityLinksPorts.Add(new ScpPositionLinkPort(
                BOTTOM_BORDER_POINT_PORT + "_" + index,
                this,
                () => GetBottomBorderPoints()[index],
                new ScpWorldPointSnapHandler(() => GetBottomBorderPoints()[index]),
                buildingFloor,
                new List<string>() { GROUP_BOTTOM_BORDER_POINT_PORTS }
            ));
        }
    }


    // =================================================================================
    // OPERATIONS

    public override List<IScpEntity>            GetChildrenEntitiesFromWhichThisDepends ()
    {
        // Adds the input segments and bottom points to the base dependencies.
        List<IScpEntity> entities = base.GetChildrenEntitiesFromWhichThisDepends();
        entities.AddRange(bottomBorderSegments);
        entities.AddRange(roofTopSegments);
        entities.AddRange(GetBottomBorderPoints());
        return entities;
    }
    public override List<IScpEntity>            GetModificationDependantEntities ()
    {
        return base.GetModificationDependantEntities();
    }
    /// <summary>
    /// Rebuilds on every intermediate modification step so the roof follows the edit live.
    /// </summary>
    public override void                        OnUpdateModification(IScpEntity sourceEntity)
    {
        UpdateRoof();
        base.OnUpdateModification(sourceEntity);
    }

    public override void                        OnStartModification(IScpEntity sourceEntity)
    {
        // Starting a modification does not rebuild; only update, end and instant modifications do.
        base.OnStartModification(sourceEntity);
    }

    public override void                        OnEndModification(IScpEntity sourceEntity)
    {
        // Final rebuild once the modification is finished, before the base handling.
        UpdateRoof();
        base.OnEndModification(sourceEntity);
    }

    public override void                        OnInstantModification(IScpEntity sourceEntity)
    {
        // One-step modifications rebuild immediately, then defer to the base.
        UpdateRoof();
        base.OnInstantModification(sourceEntity);
    }
}
