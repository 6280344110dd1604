/*
 * Represents a planar polygon surface built from an ordered, closed loop of border world points,
 * and turns it into a tiled, brick-filled mesh. Edits to the points or to display settings call
 * PlanTileMeshGeneration. Generation then runs in two steps:
 * ComputeTileMeshSurfacesFromBorderPoints builds the plane surface and its top tile surfaces, and
 * GenerateAndFillMeshTiles checks the polygon, fills it with bricks and cuts it by the cutting
 * surfaces. The factory classes copy plain or key-info parameters onto a new or reused object. The
 * visual parameter and mid-handle classes are small data holders for the gizmo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;

using ByteCobra.Logging;

/// <summary>
/// Plain serializable bundle of the values needed to build a surface object; the default
/// constructor gives an empty point list, a seed of -1, single-sided, no rotation and no filling
/// parameter.
/// </summary>
[Serializable]
public class ScpSurfaceObjectParams
{
    /// <summary>
    /// Ordered loop of polygon corners; the last point connects back to the first.
    /// </summary>
    public List<ScpWorldPoint> borderPoints;

    public int generationSeed;

    public bool isDoubleSided;

    public float textureRotation;

    public ScpSurfaceFillingParam surfaceFillingParam;

    public bool isSurfaceRectangle;



    public ScpSurfaceObjectParams()
    {
        borderPoints = new();

        generationSeed = -1;
        isDoubleSided = false;
        textureRotation = 0.0f;
        surfaceFillingParam = null;
        isSurfaceRectangle = false;
    }

    public ScpSurfaceObjectParams(List<ScpWorldPoint> borderPoints, int generationSeed, bool isDoubleSided, float textureRotation, ScpSurfaceFillingParam surfaceFillingParam, bool isSurfaceRectangle = false)
    {
        this.borderPoints = borderPoints;
        this.generationSeed = generationSeed;
        this.isDoubleSided = isDoubleSided;
        this.textureRotation = textureRotation;
        this.surfaceFillingParam = surfaceFillingParam;
        this.isSurfaceRectangle = isSurfaceRectangle;
    }
}
    
/// <summary>
/// Tile mesh whose shape is the polygon formed by its border points; it caches the derived plane
/// surface and can be truncated by other surfaces.
/// </summary>
public class ScpSurfaceObject : TileMesh
{
    #region CONFIGURATION

    /// <summary>
    /// Prefix for per-corner link port names; CreateEntityLinkPorts appends "_" and the index, for
    /// example "surface_border_point_2".
    /// </summary>
    public const string BORDER_POINTS_PORT = "surface_border_point";
    public const string BORDER_POINTS_GROUP = "surface_border_points_group";
    
    #endregion

    [SerializeField] protected List<ScpWorldPoint> borderPoints = new List<ScpWorldPoint>();
    public List<ScpWorldPoint> GetBorderPoints() => borderPoints;
    /// <summary>
    /// Stores the caller's list itself, not a copy; before initialization it only assigns, so the
    /// factory can set points without triggering generation.
    /// </summary>
    public void SetBorderPoints(List<ScpWorldPoint> points)
    {
        borderPoints = points;

        if (!HasBeenInitialized())
        {
            return;
        }
        PlanTileMeshGeneration();
    }

    /// <summary>
    /// Inserts a point on the border edge between two existing neighbours. For [A,B,C,D], inserting
    /// between B (1) and C (2) puts it at index 2, giving [A,B,N,C,D]. For the closing edge D (3)
    /// to A (0), the larger index 3 would land between C and D, so the point is appended at Count
    /// to sit between D and A. It does nothing if the point is already present or either neighbour
    /// is missing.
    /// </summary>
    public void InsertBorderPointBetween(ScpWorldPoint from, ScpWorldPoint to, ScpWorldPoint newBorderPoint)
    {
        if (borderPoints.Contains(newBorderPoint)) { return; }

        int indexTo = borderPoints.IndexOf(to);
        int indexFrom = borderPoints.IndexOf(from);
        int indexBefore = Mathf.Max(indexTo, indexFrom);

        if (indexTo == -1 || indexFrom == -1) { return; }

        if ((indexTo == 0) && (indexFrom == borderPoints.Count - 1)) { indexBefore = borderPoints.Count; } // Fix point without successor
        if ((indexFrom == 0) && (indexTo == borderPoints.Count - 1)) { indexBefore = borderPoints.Count; } // Fix point without successor

        borderPoints.Insert(indexBefore, newBorderPoint);
        newBorderPoint.SetParentEntity(this);
        PlanTileMeshGeneration();
    }

    /// <summary>
    /// Appends a corner, creating the list if it is null and ignoring duplicates; the new point is
    /// reparented to this object before generation is planned.
    /// </summary>
    public void AddBorderPoint(ScpWorldPoint point)
    {
        if (borderPoints == null)
        {
            borderPoints = new List<ScpWorldPoint>();
        }
        if (borderPoints.Contains(point)) { return; }
        borderPoints.Add(point);
        point.SetParentEntity(this);
        PlanTileMeshGeneration();
    }

    /// <summary>
    /// Removes a corner without changing its parent entity, then replans generation; absent points
    /// are ignored.
    /// </summary>
    public void RemoveBorderPoint(ScpWorldPoint point)
    {
        if (borderPoints == null) { return; }
        if (!borderPoints.Contains(point)) { return; }
        borderPoints.Remove(point);
        PlanTileMeshGeneration();
    }

    /// <summary>
    /// Grows or shrinks the corner list to the requested count by creating empty points at the end
    /// or dropping the last ones. Each add or remove plans a generation of its own.
    /// </summary>
    public void AdaptBorderPointsCount(int desiredNbBorderPoints)
    {
        if (borderPoints.Count == desiredNbBorderPoints)
        {
            return;
        }

        // The cached surface belongs to the old corner count, so it is deleted and GetSurface
        // rebuilds it on next use.
        if (surface != null)
        { 
            surface.Delete(); surface = null; // Reset surface to force recomputation
        }

        while (borderPoints.Count < desiredNbBorderPoints)
        {
            ScpWorldPoint worldPoint = ScpWorldPoint.CreateEmpty(this, GetParentEntity(), -1);
            AddBorderPoint(worldPoint);
        }
        
        while (borderPoints.Count > desiredNbBorderPoints)
        {
            RemoveBorderPoint(borderPoints[^1]);
        }
    }

    /// <summary>
    /// Moves the corners to the given positions in order, first matching the corner count to the
    /// list so both can be indexed together. With shouldRegenerateSurface false, only the positions
    /// and the surface directions change, but AdaptBorderPointsCount may still plan a generation
    /// when the count changes.
    /// </summary>
    public void UpdateBorderPointsWorldPositions(List<Vector3> newWorldPositions, bool shouldRegenerateSurface = true)
    {
        AdaptBorderPointsCount(newWorldPositions.Count);

        for (int i = 0; i < borderPoints.Count; ++i)
        {
            borderPoints[i].SetWorldPosition(newWorldPositions[i]);
        }

        // Realigns the cached surface's local axes with the moved corners; the call is skipped
        // when no surface can be built.
        GetSurface()?.ResetSurfaceLocalDirectionsToBorderPoints();

        if (shouldRegenerateSurface)
        {
            PlanTileMeshGeneration();
        }
    }
    
    /// <summary>
    /// Passes the live border point list by reference and leaves the rectangle flag at its default.
    /// </summary>
    public ScpSurfaceObjectParams GetSurfaceObjectParams()
    {
        return new ScpSurfaceObjectParams(borderPoints, generationSeed, isDoubleSided, textureRotation, surfaceFillingParam);
    }
    
    [SerializeField] protected bool isDoubleSided = false;
    public bool GetIsDoubleSided() => isDoubleSided;
    public void SetIsDoubleSided(bool doubleSided) 
    {
        if (doubleSided == isDoubleSided)
        {
            return;
        }
        isDoubleSided = doubleSided;

        if (!HasBeenInitialized()) { return; }
        PlanTileMeshGeneration();
    }

    [SerializeField] protected float textureRotation = 0.0f;
    public float GetTextureRotation() => textureRotation;
    public void SetTextureRotation(float rotation)
    {
        // Changes smaller than 0.0001 are treated as no change, so tiny float drift does not
        // trigger a regeneration.
        if (UnityExtensions.AlmostEqual(rotation, textureRotation, 0.0001f))
        {
            return;
        }

        textureRotation = rotation;

        if (!HasBeenInitialized()) { return; }
        PlanTileMeshGeneration();
    }

    /// <summary>
    /// When true, GetIntersectingSurfaces exposes this object's own surface to other entities.
    /// </summary>
    public bool shouldIntersectOuterSurface = true;
    public bool GetShouldIntersectOuterSurface() => shouldIntersectOuterSurface;
    public void SetShouldIntersectOuterSurface(bool intersectOuterSurface)
    {
        if (intersectOuterSurface == shouldIntersectOuterSurface) { return; }

        shouldIntersectOuterSurface = intersectOuterSurface;
        if (!HasBeenInitialized()) { return; }
        PlanTileMeshGeneration();
    }

    /// <summary>
    /// Reads the cached field rather than GetSurface, so asking for the position never builds a
    /// surface; with no surface the result is the origin.
    /// </summary>
    public override Vector3 GetWorldPosition()
    {
        return surface?.GetWorldSurfaceCenter() ?? Vector3.zero;
    }

    /// <summary>
    /// Cached plane surface; it is rebuilt on each ComputeTileMeshSurfacesFromBorderPoints and
    /// discarded when the corner count changes.
    /// </summary>
    private ScpSurface surface = null;
    /// <summary>
    /// Builds the surface lazily on first use; the result can still be null when there are fewer
    /// than three corners or they are not coplanar.
    /// </summary>
    public ScpSurface GetSurface()
    {
        if (surface == null)
        {
            surface = CreateSurfaceFromBorderPoints();
        }

        return surface;
    }

    /// <summary>
    /// Surfaces that truncate this object's tiles after brick filling; see
    /// ApplyCuttingOnTileMeshSurface.
    /// </summary>
    private List<ScpSurface> cuttingSurfaces = new List<ScpSurface>();
    public List<ScpSurface> GetTruncatingSurfaces()
    {
        return cuttingSurfaces;
    }

    /// <summary>
    /// Returns a fresh list each call, holding either this object's surface or nothing, so callers
    /// can change it freely.
    /// </summary>
    public List<ScpSurface> GetIntersectingSurfaces()
    {
        if (shouldIntersectOuterSurface)
        {
            List<ScpSurface> intersectingSurfaces = new();
            intersectingSurfaces.Add(GetSurface());
            return intersectingSurfaces;
        }

        return new();
    }

    public void ResetCuttingSurfaces()
    {
        if (cuttingSurfaces == null)
        {
            cuttingSurfaces = new();
            return;
        }
        cuttingSurfaces.Clear();
    }

    /// <summary>
    /// Keeps the caller's list by reference, so later changes to that list also change what
    /// truncates this object.
    /// </summary>
    public void SetCuttingSurfaces(List<ScpSurface> surfaces)
    {
        cuttingSurfaces = surfaces;
    }

    /// <summary>
    /// Ignores a surface that is already in the list, so each cutter is applied once.
    /// </summary>
    public void AddCuttingSurface(ScpSurface surface)
    {
        if (cuttingSurfaces == null)
        {
            cuttingSurfaces = new();
        }
        if (cuttingSurfaces.Contains(surface)) { return; }
        cuttingSurfaces.Add(surface);
    }

    public void RemoveCuttingSurface(ScpSurface surface)
    {
        if (cuttingSurfaces == null) { return; }
        if (!cuttingSurfaces.Contains(surface)) { return; }
        cuttingSurfaces.Remove(surface);
    }

    public override int GetPreviewFillingParamID()
    {
        return GetParentEntity().GetPreviewFillingParamID();
    }

    public override EToolName GetToolName()
    {
        return EToolName.SURFACE;
    }
    public override ScpInspectorDescriptor GetInspectorDescriptor()
    {
        return new ScpSurfaceObjectInspectorDescriptor(this);
    }



    /// <summary>
    /// Builds an unregistered-parameter surface object from raw positions: each position becomes a
    /// new world point relative to the given origin entity, with default seed, sides, rotation and
    /// no filling.
    /// </summary>
    public static ScpSurfaceObject CreateEmpty(List<Vector3> borderPointsPositions, IScpEntity parentEntity = null, ScpMBEntity worldPointsOriginTransformEntity = null)
    {
        List<ScpWorldPoint> scpWorldPoints = new();
        foreach (Vector3 position in borderPointsPositions)
        {
            ScpWorldPoint point = ScpWorldPoint.CreateEmpty(worldPointsOriginTransformEntity);
            point.SetWorldPosition(position);
            scpWorldPoints.Add(point);
        }

        return Create(null, parentEntity, new ScpSurfaceObjectParams(scpWorldPoints, -1, false, 0.0f, null), true);
    }
    
    /// <summary>
    /// Same as the positional overload, but the created points keep whatever position CreateEmpty
    /// gives them, for callers that set positions later.
    /// </summary>
    public static ScpSurfaceObject CreateEmpty(IScpEntity parentEntity, int borderPointsCount, ScpMBEntity worldPointsOriginTransformEntity)
    {
        List<ScpWorldPoint> scpWorldPoints = new();
        for (int i = 0; i < borderPointsCount; ++i)
        {
            ScpWorldPoint point = ScpWorldPoint.CreateEmpty(worldPointsOriginTransformEntity);
            scpWorldPoints.Add(point);
        }

        return Create(null, parentEntity, new ScpSurfaceObjectParams(scpWorldPoints, -1, false, 0.0f, null), true);
    }

    /// <summary>
    /// Funnels every creation path through the factory; plain border points and the filling
    /// parameter are wrapped in their optional holder types, and an existing object, when given, is
    /// reused instead of creating a new one.
    /// </summary>
    public static ScpSurfaceObject Create(ScpSurfaceObject existingSurfaceObject, IScpEntity parentEntity, ScpSurfaceObjectParams surfaceObjectParams, bool shouldPlanGenerationOnInit = true, int entityID = -1, bool shouldRegisterEntity = true)
    {
        return new ScpSurfaceObjectFactory(new ScpSurfaceObjectFactoryParams()
        {
            existingEntity = existingSurfaceObject,
            entityID = entityID,
            shouldRegisterEntity = shouldRegisterEntity,
            parentEntity = parentEntity,
            borderPoints = surfaceObjectParams.borderPoints.ConvertAll((p) => new ScpOptionalWorldPoint(p)),
            generationSeed = surfaceObjectParams.generationSeed,
            isDoubleSided = surfaceObjectParams.isDoubleSided,
            textureRotation = surfaceObjectParams.textureRotation,
            surfaceFillingParam = new ScpOptionalSurfaceFillingParam(surfaceObjectParams.surfaceFillingParam),
            isRectangleSurface = surfaceObjectParams.isSurfaceRectangle,
            shouldPlanGenerationOnInit = shouldPlanGenerationOnInit
        }).CreateEntity();
    }

    /// <summary>
    /// Applies the base properties first, then overwrites the surface fields directly, without the
    /// setters' change checks and without planning a generation.
    /// </summary>
    public void SetProperties(ScpSurfaceObjectParams surfaceObjectParams, IScpEntity parentEntity, bool shouldPlanGenerationOnInit, string newEntityName = "")
    {
        SetProperties(shouldPlanGenerationOnInit, parentEntity, surfaceObjectParams.isSurfaceRectangle, newEntityName);

        borderPoints = surfaceObjectParams.borderPoints;
        generationSeed = surfaceObjectParams.generationSeed;
        isDoubleSided = surfaceObjectParams.isDoubleSided;
        textureRotation = surfaceObjectParams.textureRotation;
        surfaceFillingParam = surfaceObjectParams.surfaceFillingParam;
    }

    /// <summary>
    /// Border points are reparented to this object before base initialization runs, so anything
    /// done during initialization sees them owned; null entries are skipped.
    /// </summary>
    public override void Initialize()
    {
        foreach (ScpWorldPoint point in borderPoints)
        {
            if (point != null)
            {
                point.SetParentEntity(this);
            }
        }
        
        base.Initialize();
    }

    /// <summary>
    /// Deletes only the corners this object owns, so points whose parent is another entity survive;
    /// the object itself is deleted last.
    /// </summary>
    public override void Delete()
    {
        foreach (ScpWorldPoint point in borderPoints)
        {
            if (point != null)
            {
                if (point?.GetParentEntity() == this)
                {
                    point.Delete();
                }
            }
        }
        base.Delete();
    }

    public override void GenerateTileMesh(bool shouldGenerateMesh = true)
    {
        base.GenerateTileMesh(shouldGenerateMesh);
    }



    /// <summary>
    /// First step of generation: rebuilds the plane surface, asks the filling parameter for the
    /// area to fill, and registers it under TOP. When double-sided, a second tile surface is built
    /// from the same area with an extra -1 argument. If the surface or the filling parameter is
    /// missing, it returns early, leaving the previous tile surfaces and skipping the base step.
    /// </summary>
    public override void ComputeTileMeshSurfacesFromBorderPoints()
    {
        ScpProfiler.StartMeasurement("CreateSurfaceFromBorderPoints", EMeasurementMode.SUM);
        surface = CreateSurfaceFromBorderPoints();
        ScpProfiler.EndCurrentMeasurement();
        if (surface == null || GetSurfaceFillingParam() == null)
        {
            return;
        }

        ScpProfiler.StartMeasurement("Get surface to fill", EMeasurementMode.SUM);
        ScpSurface filledSurface = GetSurfaceFillingParam().GetSurfaceToFillFromOriginSurface(surface);
        ScpProfiler.EndCurrentMeasurement();

        // Clearing first keeps the TOP key from being added twice, which the dictionary Add would
        // reject.
        tileMeshSurfaces.Clear();

        TileMeshSurface front = new TileMeshSurface(filledSurface);
        List<TileMeshSurface> topSurfaces = new List<TileMeshSurface> { front };
        if (isDoubleSided)
        {
            TileMeshSurface back = new TileMeshSurface(filledSurface, -1);
            topSurfaces.Add(back);
        }

        tileMeshSurfaces.Add(EFaceDirection.TOP, topSurfaces);

        base.ComputeTileMeshSurfacesFromBorderPoints();
    }

    /// <summary>
    /// Returns null when there are fewer than three corners or they do not share a plane. When a
    /// surface already exists and the new plane's normal does not match it, the plane is flipped,
    /// so a rebuild keeps facing the same side. The point list is copied so later edits to
    /// borderPoints do not reach the surface.
    /// </summary>
    private ScpSurface CreateSurfaceFromBorderPoints()
    {
        if (borderPoints.Count < 3)
        {
            return null;
        }

        if (!GeometryHelper.AreWorldPointsOnSamePlane(borderPoints, out Plane plane)) { return null; }

        if (surface != null)
        {
            if (!surface.GetWorldSurfaceNormal().normalized.AlmostEqual(plane.normal.normalized))
            {
                plane = new Plane(plane.normal * -1.0f, -plane.distance);
            }
        }
        return ScpSurface.Create(new List<ScpWorldPoint>(borderPoints), this, plane, textureRotation);
    }
    
    /// <summary>
    /// Second step of generation, which needs the surface from
    /// ComputeTileMeshSurfacesFromBorderPoints. Invalid polygons are logged and skipped. Otherwise
    /// the base step runs, then each TOP surface gets its tiles, is filled with bricks and only
    /// then is cut, so bricks are truncated too. The mesh is built at the end only when requested.
    /// </summary>
    public override void GenerateAndFillMeshTiles(bool shouldGenerateMesh = true)
    {        
        if (surface == null)  
        { 
            return;
        }

        if (!AreBorderPointsValid())
        {
            string debugString = GetSurface().GetDebugString();
            ByteCobra.Logging.Log.Warning("Invalid border points on " + GetDefaultEntityName() + " with points: \n" + debugString);
            return;
        }

        base.GenerateAndFillMeshTiles(shouldGenerateMesh);

        // Special generation step specific to surfaces
        if (!tileMeshSurfaces.ContainsKey(EFaceDirection.TOP)) { return; }

        ScpProfiler.StartMeasurement("GenerateAndFillMeshTiles", EMeasurementMode.SUM);
        foreach (TileMeshSurface topSurface in tileMeshSurfaces[EFaceDirection.TOP])
            topSurface.GenerateMeshTiles(GetSurfaceFillingParam(), false, textureScaleModifier, false);
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("FillTileMeshSurfaceWithSurfaceBricks", EMeasurementMode.SUM);
        // Fill with bricks
        foreach (TileMeshSurface topSurface in tileMeshSurfaces[EFaceDirection.TOP])
        {
            TileMeshBuilder.GetRef()?.FillTileMeshSurfaceWithSurfaceBricks(topSurface, GetSurfaceFillingParam());
            ApplyCuttingOnTileMeshSurface(topSurface, true);
        }
        ScpProfiler.EndCurrentMeasurement();

        if (shouldGenerateMesh)
        {
            TileMeshBuilder.GetRef()?.GenerateTileMesh(this);
        }
    }

    /// <summary>
    /// A null or empty cutter list leaves the surface untouched.
    /// </summary>
    void ApplyCuttingOnTileMeshSurface(TileMeshSurface tileMeshSurface, bool bDebug = false)
    {
        if (cuttingSurfaces != null && cuttingSurfaces.Count > 0)
            tileMeshSurface.TruncateWith(cuttingSurfaces, bDebug);
    }

    /// <summary>
    /// A polygon is valid when it has at least three corners, no two corners almost coincide, all
    /// lie on one plane and no two border edges cross. The cheaper checks run first; the crossing
    /// test needs the surface.
    /// </summary>
    public bool AreBorderPointsValid()
    {
        if (borderPoints.Count < 3) { return false; }

        for (int i = 0; i < borderPoints.Count; ++i)
        {
            for (int j = i + 1; j < borderPoints.Count; ++j)
            {
                if (borderPoints[i].GetWorldPosition().AlmostEqual(borderPoints[j].GetWorldPosition()))
                {
                    return false;
                }
            }
        }

        // Should be on the same plane
        if (!GeometryHelper.AreWorldPointsOnSamePlane(borderPoints, out Plane _)) { return false; }

        // Border segments should not be intersecting
        if (AreBorderSegmentsIntersecting()) { return false; }

        return true;
    }

    /// <summary>
    /// Projects the corners into the surface's 2D frame with corner 0 as origin, then tests each
    /// edge (i, i+1) against each later edge starting from j = i + 2, with the last edge wrapping
    /// to corner 0. Pairs that share an end point are skipped as touching, not crossing. For a
    /// square 0-1-2-3 this tests edges 0-1 against 2-3 and 1-2 against 3-0; the pair 0-1 and 3-0
    /// shares corner 0 and is skipped.
    /// </summary>
    private bool AreBorderSegmentsIntersecting()
    {
        Vector3 hDirection = GetSurface().GetSurfaceHorizontalWorldDirection();
        Vector3 vDirection = GetSurface().GetSurfaceVerticalWorldDirection();

        Vector3 frame = borderPoints[0].GetWorldPosition();
        List<Vector2> convertedBorderPoints = new List<Vector2>();
        foreach (ScpWorldPoint wp in borderPoints)
        {
            convertedBorderPoints.Add(UnityExtensions.ConvertIn2DBase(wp.GetWorldPosition(), frame, hDirection, vDirection));
        }

        // Check if each pair of segments are intersecting
        for (int i = 0; i < convertedBorderPoints.Count; ++i)
        {
            Vector2 pA = convertedBorderPoints[i];
            Vector2 pB = convertedBorderPoints[(i + 1) % convertedBorderPoints.Count];  

            for (int j = i + 2; j < convertedBorderPoints.Count; ++j)
            {
                Vector2 pC = convertedBorderPoints[j];
                Vector2 pD = convertedBorderPoints[(j + 1) % convertedBorderPoints.Count];

                if (pA.AlmostEqual(pC) || pA.AlmostEqual(pD) || pB.AlmostEqual(pC) || pB.AlmostEqual(pD))
                    continue;

                // If intersection point, then borders intersect               
                if (GeometryHelper.IntersectLineSegments2D(pA, pB, pC, pD, out _))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Reverses the corner order in place, which changes the winding of the loop, then replans
    /// generation.
    /// </summary>
    public void ReverseSide()
    {
        borderPoints.Reverse();
        PlanTileMeshGeneration();
    }

    /// <summary>
    /// Reuses the current gizmo when it is a surface gizmo, otherwise creates one, and stores the
    /// result on this object.
    /// </summary>
    public ScpSurfaceObjectGizmo InitializeGizmo(ScpTool tool, EGizmoMode gizmoMode, ScpSurfaceObjectVisualParams surfaceObjectVisualParams, List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings)
    {
        ScpSurfaceObjectGizmo gizmo = ScpSurfaceObjectGizmo.Create(GetGizmo() as ScpSurfaceObjectGizmo, tool, this, this.transform, gizmoMode, surfaceObjectVisualParams, handlePositionConstraints, handleSnappingSettings);
        SetGizmo(gizmo);
        return gizmo;
    }



    /// <summary>
    /// Snapshot for saving or undo: one key info per corner in order, the filling parameter's
    /// element ID or -1 when none, and the seed, sides, rotation and parent ID.
    /// </summary>
    public override ScpEntityKeyInfos GetKeyInfos()
    {
        ScpWorldPointKeyInfos[] worldPointKeyInfos = new ScpWorldPointKeyInfos[borderPoints.Count];
        for (int i = 0; i < borderPoints.Count; ++i)
        {
            worldPointKeyInfos[i] = borderPoints[i].GetKeyInfos() as ScpWorldPointKeyInfos;
        }
        int surfaceFillingParamID = -1;
        if (surfaceFillingParam != null)
        {
            surfaceFillingParamID = surfaceFillingParam.GetElementID();
        }

        return ScpSurfaceObjectKeyInfos.Create(GetEntityID(), worldPointKeyInfos, surfaceFillingParamID, generationSeed, isDoubleSided, textureRotation, GetParentEntityID());
    }

    public override string GetDefaultEntityName()
    {
        return "SurfaceObject " + GetEntityID().ToString();
    }

    /// <summary>
    /// Rebuilds one position port per corner, all in the same group.
    /// </summary>
    public override void CreateEntityLinkPorts(ScpBuildingFloor buildingFloor)
    {
        DeleteEntityLinkPorts();

        for (int i = 0; i < borderPoints.Count; ++i)
        {
            // A for loop shares one variable across iterations, so each lambda needs its own copy;
            // capturing i directly would make every port read the final value. Ports read the list
            // when called, so they follow later changes to it by index.
            int closureIndex = i;

            string portName = BORDER_POINTS_PORT + "_" + i;

            ScpEntityLinkPort entityLink = new ScpPositionLinkPort(
                portName,
                this,
                () => GetBorderPoints()[closureIndex],
                new ScpWorldPointSnapHandler(() => GetBorderPoints()[closureIndex]),
                buildingFloor,
                new List<string>() { BORDER_POINTS_GROUP}
                );
            entityLinksPorts.Add(entityLink);
        }

        base.CreateEntityLinkPorts(buildingFloor);
    }

    /// <summary>
    /// Adds every corner to the base dependencies, so changes to any border point reach this
    /// object.
    /// </summary>
    public override List<IScpEntity> GetChildrenEntitiesFromWhichThisDepends()
    {
        List<IScpEntity> childrenEntities = base.GetChildrenEntitiesFromWhichThisDepends();
        foreach (ScpWorldPoint point in borderPoints)
        {
            childrenEntities.Add(point);
        }
        return childrenEntities;
    }

    public override List<IScpEntity> GetModificationDependantEntities()
    {
        return base.GetModificationDependantEntities();
    }

    public override void OnInstantModification(IScpEntity sourceEntity)
    {      
        PlanTileMeshGeneration();
        base.OnInstantModification(sourceEntity);
    }

    /// <summary>
    /// Puts the object into preview while an edit is running; OnEndModification clears it and
    /// replans a final generation.
    /// </summary>
    public override void OnStartModification(IScpEntity sourceEntity)
    {
        base.OnStartModification(sourceEntity);

        SetIsPreview(true);
    }

    /// <summary>
    /// Replans on every update so the preview follows the edit live.
    /// </summary>
    public override void OnUpdateModification(IScpEntity sourceEntity)
    {
        PlanTileMeshGeneration();
        base.OnUpdateModification(sourceEntity);
    }

    public override void OnEndModification(IScpEntity sourceEntity)
    {
        SetIsPreview(false);
        PlanTileMeshGeneration();      
        base.OnEndModification(sourceEntity);
    }
}

/********************/
/***** Factory ******/
/********************/

