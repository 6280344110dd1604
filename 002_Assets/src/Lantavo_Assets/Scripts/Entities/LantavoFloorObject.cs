/*
 * Models a floor slab as a closed polygon of world points, with a thickness above the points
 * (positive) and below them (negative). The border points drive everything else. Each change to
 * them rebuilds the segment entities between neighbouring points, the link ports used for
 * snapping, and the child surface objects: one top face, one bottom face and one four-point side
 * face per edge. The vertices of those surfaces are computed from the points offset by the
 * thicknesses. Most setters store their value first and return before initialization, and
 * Initialize later consumes the stored values. Mesh building is requested through
 * PlanMeshGeneration, and GenerateSurfaceMeshes refreshes surface vertices before the base class
 * builds meshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AggroBird.StraightSkeleton;
using ByteCobra.Logging;
using UnityEngine;

public class ScpFloorObject : ScpMultiSurfaceMesh
{
    public const float MIN_FLOOR_THICKNESS = 0.0f;
    public const float MAX_FLOOR_THICKNESS = 5.0f;
    public const float DEFAULT_FLOOR_POSITIVE_THICKNESS = 0.01f;
    public const float DEFAULT_FLOOR_NEGATIVE_THICKNESS = 0.1f;

    /// <summary>
    /// Point and segment port names get "_" and the index appended, e.g. "floor_border_point_3", so
    /// port names stay unique per index; the two surface port names are used unchanged.
    /// </summary>
    public const string BORDER_POINT_PORT = "floor_border_point";
    public const string BORDER_SEGMENT_PORT = "floor_border_segment";
    public const string TOP_SURFACE_PORT = "floor_top_surface_port";
    public const string BOTTOM_SURFACE_PORT = "floor_bottom_surface_port";

    /// <summary>
    /// Every port is created with one of these group names, so ports of the same kind (points,
    /// segments, surfaces) are grouped together.
    /// </summary>
    public const string GROUP_BORDER_POINTS = "floor_border_points_group";
    public const string GROUP_BORDER_SEGMENTS = "floor_border_segments_group";
    public const string GROUP_SURFACES_PORTS = "floor_surfaces_group";
    
    /// <summary>
    /// Both thicknesses are distances from the border points, downward for negative and upward for
    /// positive. For example, negative 0.1 and positive 0.01 give a slab spanning y-0.1 to y+0.01
    /// at each point.
    /// </summary>
    private float negativeThickness = DEFAULT_FLOOR_NEGATIVE_THICKNESS;
    private float positiveThickness;
    /// <summary>
    /// Filling params for the three face groups. They are read when a surface is created lazily,
    /// and a null param is reported as ID -1 in GetKeyInfos.
    /// </summary>
    private ScpSurfaceFillingParam topSurfaceFillingParam;
    private ScpSurfaceFillingParam bottomSurfaceFillingParam;
    private ScpSurfaceFillingParam sideSurfaceFillingParam;

    /// <summary>
    /// Created on demand by the Update*Surface methods and set back to null by
    /// DeleteSurfaceObjects, so null means "not built yet".
    /// </summary>
    private ScpSurfaceObject topSurfaceObject;
    private ScpSurfaceObject bottomSurfaceObject;
    private List<ScpSurfaceObject> sideSurfaceObjects;

    /// <summary>
    /// Polygon order matters: segment i joins point i to point i+1 (wrapping to 0), and side
    /// surface i follows the same edge. SetupBorderPoints reorders this list to be clockwise around
    /// the up axis.
    /// </summary>
    private List<ScpWorldPoint> borderPoints;

    /// <summary>
    /// When at least two points exist, there is one segment per border point, and the last one
    /// closes the loop back to point 0.
    /// </summary>
    private List<Scp3DSegment> borderSegments;

    /// <summary>
    /// These modifiers reach the top and bottom surfaces only through the setters below;
    /// CreateSurfaceObject does not pass them.
    /// </summary>
    private float topTextureScaleModifier = 1.0f;
    private float bottomTextureScaleModifier = 1.0f;

    public Action onThicknessChanged;

    /// <summary>
    /// Inserted passes the index the new point now occupies; removed passes the index the point had
    /// before removal.
    /// </summary>
    public Action<int> onBorderPointInserted;
    public Action<int> onBorderPointRemoved;
    
    public override bool ShouldSupportUndoRedo()
    {
        return true;
    }

    public override void EntityEdited()
    {
        base.EntityEdited();
    }

    /// <summary>
    /// Builds a fresh list on each call, in the order top, bottom, sides, leaving out surfaces not
    /// yet created. It returns an empty list when none exist.
    /// </summary>
    public override List<ScpSurfaceObject> GetSurfaceObjects()
    {
        List<ScpSurfaceObject> allSurfaceObjects = new List<ScpSurfaceObject>();
        if (topSurfaceObject != null)
            allSurfaceObjects.Add(topSurfaceObject);
        if (bottomSurfaceObject != null)
            allSurfaceObjects.Add(bottomSurfaceObject);
        if (sideSurfaceObjects != null)
            allSurfaceObjects.AddRange(sideSurfaceObjects);

        return allSurfaceObjects;
    }

    public ScpSurfaceObject GetTopSurfaceObject()
    {
        return topSurfaceObject;
    }
    
    public ScpSurfaceObject GetBottomSurfaceObject()
    {
        return bottomSurfaceObject;
    }

    /// <summary>
    /// Returns the live list, so edits made through it bypass segment, port and mesh updates.
    /// </summary>
    public List<ScpWorldPoint> GetBorderPoints()
    {
        return borderPoints;
    }

    /// <summary>
    /// Existing ports are deleted first because their lookups are tied to point indices. A null
    /// argument becomes an empty list. Before initialization the points are only stored and
    /// Initialize sets them up later. At least three points are needed for a mesh, so two or fewer
    /// clear it. Ports are then rebuilt for the current building floor (nothing is built when there
    /// is none). Finally the gizmo is reinitialized so its handles match the new points.
    /// </summary>
    public void SetBorderPoints(List<ScpWorldPoint> newBorderPoints)
    {
        DeleteEntityLinkPorts();
        
        borderPoints = newBorderPoints ?? new List<ScpWorldPoint>();
        if (!HasBeenInitialized())
            return;
        SetupBorderPoints();

        if (borderPoints.Count > 2)
        {
            PlanMeshGeneration();
        }
        else
        {
            ClearMesh();
        }

        CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());
        
        ScpFloorObjectGizmo floorObjectGizmo = GetGizmo() as ScpFloorObjectGizmo;
        if (floorObjectGizmo != null)
            floorObjectGizmo.Initialize();
    }

    /// <summary>
    /// Appends without the clockwise reordering done in SetupBorderPoints. A point already in the
    /// list is ignored. Only a port for the new point at index Count-1 is added. With two or fewer
    /// points the mesh is left as it is rather than cleared.
    /// </summary>
    public void AddBorderPoint(ScpWorldPoint newBorderPoint)
    {
        // If the new border point is already considered a border, no need to re-add it
        if (borderPoints.Contains(newBorderPoint))
            return;

        // Add the new border
        borderPoints.Add(newBorderPoint);
        newBorderPoint.SetParentEntity(this);

        // All segments are rebuilt because appending changes the closing segment, which now runs
        // from the new last point back to point 0.
        InitializeBorderSegments();
        
        ScpBuildingFloor currentBuildingFloor = ScpLevelManager.GetCurrentBuildingFloor();
        if (currentBuildingFloor != null)
        {
            CreateBorderPointEntityLinkPort(borderPoints.Count - 1, currentBuildingFloor);
        }

        if (borderPoints.Count > 2)
        {
            PlanMeshGeneration();
        }

        onBorderPointInserted?.Invoke(borderPoints.Count - 1);
    }

    /// <summary>
    /// Same flow as AddBorderPoint, except for where the point goes and that no link port is added.
    /// List.Insert accepts indices from 0 to Count and throws for any other value.
    /// </summary>
    public void InsertBorderPointAt(ScpWorldPoint newBorderPoint, int index)
    {
        // If the new border point is already considered a border, no need to re-add it
        if (borderPoints.Contains(newBorderPoint))
            return;

        // Add the new border
        borderPoints.Insert(index, newBorderPoint);
        newBorderPoint.SetParentEntity(this);

        InitializeBorderSegments();
        
        if (borderPoints.Count > 2)
        {
            PlanMeshGeneration();
        }
        
        onBorderPointInserted?.Invoke(index);
    }

    /// <summary>
    /// The index is read before removal so the event can report where the point was. Ports are
    /// rebuilt in full because every later index shifts down by one. The removed point is neither
    /// deleted nor unparented here.
    /// </summary>
    public void RemoveBorderPoint(ScpWorldPoint borderPoint)
    {
        // If the border point is not part of the border, there is nothing to remove
        if (!borderPoints.Contains(borderPoint))
            return;

        int borderPointIndex = borderPoints.IndexOf(borderPoint);

        // Remove the border
        borderPoints.Remove(borderPoint);

        InitializeBorderSegments();
        
        if (borderPoints.Count > 2)
        {
            PlanMeshGeneration();
        }
        else
        {
            ClearMesh();
        }
        
        CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());
        
        onBorderPointRemoved?.Invoke(borderPointIndex);
    }
    
    /// <summary>
    /// Arithmetic mean of the points' world positions; for example, (0,0,0), (2,0,0) and (2,0,2)
    /// give (4/3, 0, 2/3). An empty list returns zero instead of dividing by zero.
    /// </summary>
    public Vector3 GetAverageBorderPointsWorldPosition()
    {
        if (borderPoints.Count == 0)
            return Vector3.zero;

        Vector3 averageBorderPointsWorldPosition = Vector3.zero;

        foreach (ScpWorldPoint borderPoint in borderPoints)
        {
            averageBorderPointsWorldPosition += borderPoint.GetWorldPosition();
        }

        averageBorderPointsWorldPosition /= borderPoints.Count;

        return averageBorderPointsWorldPosition;
    }
    
    public List<Vector3> GetBorderPointsWorldPositions()
    {
        List<Vector3> borderPointsWorldPositions = new List<Vector3>();

        foreach (ScpWorldPoint borderPoint in borderPoints)
        {
            borderPointsWorldPositions.Add(borderPoint.GetWorldPosition());
        }

        return borderPointsWorldPositions;
    }
    
    public List<Scp3DSegment> GetBorderSegments()
    {
        return borderSegments;
    }
    
    /// <summary>
    /// true selects the upward thickness, false the downward one.
    /// </summary>
    public float GetFloorThickness(bool isPositive)
    {
        return isPositive ? positiveThickness : negativeThickness;
    }
    
    public float GetPositiveThickness()
    {
        return positiveThickness;
    }

    /// <summary>
    /// Before initialization the value is only stored. Afterwards the entity is marked edited,
    /// withMoveEvent additionally calls InstantModify, and shouldNotify set to false suppresses
    /// onThicknessChanged.
    /// </summary>
    public void SetPositiveThickness(float newPositiveThickness, bool withMoveEvent = false, bool shouldNotify = true)
    {
        positiveThickness = newPositiveThickness;
        if (!HasBeenInitialized()) return;

        EntityEdited();
        if (withMoveEvent)
        {
            InstantModify();
        }
        
        if (shouldNotify)
            onThicknessChanged?.Invoke();
    }
    
    public float GetNegativeThickness()
    {
        return negativeThickness;
    }

    /// <summary>
    /// Mirrors SetPositiveThickness for the downward thickness.
    /// </summary>
    public void SetNegativeThickness(float newNegativeThickness, bool withMoveEvent = false, bool shouldNotify = true)
    {
        negativeThickness = newNegativeThickness;
        if (!HasBeenInitialized()) return;

        EntityEdited();
        if (withMoveEvent)
        {
            InstantModify();
        }
        
        if (shouldNotify)
            onThicknessChanged?.Invoke();
    }

    public ScpSurfaceFillingParam GetTopSurfaceFillingParam()
    {
        return topSurfaceFillingParam;
    }
    
    /// <summary>
    /// An existing top surface receives the param directly. If the surface is not created yet, the
    /// stored field is used when UpdateTopSurface creates it. A mesh rebuild is then planned.
    /// </summary>
    public void SetTopSurfaceFillingParam(ScpSurfaceFillingParam newSurfaceFillingParam)
    {
        topSurfaceFillingParam = newSurfaceFillingParam;
        if (!HasBeenInitialized()) return;

        if (topSurfaceObject != null)
            topSurfaceObject.SetSurfaceFillingParam(newSurfaceFillingParam);

        EntityEdited();
        
        PlanMeshGeneration();
    }
    
    public ScpSurfaceFillingParam GetBottomSurfaceFillingParam()
    {
        return bottomSurfaceFillingParam;
    }
    
    public void SetBottomSurfaceFillingParam(ScpSurfaceFillingParam newSurfaceFillingParam)
    {
        bottomSurfaceFillingParam = newSurfaceFillingParam;
        if (!HasBeenInitialized()) return;
        
        if (bottomSurfaceObject != null)
            bottomSurfaceObject.SetSurfaceFillingParam(newSurfaceFillingParam);

        EntityEdited();
        
        PlanMeshGeneration();
    }
    
    public ScpSurfaceFillingParam GetSideSurfaceFillingParam()
    {
        return sideSurfaceFillingParam;
    }
    
    /// <summary>
    /// Forwards the param to every current side surface. Unlike the top and bottom setters, it
    /// neither marks the entity edited nor plans a mesh rebuild.
    /// </summary>
    public void SetSideSurfaceFillingParam(ScpSurfaceFillingParam newSurfaceFillingParam)
    {
        sideSurfaceFillingParam = newSurfaceFillingParam;
        if (!HasBeenInitialized()) return;
        
        foreach (ScpSurfaceObject sideSurfaceObject in sideSurfaceObjects)
        {
            sideSurfaceObject.SetSurfaceFillingParam(newSurfaceFillingParam);
        }
    }
    
    public float GetTopTextureScaleModifier()
    {
        return topTextureScaleModifier;
    }
    
    /// <summary>
    /// Marks the entity edited before forwarding the value. No mesh rebuild is planned for a
    /// texture scale change.
    /// </summary>
    public void SetTopTextureScaleModifier(float newTopTextureScaleModifier)
    {
        topTextureScaleModifier = newTopTextureScaleModifier;
        if (!HasBeenInitialized()) return;
        
        EntityEdited();

        if (topSurfaceObject != null)
            topSurfaceObject.SetTextureScaleModifier(newTopTextureScaleModifier);
    }
    
    public float GetBottomTextureScaleModifier()
    {
        return bottomTextureScaleModifier;
    }
    
    public void SetBottomTextureScaleModifier(float newBottomTextureScaleModifier)
    {
        bottomTextureScaleModifier = newBottomTextureScaleModifier;
        if (!HasBeenInitialized()) return;
        
        EntityEdited();

        if (bottomSurfaceObject != null)
            bottomSurfaceObject.SetTextureScaleModifier(newBottomTextureScaleModifier);
    }
    
    public override ScpInspectorDescriptor GetInspectorDescriptor() => new ScpFloorInspectorDescriptor(this);
    public override EToolName GetToolName() => EToolName.FLOOR;
    private const string FLOOR_ICON_CLASS = "Icon_Floor";

    public override string GetHierarchyIconClassName()
    {
        return FLOOR_ICON_CLASS;
    }

    /// <summary>
    /// Builds a floor from default params, with an automatically assigned ID (-1) and registration
    /// enabled.
    /// </summary>
    public static ScpFloorObject CreateEmpty(IScpEntity parentEntity)
    {
        return Create(null, parentEntity, new ScpFloorObjectParams(), -1, true);
    }

    /// <summary>
    /// Each position becomes a new world point with no parent; SetupBorderPoints later makes this
    /// floor their parent. For example, three positions yield a triangular floor.
    /// </summary>
    public static ScpFloorObject CreateEmpty(IScpEntity parentEntity, params Vector3[] borderPointsPositions)
    {
        List<ScpWorldPoint> borderPoints = new List<ScpWorldPoint>();
        foreach (Vector3 borderPointPosition in borderPointsPositions)
        {
            ScpWorldPoint borderPoint = ScpWorldPoint.CreateWorld(null, borderPointPosition, parentEntity: null);
            borderPoints.Add(borderPoint);
        }
        
        ScpFloorObjectParams floorObjectParams = new ScpFloorObjectParams();
        floorObjectParams.borderPoints = borderPoints;
        
        return Create(null, parentEntity, floorObjectParams, -1, true);
    }

    /// <summary>
    /// Creation is delegated to the factory. existingFloorObject lets it reuse an entity rather
    /// than build a new one. buildingFloor is the parent cast with "as", so it is null when the
    /// parent is not a building floor. Border points are wrapped as optional points, and link ports
    /// are always requested.
    /// </summary>
    public static ScpFloorObject Create(ScpFloorObject existingFloorObject, IScpEntity parentEntity, ScpFloorObjectParams floorObjectParams, int entityID = -1, bool shouldRegisterEntity = true)
    {
        return new ScpFloorObjectFactory(new ScpFloorObjectFactoryParams
        {
            existingEntity = existingFloorObject,
            entityID = entityID,
            shouldRegisterEntity = shouldRegisterEntity,
            shouldCreateEntityLinkPorts = true,
            
            buildingFloor = parentEntity as ScpBuildingFloor,
            parentEntity = parentEntity,
            
            generationSeed = floorObjectParams.generationSeed,
            floorPoints = floorObjectParams.borderPoints.ConvertAll(p => new ScpOptionalWorldPoint(p)),
            positiveThickness = floorObjectParams.positiveThickness,
            negativeThickness = floorObjectParams.negativeThickness,
            topFillingParam = floorObjectParams.topSurfaceFillingParam,
            bottomFillingParam = floorObjectParams.bottomSurfaceFillingParam,
            sideFillingParam = floorObjectParams.sideSurfaceFillingParam,
        }).CreateEntity();
    }

    /// <summary>
    /// The side list must exist before SetBorderPoints, since an initialized floor may build
    /// surfaces from it. Fillings and thicknesses are assigned to the fields directly, so no events
    /// fire and no rebuild is planned. The base call comes last.
    /// </summary>
    protected void SetProperties(ScpFloorObjectParams floorObjectParams, IScpEntity parentEntity, string newEntityName = "")
    {
        if (sideSurfaceObjects == null)
            sideSurfaceObjects = new List<ScpSurfaceObject>();
        
        SetBorderPoints(floorObjectParams.borderPoints);
        topSurfaceFillingParam = floorObjectParams.topSurfaceFillingParam;
        bottomSurfaceFillingParam = floorObjectParams.bottomSurfaceFillingParam;
        sideSurfaceFillingParam = floorObjectParams.sideSurfaceFillingParam;
        positiveThickness = floorObjectParams.positiveThickness;
        negativeThickness = floorObjectParams.negativeThickness;

        base.SetProperties(floorObjectParams, parentEntity, newEntityName);
    }

    /// <summary>
    /// Points must be reordered and parented before segments and surfaces read them. Surfaces get
    /// their vertices before the mesh rebuild is planned, and the base initialization runs last.
    /// </summary>
    public override void Initialize()
    {
        SetupBorderPoints();
        InitializeBorderSegments();
        UpdateAllSurfaces();
        PlanMeshGeneration();

        base.Initialize();
    }

    /// <summary>
    /// Any border point moving marks the floor as edited.
    /// </summary>
    public override void BindListeners()
    {
        base.BindListeners();
        
        // Listening to border points changes
        foreach (ScpWorldPoint borderPoint in borderPoints)
        {
            borderPoint.onPositionChanged += EntityEdited;
        }
    }

    /// <summary>
    /// Handlers are removed only from the points currently in the list, so the list should be the
    /// same one that was bound.
    /// </summary>
    public override void UnbindListeners()
    {
        base.UnbindListeners();
        
        // Stop listening to border points changes
        foreach (ScpWorldPoint borderPoint in borderPoints)
        {
            borderPoint.onPositionChanged -= EntityEdited;
        }
    }

    /// <summary>
    /// Unregisters from the current building floor, which may differ from the parent entity. It
    /// then deletes the border points (null entries are skipped), then the surfaces, then calls the
    /// base delete.
    /// </summary>
    public override void Delete()
    {
        // Removing this floor object from the level
        ScpBuildingFloor currentBuildingFloor = ScpLevelManager.GetCurrentBuildingFloor();
        currentBuildingFloor?.UnregisterFloorObject(this);

        // Delete border points
        foreach (ScpWorldPoint borderPoint in borderPoints)
        {
            borderPoint?.Delete();
        }

        DeleteSurfaceObjects();
        
        base.Delete();
    }

    /// <summary>
    /// Fields are reset to null so the next UpdateAllSurfaces recreates every surface from scratch.
    /// </summary>
    private void DeleteSurfaceObjects()
    {
        if (topSurfaceObject != null)
            topSurfaceObject.Delete();
        if (bottomSurfaceObject != null)
            bottomSurfaceObject.Delete();
        if (sideSurfaceObjects != null)
        {
            foreach (ScpSurfaceObject sideSurfaceObject in sideSurfaceObjects)
            {
                sideSurfaceObject.Delete();
            }
        }

        topSurfaceObject = null;
        bottomSurfaceObject = null;
        sideSurfaceObjects = null;
    }

    /// <summary>
    /// Points are reversed when not clockwise around up, which gives the top surface a consistent
    /// winding; GetSurfacePointsWorldPositions reverses the bottom list again. Segments are rebuilt
    /// afterwards because they depend on point order.
    /// </summary>
    private void SetupBorderPoints()
    {
        if (borderPoints == null) return;

        if (!GeometryHelper.IsWPPolygonClockwise(borderPoints, Vector3.up))
        {
            borderPoints.Reverse();
        }

        foreach (ScpWorldPoint borderPoint in borderPoints)
        {
            borderPoint.SetParentEntity(this);
        }

        InitializeBorderSegments();
    }

    /// <summary>
    /// The surface starts with no points and gets its vertices later through
    /// UpdateBorderPointsWorldPositions. It shares the floor's generation seed and is named after
    /// the floor with "_surfaceObject" appended. Every caller in this class passes shouldIntersect
    /// as false.
    /// </summary>
    protected ScpSurfaceObject CreateSurfaceObject(ScpSurfaceFillingParam surfaceFillingParam, bool shouldIntersect = true)
    {
        ScpSurfaceObjectParams surfaceObjectParams = new ScpSurfaceObjectParams(new List<ScpWorldPoint>(), GetGenerationSeed(), false, 0,
            surfaceFillingParam, false);
        ScpSurfaceObject surfaceObject = ScpSurfaceObject.Create(null, this, surfaceObjectParams, entityID: -1, shouldRegisterEntity: true);
        surfaceObject.SetEntityName(GetEntityName() + "_surfaceObject");

        surfaceObject.shouldIntersectOuterSurface = shouldIntersect;

        return surfaceObject;
    }
    
    /// <summary>
    /// Surface vertices are refreshed from the current points and thicknesses before the base class
    /// builds meshes from them.
    /// </summary>
    protected override void GenerateSurfaceMeshes()
    {
        UpdateAllSurfaces();
        base.GenerateSurfaceMeshes();
    }

    /// <summary>
    /// Outside the PLAYING state nothing happens, so surfaces are neither created nor moved in
    /// other states.
    /// </summary>
    public void UpdateAllSurfaces()
    {
        if (ScpStateManager.GetGameState() != EGameState.PLAYING)
            return;
        UpdateTopSurface();
        UpdateBottomSurface();
        UpdateSideSurfaces();
    }

    /// <summary>
    /// Only vertex positions are pushed here, with regeneration off; mesh building is left to the
    /// generation path that called this.
    /// </summary>
    private void UpdateTopSurface()
    {
        if (topSurfaceObject == null)
        {
            topSurfaceObject = CreateSurfaceObject(topSurfaceFillingParam, shouldIntersect: false);
        }

        List<Vector3> topSurfacePointsWorldPositions = GetSurfacePointsWorldPositions(true);
        topSurfaceObject.UpdateBorderPointsWorldPositions(topSurfacePointsWorldPositions, shouldRegenerateSurface: false);
    }

    private void UpdateBottomSurface()
    {
        if (bottomSurfaceObject == null)
        {
            bottomSurfaceObject = CreateSurfaceObject(bottomSurfaceFillingParam, shouldIntersect: false);
        }

        List<Vector3> bottomSurfacePointsWorldPositions = GetSurfacePointsWorldPositions(false);
        bottomSurfaceObject.UpdateBorderPointsWorldPositions(bottomSurfacePointsWorldPositions, shouldRegenerateSurface: false);
    }

    /// <summary>
    /// Each point is shifted vertically by the thickness, and consecutive near-duplicates are
    /// skipped. Because the comparison starts from the last point, a loop closed with a repeated
    /// point (A, B, C, A) keeps B, C, A, which gives three vertices. If every point is equal, the
    /// result is empty. With positive thickness 0.01, point (1,0,2) maps to (1,0.01,2) on top; with
    /// negative thickness 0.1, it maps to (1,-0.1,2) on the bottom.
    /// </summary>
    private List<Vector3> GetSurfacePointsWorldPositions(bool isTopSurface)
    {
        if (borderPoints.Count <= 0) // Points are not set, the mesh cannot be generated
            return new List<Vector3>();
        
        Vector3 sideTop = isTopSurface ? Vector3.up * positiveThickness : Vector3.down * negativeThickness;
        Vector3 lastPointWorldPosition = borderPoints.Last().GetWorldPosition();

        List<Vector3> surfacePointsWorldPositions = new List<Vector3>();
        foreach (ScpWorldPoint borderPoint in borderPoints)
        {
            Vector3 borderPointWorldPosition = borderPoint.GetWorldPosition();
            if (!borderPointWorldPosition.AlmostEqual(lastPointWorldPosition))
            {
                surfacePointsWorldPositions.Add(borderPointWorldPosition + sideTop);
                lastPointWorldPosition = borderPointWorldPosition;
            }
        }
        
        // The bottom list runs in the opposite direction to the top.
        if (!isTopSurface)
        {
            surfacePointsWorldPositions.Reverse();
        }

        return surfacePointsWorldPositions;
    }

    /// <summary>
    /// One side surface per edge, including the closing edge. Surfaces are resized to match, then
    /// each is given its four corner points.
    /// </summary>
    private void UpdateSideSurfaces()
    {
        if (sideSurfaceObjects == null)
            sideSurfaceObjects = new List<ScpSurfaceObject>();
        
        List<(Vector3, Vector3)> borderPointsWorldEdges = GetBorderPointsWorldEdges();
        int sideSurfacesCount = borderPointsWorldEdges.Count;
        AdaptSideSurfacesCount(sideSurfacesCount);

        for (int i = 0; i < sideSurfacesCount; i++)
        {
            (Vector3 startPoint, Vector3 endPoint) = borderPointsWorldEdges[i];
            List<Vector3> surfacePointsWorldPositions = GetSideSurfacePointsWorldPositions(startPoint, endPoint);
            
            sideSurfaceObjects[i].UpdateBorderPointsWorldPositions(surfacePointsWorldPositions, shouldRegenerateSurface: false);
        }
    }

    /// <summary>
    /// Corners are ordered bottom-start, bottom-end, top-end, top-start. For example, start
    /// (0,0,0), end (2,0,0), negative 0.1 and positive 0.01 give (0,-0.1,0), (2,-0.1,0), (2,0.01,0)
    /// and (0,0.01,0).
    /// </summary>
    private List<Vector3> GetSideSurfacePointsWorldPositions(Vector3 startPoint, Vector3 endPoint)
    {
        List<Vector3> surfacePointsWorldPositions = new List<Vector3>();
        surfacePointsWorldPositions.Add(startPoint - Vector3.up * negativeThickness);
        surfacePointsWorldPositions.Add(endPoint - Vector3.up * negativeThickness);
        surfacePointsWorldPositions.Add(endPoint + Vector3.up * positiveThickness);
        surfacePointsWorldPositions.Add(startPoint + Vector3.up * positiveThickness);
        
        return surfacePointsWorldPositions;
    }

    /// <summary>
    /// Edge i runs from point i to point i+1, and the modulo adds the closing edge. A single point
    /// yields one zero-length edge, and no points yield none. Unlike the top and bottom faces,
    /// duplicate points are not skipped here.
    /// </summary>
    private List<(Vector3, Vector3)> GetBorderPointsWorldEdges()
    {
        List<(Vector3, Vector3)> borderPointsWorldEdges = new List<(Vector3, Vector3)>();

        int count = borderPoints.Count;
        for (int i = 0; i < count; i++)
        {
            Vector3 startBorderPointWorld = borderPoints[i].GetWorldPosition();
            Vector3 endBorderPointWorld = borderPoints[(i + 1) % count].GetWorldPosition();

            borderPointsWorldEdges.Add((startBorderPointWorld, endBorderPointWorld));
        }

        return borderPointsWorldEdges;
    }

    /// <summary>
    /// Existing side surfaces are kept, so only the tail grows or shrinks. Missing ones are created
    /// with the current side param, and extras are removed from the end and deleted.
    /// </summary>
    private void AdaptSideSurfacesCount(int desiredCount)
    {
        int sideSurfaceObjectsCount = this.sideSurfaceObjects.Count;
        
        if (sideSurfaceObjectsCount == desiredCount)
            return;
        
        // Create missing side surface objects
        if (sideSurfaceObjectsCount < desiredCount)
        {
            for (int i = sideSurfaceObjectsCount; i < desiredCount; i++)
            {
                ScpSurfaceObject sideSurfaceObject = CreateSurfaceObject(sideSurfaceFillingParam, shouldIntersect: false);
                this.sideSurfaceObjects.Add(sideSurfaceObject);
            }
            
            return;
        }
        
        // Remove useless side surface objects
        for (int i = sideSurfaceObjectsCount - 1; i >= desiredCount; i--)
        {
            ScpSurfaceObject sideSurfaceObject = this.sideSurfaceObjects[i];
            
            this.sideSurfaceObjects.Remove(sideSurfaceObject);
            
            sideSurfaceObject.Delete();
        }
    }

    /// <summary>
    /// All existing segments are deleted first, so AdaptBorderSegmentsCount always starts from zero
    /// here. With fewer than two points the list stays empty, or null if it was never created. Two
    /// points produce two segments, A→B and B→A.
    /// </summary>
    private void InitializeBorderSegments()
    {
        ClearBorderSegments();

        if (borderPoints == null || borderPoints.Count < 2)
            return;
        
        if (borderSegments == null)
            borderSegments = new List<Scp3DSegment>();
        
        UpdateBorderSegments();
    }

    private void UpdateBorderSegments()
    {
        if (borderPoints == null)
            return;

        AdaptBorderSegmentsCount(borderPoints.Count);
        UpdateAllBorderSegmentsPointAttributions();
    }

    /// <summary>
    /// Grows or shrinks the tail to desiredCount, deleting every segment it removes.
    /// </summary>
    private void AdaptBorderSegmentsCount(int desiredCount)
    {
        int borderSegmentsCount = borderSegments.Count;
        
        if (borderSegmentsCount == desiredCount)
            return;
        
        // Create missing border segments
        if (borderSegmentsCount < desiredCount)
        {
            for (int i = borderSegmentsCount; i < desiredCount; i++)
            {
                Scp3DSegment newBorderSegment = CreateBorderSegment(i);
                
                borderSegments.Add(newBorderSegment);
            }
            
            return;
        }
        
        // Remove useless border segments
        for (int i = borderSegmentsCount - 1; i >= desiredCount; i--)
        {
            Scp3DSegment existingBorderSegment = borderSegments[i];
            
            borderSegments.Remove(existingBorderSegment);
            
            existingBorderSegment.Delete();
        }
    }

    /// <summary>
    /// The segment does not take control of its points (hasControlOverPoints false), which matches
    /// shouldDeleteOldPoint being false when they are reassigned. The index in its name is its
    /// position at creation time.
    /// </summary>
    private Scp3DSegment CreateBorderSegment(int borderSegmentIndex)
    {
        ScpWorldPoint borderPointA = borderPoints[borderSegmentIndex];
        ScpWorldPoint borderPointB = borderPoints[(borderSegmentIndex + 1) % borderPoints.Count];

        return new Scp3DSegmentFactory(new Scp3DSegmentFactoryParams
        {
            parentEntity = this,
            entityName = GetEntityName() + "_border_segment_" + borderSegmentIndex,
            hasControlOverPoints = false,
            pointA = new ScpOptionalWorldPoint(borderPointA),
            pointB = new ScpOptionalWorldPoint(borderPointB),
        }).CreateEntity();
    }

    /// <summary>
    /// Reassigns both endpoints of every segment from the current point order.
    /// </summary>
    private void UpdateAllBorderSegmentsPointAttributions()
    {
        if (borderSegments == null || borderPoints == null)
            return;
        
        for (int i = 0; i < borderSegments.Count; i++)
        {
            UpdateBorderSegmentsPointAttributions(i);
        }
    }

    /// <summary>
    /// The index is checked against the segment list only; it relies on there being at least as
    /// many border points as segments.
    /// </summary>
    private void UpdateBorderSegmentsPointAttributions(int borderSegmentIndex)
    {
        if (borderSegments == null || borderSegments.Count <= borderSegmentIndex)
            return;
        
        Scp3DSegment borderSegment = borderSegments[borderSegmentIndex];
        if (borderSegment == null) 
            return;

        ScpWorldPoint borderPointA = borderPoints[borderSegmentIndex];
        ScpWorldPoint borderPointB = borderPoints[(borderSegmentIndex + 1) % borderPoints.Count];

        borderSegment.SetPointA(borderPointA, shouldDeleteOldPoint: false);
        borderSegment.SetPointB(borderPointB, shouldDeleteOldPoint: false);
    }

    /// <summary>
    /// Deletes every segment but keeps the list instance, so later code can refill it.
    /// </summary>
    private void ClearBorderSegments()
    {
        if (borderSegments == null)
            return;
        
        foreach (Scp3DSegment borderSegment in borderSegments)
        {
            borderSegment.Delete();
        }
        
        borderSegments.Clear();
    }

    /// <summary>
    /// The existing gizmo is passed in so Create can reuse it. The result is stored with SetGizmo,
    /// which is what SetBorderPoints later reinitializes.
    /// </summary>
    public ScpFloorObjectGizmo InitializeGizmo(ScpFloorObjectTool floorObjectTool, EGizmoMode gizmoMode, ScpFloorObjectVisualParams visualParams, List<ScpPositionConstraint> positionConstraints, ScpSnappingSettings handleSnappingSettings)
    {
        ScpFloorObjectGizmo tempGizmo = ScpFloorObjectGizmo.Create(GetGizmo() as ScpFloorObjectGizmo, floorObjectTool, transform, this, gizmoMode, visualParams, positionConstraints, handleSnappingSettings);
        
        SetGizmo(tempGizmo);

        return tempGizmo;
    }

    public override void OnSelected()
    {
        base.OnSelected();
    }

    public override void OnUnselected()
    {
        base.OnUnselected();
    }

    /// <summary>
    /// Entries are cast with "as", so a point returning some other key-info type leaves a null
    /// slot.
    /// </summary>
    private ScpWorldPointKeyInfos[] GetBorderPointsKeyInfos()
    {
        ScpWorldPointKeyInfos[] borderPointsKeyInfos = new ScpWorldPointKeyInfos[borderPoints.Count];
        
        for (int i = 0; i < borderPoints.Count; i++)
        {
            borderPointsKeyInfos[i] = borderPoints[i].GetKeyInfos() as ScpWorldPointKeyInfos;
        }

        return borderPointsKeyInfos;
    }

    /// <summary>
    /// Captures IDs, point key infos, filling param IDs (-1 when a param is null), both thicknesses
    /// and the generation seed.
    /// </summary>
    public override ScpEntityKeyInfos GetKeyInfos()
    {
        int parentEntityID = GetParentEntityID();
        ScpWorldPointKeyInfos[] borderPointsKeyInfos = GetBorderPointsKeyInfos();
        int topFillingParamID = topSurfaceFillingParam != null ? topSurfaceFillingParam.GetElementID() : -1;
        int bottomFillingParamID = bottomSurfaceFillingParam != null ? bottomSurfaceFillingParam.GetElementID() : -1;
        int sideFillingParamID = sideSurfaceFillingParam != null ? sideSurfaceFillingParam.GetElementID() : -1;

        return new ScpFloorObjectKeyInfos(GetEntityID(), parentEntityID, borderPointsKeyInfos, topFillingParamID,
            bottomFillingParamID, sideFillingParamID, GetPositiveThickness(), GetNegativeThickness(), GetGenerationSeed());
    }

    public override string GetDefaultEntityName()
    {
        // No separator is inserted, so ID 12 gives "Floor Object12".
        return "Floor Object" + GetEntityID();
    }

    /// <summary>
    /// Does nothing without a building floor or a point list. Otherwise it replaces all ports: one
    /// per point, one per segment index (skipped when that segment does not exist, e.g. with fewer
    /// than two points), and one each for the top and bottom surfaces. The surfaces are passed as
    /// getter method groups, so a port finds the current surface even after it is recreated.
    /// </summary>
    public override void CreateEntityLinkPorts(ScpBuildingFloor buildingFloor)
    {
        if (buildingFloor == null || borderPoints == null)
            return;

        DeleteEntityLinkPorts();

        for (int i = 0; i < borderPoints.Count; i++)
        {
            CreateBorderPointEntityLinkPort(i, buildingFloor);
        }

        for (int i = 0; i < borderPoints.Count; i++)
        {
            CreateBorderSegmentEntityLinkPort(i, buildingFloor);
        }

        CreateSurfaceEntityLinkPort(GetTopSurfaceObject, TOP_SURFACE_PORT, buildingFloor);
        CreateSurfaceEntityLinkPort(GetBottomSurfaceObject, BOTTOM_SURFACE_PORT, buildingFloor);

        base.CreateEntityLinkPorts(buildingFloor);
    }
    
    private void CreateBorderPointEntityLinkPort(int borderPointIndex, ScpBuildingFloor buildingFloor)
    {
        if (entityLinksPorts == null)
            entityLinksPorts = new List<ScpEntityLinkPort>();

        // The lambdas capture the index, not the point, so the port resolves whatever point sits
        // at that index each time it is used.
        ScpEntityLinkPort borderPointPort = new ScpPositionLinkPort(BORDER_POINT_PORT + "_" + borderPointIndex, this, () => GetBorderPoints()[borderPointIndex],
            new ScpWorldPointSnapHandler(() => GetBorderPoints()[borderPointIndex]), buildingFloor, GROUP_BORDER_POINTS);
        borderPointPort.Initialize();

        entityLinksPorts.Add(borderPointPort);
    }
    
    private void CreateBorderSegmentEntityLinkPort(int borderSegmentIndex, ScpBuildingFloor buildingFloor)
    {
        if (borderSegments == null || borderSegments.Count <= borderSegmentIndex)
            return;
        
        if (entityLinksPorts == null)
            entityLinksPorts = new List<ScpEntityLinkPort>();

        // As with point ports, the segment is looked up by index each time the port is used.
        ScpEntityLinkPort borderPointPort = new ScpPositionLinkPort(BORDER_SEGMENT_PORT + "_" + borderSegmentIndex, this, () => GetBorderSegments()[borderSegmentIndex],
            new ScpSegmentSnapHandler(() => GetBorderSegments()[borderSegmentIndex]), buildingFloor, GROUP_BORDER_SEGMENTS);
        borderPointPort.Initialize();

        entityLinksPorts.Add(borderPointPort);
    }
    
    private void CreateSurfaceEntityLinkPort(ScpSurfaceObjectSnapHandler.GetSurfaceObjectDelegate getSurfaceObjectDelegate, string borderSurfacePortName, ScpBuildingFloor buildingFloor)
    {
        if (entityLinksPorts == null)
            entityLinksPorts = new List<ScpEntityLinkPort>();

        ScpEntityLinkPort surfacePort = new ScpPositionLinkPort(borderSurfacePortName, this, () => getSurfaceObjectDelegate(),
            new ScpSurfaceObjectSnapHandler(getSurfaceObjectDelegate), buildingFloor, GROUP_SURFACES_PORTS);
        surfacePort.Initialize();

        entityLinksPorts.Add(surfacePort);
    }

    public override int GetModificationTreePriority()
    {
        return 2;
    }

    /// <summary>
    /// Border points are reported as entities this floor depends on, alongside those from the base
    /// class.
    /// </summary>
    public override List<IScpEntity> GetChildrenEntitiesFromWhichThisDepends()
    {
        List<IScpEntity> childrenEntities = base.GetChildrenEntitiesFromWhichThisDepends();
        
        // Add border points
        childrenEntities.AddRange(GetBorderPoints());
        
        return childrenEntities;
    }

    /// <summary>
    /// Surfaces and border segments are added as entities affected when this floor is modified.
    /// </summary>
    public override List<IScpEntity> GetModificationDependantEntities()
    {
        List<IScpEntity> subSurfaceObjects = base.GetModificationDependantEntities();
        
        // Add sub surfaces
        if (GetSurfaceObjects() != null)
            subSurfaceObjects.AddRange(GetSurfaceObjects());
        
        // Add border segments
        if (GetBorderSegments() != null)
            subSurfaceObjects.AddRange(GetBorderSegments());
        
        return subSurfaceObjects;
    }
    
    /// <summary>
    /// Surface vertices are refreshed before the base class propagates the modification.
    /// </summary>
    public override void OnUpdateModification(IScpEntity sourceEntity)
    {
        UpdateAllSurfaces();
        
        base.OnUpdateModification(sourceEntity);
    }
    
    public override void OnInstantModification(IScpEntity sourceEntity)
    {
        UpdateAllSurfaces();
        
        base.OnInstantModification(sourceEntity);
    }

    /// <summary>
    /// Once modification ends, the material on the floor's own game object is updated from the top
    /// filling param, after the base handling has run.
    /// </summary>
    public override void OnEndModification(IScpEntity sourceEntity)
    {
        base.OnEndModification(sourceEntity);

        TileMeshBuilder.GetRef().UpdateMaterialOnGameObject(gameObject, GetTopSurfaceFillingParam());
    }
}
