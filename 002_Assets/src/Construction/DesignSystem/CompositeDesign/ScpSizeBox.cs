/*
 * Holds an oriented box entity whose transform gives the centre and orientation, with corner
 * points, edges and an origin point placed in its local frame. `Create` builds factory params, and
 * the factory stores size and origin with `SetProperties`, parents the box, then moves it onto its
 * world centre. `Initialize` creates the points once and positions them from the stored size and
 * origin. Later size or origin changes reposition them at once, and a transform change only
 * notifies them, because their local positions do not change. `GetKeyInfos` saves the local size
 * and origin but not the world centre.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An oriented box: its transform gives the center and the orientation, its local size the extent along each local axis.
/// Its eight corners (composite anchors), twelve edges (composite segments) and origin anchor are points in its local
/// coordinates, so they follow the box. Root of a composite design, and the box shown around openings, props and spawners.
/// </summary>
public class ScpSizeBox : ScpMBEntity
{
    //-------------- CONSTANTS --------------
    public const string ANCHOR_POINT_PORT = "sizebox_anchor_point";
    /// <summary>
    /// Each port name gets "_" and an index, e.g. "sizebox_anchor_point_0" to "_7" for the corners
    /// and "sizebox_segment_0" to "_11" for the edges.
    /// </summary>
    public const string SEGMENT_PORT = "sizebox_segment";
    public const string ANCHOR_POINTS_GROUP = "sizebox_anchor_points_group";
    public const string SEGMENTS_GROUP = "sizebox_segments_group";

    // Corners, in the order of ScpSizeBoxGizmo's faces table: top then bottom, each from left-backward turning
    // through right-backward, right-forward and left-forward (right = +x, top = +y, forward = +z)
    private static readonly ScpCompositeAnchorCoords[] COMPOSITE_ANCHORS_COORDS = new ScpCompositeAnchorCoords[]
    {
        new ScpCompositeAnchorCoords(false, true, false),
        new ScpCompositeAnchorCoords(true, true, false),
        new ScpCompositeAnchorCoords(true, true, true),
        new ScpCompositeAnchorCoords(false, true, true),
        new ScpCompositeAnchorCoords(false, false, false),
        new ScpCompositeAnchorCoords(true, false, false),
        new ScpCompositeAnchorCoords(true, false, true),
        new ScpCompositeAnchorCoords(false, false, true)
    };

    // Corners joined by each edge, in the order of ScpSizeBoxGizmo's faces table
    private static readonly int[][] COMPOSITE_SEGMENTS_ANCHORS = new int[][]
    {
        new int[] { 0, 1 }, new int[] { 1, 2 }, new int[] { 2, 3 }, new int[] { 3, 0 },
        new int[] { 4, 5 }, new int[] { 5, 6 }, new int[] { 6, 7 }, new int[] { 7, 4 },
        new int[] { 4, 0 }, new int[] { 5, 1 }, new int[] { 7, 3 }, new int[] { 6, 2 }
    };

    //-------------- PROPERTIES --------------
    private Vector3 currentLocalSize = Vector3.one;
    // Box center relative to the origin anchor, in local coordinates
    private Vector3 originRelativeCoords = Vector3.zero;

    /// <summary>
    /// Sits at `-originRelativeCoords` in local space, e.g. size (2, 1, 2) with
    /// `originRelativeCoords` (0, 0.5, 0) puts it at (0, -0.5, 0), the centre of the bottom face.
    /// </summary>
    private ScpWorldPoint originAnchorPoint;
    /// <summary>
    /// Null until `CreateCompositeAnchors` runs from `Initialize`, which is why most methods below
    /// check it before use.
    /// </summary>
    private ScpWorldPoint[] compositeAnchors;
    private Scp3DSegment[] compositeSegments;

    //-------------- GETTERS/SETTERS --------------
    public Vector3 GetCurrentLocalSize() { return currentLocalSize; }
    /// <summary>
    /// Local units; the corners move right away, but only once the anchors exist.
    /// </summary>
    public void SetCurrentLocalSize(Vector3 newLocalSize)
    {
        currentLocalSize = newLocalSize;
        UpdateAnchorsPositions();
    }

    /// <summary>
    /// Scaled axis by axis, e.g. local (2, 1, 2) under lossyScale (0.5, 1, 2) gives (1, 1, 4).
    /// </summary>
    public Vector3 GetCurrentWorldSize() { return Vector3.Scale(currentLocalSize, transform.lossyScale); }
    /// <summary>
    /// The reverse of `GetCurrentWorldSize`: world (1, 1, 4) under lossyScale (0.5, 1, 2) gives
    /// local (2, 1, 2).
    /// </summary>
    public void SetCurrentWorldSize(Vector3 newWorldSize)
    {
        Vector3 worldScale = transform.lossyScale;
        SetCurrentLocalSize(new Vector3(newWorldSize.x / worldScale.x, newWorldSize.y / worldScale.y, newWorldSize.z / worldScale.z));
    }

    /// <summary>
    /// The box is centred on its transform position, not on the origin anchor.
    /// </summary>
    public Vector3 GetBoxWorldCenter() { return transform.position; }
    public void SetCurrentWorldCenter(Vector3 newWorldCenter) { SetWorldPosition(newWorldCenter); }

    public void SetCurrentWorldRotation(Quaternion newWorldRotation) { SetWorldRotation(newWorldRotation); }

    public void SetCurrentRelativeOriginCoords(Vector3 newOriginRelativeCoords)
    {
        originRelativeCoords = newOriginRelativeCoords;
        UpdateAnchorsPositions();
    }

    public ScpWorldPoint GetOriginAnchorPoint() { return originAnchorPoint; }
    public ScpWorldPoint[] GetCompositeAnchors() { return compositeAnchors; }
    public Scp3DSegment[] GetCompositeSegments() { return compositeSegments; }

    public ScpSizeBoxGizmo GetSizeBoxGizmo() { return GetGizmo<ScpSizeBoxGizmo>(); }

    //-------------- FACTORY --------------
    public static ScpSizeBox Create(ScpSizeBox existingSizeBox, ScpMBEntity parentEntity, Vector3 worldCenter, Vector3 localSize, ScpSizeBoxKeyInfos keyInfos, bool shouldRegisterEntity)
    {
        return Create(existingSizeBox, parentEntity, worldCenter, localSize, keyInfos.GetOriginRelativeCoords(), shouldRegisterEntity, keyInfos.GetEntityID());
    }

    public static ScpSizeBox Create(ScpSizeBox existingSizeBox, ScpMBEntity parentEntity, Vector3 worldCenter, Vector3 localSize, Vector3 originRelativeCoords = default, bool shouldRegisterEntity = false, int entityID = -1)
    {
        ScpSizeBoxFactoryParams factoryParams = new ScpSizeBoxFactoryParams()
        {
            existingEntity = existingSizeBox,
            entityID = entityID,
            shouldRegisterEntity = shouldRegisterEntity,
            parentEntity = parentEntity,
            worldCenter = worldCenter,
            localSize = localSize,
            originRelativeCoords = originRelativeCoords
        };

        return new ScpSizeBoxFactory(factoryParams).CreateEntity();
    }

    /// <summary>
    /// Only stores the values without moving any point, since the factory calls it before
    /// `Initialize` has created them; `Initialize` then positions them.
    /// </summary>
    public void SetProperties(Vector3 newLocalSize, Vector3 newOriginRelativeCoords)
    {
        currentLocalSize = newLocalSize;
        originRelativeCoords = newOriginRelativeCoords;
    }

    //-------------- INITIALIZATION --------------
    public override void Initialize()
    {
        // A box initialized again keeps its points and only repositions them.
        if (compositeAnchors == null)
        {
            CreateCompositeAnchors();
        }
        UpdateAnchorsPositions();

        base.Initialize();
    }

    private void CreateCompositeAnchors()
    {
        ScpWorldPoint newOriginAnchorPoint = ScpWorldPoint.CreateEmpty(this, this);

        ScpWorldPoint[] newCompositeAnchors = new ScpWorldPoint[COMPOSITE_ANCHORS_COORDS.Length];
        for (int i = 0; i < newCompositeAnchors.Length; i++)
        {
            newCompositeAnchors[i] = ScpWorldPoint.CreateEmpty(this, this);
        }

        Scp3DSegment[] newCompositeSegments = new Scp3DSegment[COMPOSITE_SEGMENTS_ANCHORS.Length];
        for (int i = 0; i < newCompositeSegments.Length; i++)
        {
            // Segments 0-3 join the top corners, 4-7 the bottom ones and 8-11 are the vertical
            // edges, e.g. segment 8 joins corner 4 (bottom left-backward) to corner 0 (top
            // left-backward).
            newCompositeSegments[i] = Scp3DSegment.Create(null, newCompositeAnchors[COMPOSITE_SEGMENTS_ANCHORS[i][0]], newCompositeAnchors[COMPOSITE_SEGMENTS_ANCHORS[i][1]], this, false);
        }

        originAnchorPoint = newOriginAnchorPoint;
        compositeAnchors = newCompositeAnchors;
        compositeSegments = newCompositeSegments;
    }

    public override void BindListeners()
    {
        base.BindListeners();
        // Paired with the removal in `UnbindListeners`.
        onTransformChanged += OnBoxTransformChanged;
    }

    public override void UnbindListeners()
    {
        base.UnbindListeners();
        onTransformChanged -= OnBoxTransformChanged;
    }

    public override void Delete()
    {
        // Edges go before the corners they join, then the origin point, then the box itself; the
        // null checks let a box that was never initialized be deleted.
        if (compositeSegments != null)
        {
            foreach (Scp3DSegment compositeSegment in compositeSegments)
            {
                compositeSegment.Delete();
            }
        }
        if (compositeAnchors != null)
        {
            foreach (ScpWorldPoint compositeAnchor in compositeAnchors)
            {
                compositeAnchor.Delete();
            }
        }
        originAnchorPoint?.Delete();

        base.Delete();
    }

    //-------------- ANCHORS --------------
    private void UpdateAnchorsPositions()
    {
        if (compositeAnchors == null)
        {
            return;
        }

        for (int i = 0; i < compositeAnchors.Length; i++)
        {
            // Corner i takes the side of each axis from row i of the coords table.
            compositeAnchors[i].SetLocalPosition(GetAnchorLocalPosition(COMPOSITE_ANCHORS_COORDS[i]));
        }
        originAnchorPoint.SetLocalPosition(-originRelativeCoords);
    }

    private Vector3 GetAnchorLocalPosition(ScpCompositeAnchorCoords anchorCoords)
    {
        Vector3 anchorLocalPosition = Vector3.zero;
        // Each axis gets plus or minus half the size, e.g. size (2, 1, 4) with coords (true,
        // false, true) gives (1, -0.5, 2).
        for (int axisIndex = 0; axisIndex < 3; axisIndex++)
        {
            anchorLocalPosition[axisIndex] = currentLocalSize[axisIndex] * (anchorCoords.GetValueFromAxisIndex(axisIndex) ? 0.5f : -0.5f);
        }
        return anchorLocalPosition;
    }

    // The points keep their local positions: tell their listeners that their world positions changed
    private void OnBoxTransformChanged()
    {
        // The origin is notified before the null check on the corners.
        originAnchorPoint?.OnParentTransformChanged();
        if (compositeAnchors == null)
        {
            return;
        }
        foreach (ScpWorldPoint compositeAnchor in compositeAnchors)
        {
            compositeAnchor.OnParentTransformChanged();
        }
    }

    //-------------- ENTITY LINK PORTS --------------
    public override void CreateEntityLinkPorts(ScpBuildingFloor buildingFloor)
    {
        DeleteEntityLinkPorts();

        // Reads the arrays without a null check, so `Initialize` must have created the points
        // before this is called.
        for (int i = 0; i < compositeAnchors.Length; i++)
        {
            // A copy of the loop index, so each lambda keeps its own index instead of sharing the
            // loop variable; the lambdas read the array when called.
            int anchorIndex = i;
            entityLinksPorts.Add(new ScpPositionLinkPort(ANCHOR_POINT_PORT + "_" + anchorIndex, this, () => compositeAnchors[anchorIndex],
                new ScpWorldPointSnapHandler(() => compositeAnchors[anchorIndex]), buildingFloor, ANCHOR_POINTS_GROUP));
        }
        for (int i = 0; i < compositeSegments.Length; i++)
        {
            int segmentIndex = i;
            entityLinksPorts.Add(new ScpPositionLinkPort(SEGMENT_PORT + "_" + segmentIndex, this, () => compositeSegments[segmentIndex],
                new ScpSegmentSnapHandler(() => compositeSegments[segmentIndex]), buildingFloor, SEGMENTS_GROUP));
        }

        base.CreateEntityLinkPorts(buildingFloor);
    }

    //-------------- ENTITY INTERFACE METHODS --------------
    public ScpSizeBoxGizmo InitializeGizmo(ScpTool tool, Transform parentTransform, EGizmoMode gizmoMode, ScpSizeBoxVisualParams sizeBoxVisualParams, List<ScpPositionConstraint> anchorPositionConstraints = null)
    {
        // The current gizmo, if any, is handed to `ScpSizeBoxGizmo.Create` along with the anchor
        // constraints.
        ScpSizeBoxGizmo sizeBoxGizmo = ScpSizeBoxGizmo.Create(GetSizeBoxGizmo(), tool, parentTransform, this, gizmoMode,
            sizeBoxVisualParams, anchorPositionConstraints, null);
        SetGizmo(sizeBoxGizmo);
        return sizeBoxGizmo;
    }

    public override Vector3 GetWorldPosition()
    {
        // The box centre, whatever the origin anchor's position.
        return GetBoxWorldCenter();
    }

    // Anchors, origin and edges move with the box
    public override List<IScpEntity> GetModificationDependantEntities()
    {
        // Before `Initialize` only the base list is returned.
        List<IScpEntity> dependantEntities = base.GetModificationDependantEntities();
        if (compositeAnchors == null)
        {
            return dependantEntities;
        }
        dependantEntities.Add(originAnchorPoint);
        dependantEntities.AddRange(compositeAnchors);
        dependantEntities.AddRange(compositeSegments);
        return dependantEntities;
    }

    public override ScpEntityKeyInfos GetKeyInfos()
    {
        // Saves the local size, so rebuilding under a different lossyScale changes the world size.
        return ScpSizeBoxKeyInfos.Create(GetEntityID(), GetParentEntityID(), currentLocalSize, originRelativeCoords);
    }

    public override string GetDefaultEntityName()
    {
        return "SizeBox" + GetEntityID();
    }
}

/// <summary>
/// Values can only be set from outside and are read back through the getters below; defaults are a
/// unit box at the world origin with its origin anchor at the centre.
/// </summary>
public class ScpSizeBoxFactoryParams : ScpMBEntityFactoryParams<ScpSizeBox, ScpSizeBoxKeyInfos>
{
    public Vector3 worldCenter { private get; set; } = Vector3.zero;
    public Vector3 localSize { private get; set; } = Vector3.one;
    public Vector3 originRelativeCoords { private get; set; } = Vector3.zero;

    public Vector3 GetWorldCenter() => worldCenter;
    public Vector3 GetLocalSize() => localSize;
    public Vector3 GetOriginRelativeCoords() => originRelativeCoords;

    public ScpSizeBoxFactoryParams() : base()
    {
        // The owner creates the ports when the box is a snapping target (composite design)
        shouldCreateEntityLinkPorts = false;
    }
}

public class ScpSizeBoxFactory : ScpMBEntityFactory<ScpSizeBox, ScpSizeBoxFactoryParams, ScpSizeBoxKeyInfos>
{
    public ScpSizeBoxFactory(ScpSizeBoxFactoryParams factoryParams) : base(factoryParams) { }

    protected override void SetupEntityProperties()
    {
        base.SetupEntityProperties();
        // Runs before `Initialize`, so the size and origin are in place when the points are first
        // positioned.
        createdEntity.SetProperties(factoryParams.GetLocalSize(), factoryParams.GetOriginRelativeCoords());
    }

    protected override void SetupParentEntity()
    {
        base.SetupParentEntity();
        // Parenting resets the local transform: place the box on its center afterwards
        createdEntity.SetCurrentWorldCenter(factoryParams.GetWorldCenter());
    }
}