[Serializable]
public class ScpSurfaceObjectFactoryParams : ScpMBEntityFactoryParams<ScpSurfaceObject, ScpSurfaceObjectKeyInfos>
{
    // Optional parameters
    public List<ScpOptionalWorldPoint> borderPoints { private get; set; } = new();
    /// <summary>
    /// The getters are private, so the factory reads these values only through the accessor methods
    /// below.
    /// </summary>
    public bool shouldIntersectOuterSurface { private get; set; } = true;
    public int generationSeed { private get; set; } = -1;
    public ScpOptionalSurfaceFillingParam surfaceFillingParam { private get; set; } = new ScpOptionalSurfaceFillingParam();
    public float textureScaleModifier { private get; set; } = 1.0f;
    public bool shouldPlanGenerationOnInit { private get; set; } = true;

    public bool isDoubleSided { private get; set; }
    public float textureRotation { private get; set; }
    public bool shouldGenerateMeshOnObject { private get; set; }
    public bool isRectangleSurface { private get; set; }


    /// <summary>
    /// Unwraps each optional point into its world point, which may be null when no existing point
    /// was paired.
    /// </summary>
    public List<ScpWorldPoint> GetBorderPoints() => borderPoints.ConvertAll((p) => p.worldPoint);
    public bool IsDoubleSided() => isDoubleSided;
    public float GetTextureRotation() => textureRotation;
    public bool ShouldIntersectOuterSurface() => shouldIntersectOuterSurface;
    public int GetGenerationSeed() => generationSeed;
    public bool ShouldGenerateMeshOnObject() => shouldGenerateMeshOnObject;
    public ScpSurfaceFillingParam GetSurfaceFillingParam() => surfaceFillingParam.GetLibElement();
    public float GetTextureScaleModifier() => textureScaleModifier;
    public bool ShouldPlanGenerationOnInit() => shouldPlanGenerationOnInit;
    public bool GetIsRectangleSurface() => isRectangleSurface;

    public ScpSurfaceObjectFactoryParams()
    {
    }

    /// <summary>
    /// Rebuilds parameters from a saved snapshot. Each saved corner is paired with the existing
    /// object's corner at the same index, or with null when no live object is given. The filling
    /// parameter is held by ID, to be looked up later.
    /// </summary>
    public ScpSurfaceObjectFactoryParams(ScpSurfaceObjectKeyInfos keyInfos, ScpSurfaceObject existingSurfaceObject) : base(keyInfos, existingSurfaceObject)
    {
        // Assign world points   
        borderPoints = new List<ScpOptionalWorldPoint>();
        for (int i = 0; i < keyInfos.GetBorderPoints().Length; ++i)
        {
            // The conditional uses Unity's implicit object-to-bool conversion, so a destroyed
            // object counts as missing.
            ScpWorldPoint worldPoint = existingSurfaceObject? existingSurfaceObject.GetBorderPoints()[i] : null;
            borderPoints.Add(new ScpOptionalWorldPoint(keyInfos.GetBorderPoints()[i], worldPoint));
        }
        
        isDoubleSided = keyInfos.IsDoubleSided();
        textureRotation = keyInfos.GetTextureRotation();
        generationSeed = keyInfos.GetGenerationSeed();
        surfaceFillingParam = new ScpOptionalSurfaceFillingParam(keyInfos.GetSurfaceFillingParamID());
    }

    public override void AssertCompareToEntity(ScpSurfaceObject entity)
    {
        base.AssertCompareToEntity(entity);
    }
}

/// <summary>
/// Factory that creates or reuses a surface object and applies its parameters.
/// </summary>
public class ScpSurfaceObjectFactory : ScpMBEntityFactory<ScpSurfaceObject, ScpSurfaceObjectFactoryParams, ScpSurfaceObjectKeyInfos>
{
    public ScpSurfaceObjectFactory(ScpSurfaceObjectFactoryParams factoryParams) : base(factoryParams)
    {      
    }

    protected override bool AreFactoryParamsValid()
    {
        if (!base.AreFactoryParamsValid()) { return false; }
        return true;
    }

    /// <summary>
    /// Border points are set before the base setup and the other surface properties after it.
    /// </summary>
    protected override void SetupEntityProperties()
    {
        createdEntity.SetBorderPoints(factoryParams.GetBorderPoints());

        base.SetupEntityProperties();

        createdEntity.SetIsDoubleSided(factoryParams.IsDoubleSided());
        createdEntity.SetTextureRotation(factoryParams.GetTextureRotation());
        createdEntity.SetShouldIntersectOuterSurface(factoryParams.ShouldIntersectOuterSurface());
        createdEntity.SetGenerationSeed(factoryParams.GetGenerationSeed());
        createdEntity.SetShouldGenerateMeshOnObject(factoryParams.ShouldGenerateMeshOnObject());
        createdEntity.SetSurfaceFillingParam(factoryParams.GetSurfaceFillingParam());
        createdEntity.SetTextureScaleModifier(factoryParams.GetTextureScaleModifier());
        createdEntity.SetShouldPlanGenerationOnInit(factoryParams.ShouldPlanGenerationOnInit());
        createdEntity.SetIsRectangleSurface(factoryParams.GetIsRectangleSurface());
    }

    protected override void InitializeEntity()
    {
        // Adds missing components before base initialization.
        createdEntity.AddMissingComponents();
        base.InitializeEntity();
    }

    protected override void CleanExistingEntity()
    {
        base.CleanExistingEntity();
    }
}

/// <summary>
/// Display settings for the surface gizmo: active and passive edge styles and the style of the
/// handle at each edge midpoint.
/// </summary>
[Serializable]
public class ScpSurfaceObjectVisualParams
{
    public ScpSegmentVisualParams segmentVisualParams;
    public ScpSegmentVisualParams segmentPassiveVisualParams;
    public ScpWorldPointVisualParams midHandleVisualParams;

    public ScpSurfaceObjectVisualParams(ScpSegmentVisualParams segmentVisualParams, ScpSegmentVisualParams segmentPassiveVisualParams, ScpWorldPointVisualParams midHandleVisualParams)
    {
        this.segmentVisualParams = segmentVisualParams;
        this.segmentPassiveVisualParams = segmentPassiveVisualParams;
        this.midHandleVisualParams = midHandleVisualParams;
    }
}

// Helper class to manage mid points
public class ScpMidHandle
{
    /// <summary>
    /// Pairs a midpoint handle's world point with the border segment it sits on.
    /// </summary>
    public ScpWorldPoint handleWP;
    public Scp3DSegment segment;

    public ScpMidHandle(ScpWorldPoint handleWP, Scp3DSegment segment)
    {
        this.handleWP = handleWP;
        this.segment = segment;
    }
}
