/*
 * Places a prop in the scene. The prop pins a design item's mesh to a world anchor point, orients
 * it from stored up and forward directions plus an Euler relative rotation, and scales it so its
 * size matches a stored local size. Setters store their value, then move the transform, call
 * EntityEdited and fire their change action only once HasBeenInitialized is true, so SetProperties
 * can fill fields before Initialize spawns the mesh child and runs the position, size and rotation
 * updates. The mesh, renderer and collider live on a child object that SpawnDesignItem creates on
 * first use. Anchor point changes reach the prop through the modification-tree callbacks, and the
 * IMeshExportable members expose the transform and mesh for export.
 */
using System.Collections.Generic;
using Habrador_Computational_Geometry;
using UnityEngine;

public class ScpPropsInstance : ScpMBEntity, IMeshExportable
{
    /// <summary>
    /// Key of the position link port built in CreateEntityLinkPorts; the gizmo looks the port up by
    /// this key when it links the anchor after a drag.
    /// </summary>
    public const string ANCHOR_POINT_PORT = "props_instance_anchor_point_port";
    
    // RUNTIME VARIABLES
    GameObject _designItemInstance;
    /// <summary>
    /// Mesh components on the design item child, filled together by CreateMeshComponents when any
    /// getter finds its field null.
    /// </summary>
    MeshRenderer _meshRenderer;
    MeshFilter _meshFilter;
    MeshCollider _meshCollider;
    
    // SERIALIZED VARIABLES
    ScpWorldPoint _anchorPoint;
    ScpDesignItem _designItem;
    /// <summary>
    /// Target size of the prop along its own axes; zero means unset, and it is then filled from the
    /// design item bounds or the mesh bounds.
    /// </summary>
    Vector3 _localSize;
    /// <summary>
    /// Up and forward are held in the parent's space; the world versions transform them through the
    /// parent, or return them as they are when there is no parent.
    /// </summary>
    Vector3 _upLocalDirection;
    Vector3 _forwardLocalDirection;
    /// <summary>
    /// Extra Euler angles in degrees, applied on top of the up and forward orientation.
    /// </summary>
    Vector3 _relativeRotation;
    
    // ACTIONS
    public System.Action onDesignItemChanged;
    public System.Action onLocalSizeChanged;
    public System.Action onUpDirectionChanged;
    public System.Action onForwardDirectionChanged;
    public System.Action onRelativeRotationChanged;
    
    /// <summary>
    /// Spawns the child on first use, but still returns null when no design item is set, because
    /// SpawnDesignItem returns before creating it.
    /// </summary>
    GameObject GetDesignItemInstance()
    {
        if (_designItemInstance == null)
        {
            SpawnDesignItem();
        }
        return _designItemInstance;
    }
    
    /// <summary>
    /// Returns null when there is no design item child, since CreateMeshComponents then adds
    /// nothing.
    /// </summary>
    public MeshRenderer GetMeshRenderer()
    {
        if (_meshRenderer == null)
        {
            CreateMeshComponents();
        }
        return _meshRenderer;
    }

    MeshFilter GetMeshFilter()
    {
        if (_meshFilter == null)
        {
            CreateMeshComponents();
        }
        return _meshFilter;
    }

    MeshCollider GetMeshCollider()
    {
        if (_meshCollider == null)
        {
            CreateMeshComponents();
        }
        return _meshCollider;
    }
    
    public ScpWorldPoint GetAnchorPoint()
    {
        return _anchorPoint;
    }

    /// <summary>
    /// The new point is parented to this prop even before initialization; only the move of the
    /// transform waits for it.
    /// </summary>
    public void SetAnchorPoint(ScpWorldPoint newAnchorPoint)
    {
        _anchorPoint = newAnchorPoint;
        if (_anchorPoint != null)
            _anchorPoint.SetParentEntity(this);

        if (!HasBeenInitialized())
        {
            return;
        }

        UpdatePosition();
    }

    public ScpDesignItem GetDesignItem()
    {
        return _designItem;
    }

    /// <summary>
    /// Respawning swaps the mesh and material on the existing child. UpdateLocalSizeValue then
    /// rescales to the kept local size or, when that size is zero, adopts the new mesh size.
    /// </summary>
    public void SetDesignItem(ScpDesignItem newDesignItem)
    {
        _designItem = newDesignItem;
        
        if (!HasBeenInitialized())
        {
            return;
        }
        
        SpawnDesignItem();
        UpdateLocalSizeValue();
        EntityEdited();
        
        onDesignItemChanged?.Invoke();
    }

    /// <summary>
    /// A zero result means there is no reference size, and the scaling code then falls back to unit
    /// scale or a factor of 1.
    /// </summary>
    public Vector3 GetDesignDefaultSize()
    {
        var designItem = GetDesignItem();
        return designItem != null ? designItem.GetBoundsSize() : Vector3.zero;
    }

    public Vector3 GetLocalSize()
    {
        return _localSize;
    }

    /// <summary>
    /// Rescales the child and then re-centres it, because the centre height and the bounds offset
    /// both depend on the size.
    /// </summary>
    public void SetLocalSize(Vector3 newLocalSize)
    {
        _localSize = newLocalSize;
        
        if (!HasBeenInitialized())
        {
            return;
        }
        
        EntityEdited();
        ApplyLocalSizeToMesh();
        UpdatePosition();
        
        onLocalSizeChanged?.Invoke();
    }
    
    /// <summary>
    /// TransformVector applies this transform's rotation and lossy scale, so a rotated prop can
    /// yield negative or swapped components.
    /// </summary>
    public Vector3 GetWorldSize()
    {
        return transform.TransformVector(_localSize);
    }

    public Vector3 GetUpLocalDirection()
    {
        return _upLocalDirection;
    }

    public Vector3 GetUpWorldDirection()
    {
        if (transform.parent == null)
        {
            return _upLocalDirection;
        }

        return transform.parent.TransformDirection(_upLocalDirection);
    }

    /// <summary>
    /// Rotates the world up by the relative angles about the prop's right, up and forward axes. The
    /// rightmost quaternion acts first, so the x angle is applied, then y, then z.
    /// </summary>
    public Vector3 GetUpWorldDirectionWithRelativeRotationApplied()
    {
        return Quaternion.AngleAxis(_relativeRotation.z, GetForwardWorldDirection()) * 
               Quaternion.AngleAxis(_relativeRotation.y, GetUpWorldDirection()) *
               Quaternion.AngleAxis(_relativeRotation.x, GetRightWorldDirection()) * 
               GetUpWorldDirection();
    }
    
    /// <summary>
    /// Forward is turned by the same FromToRotation that takes the old up to the new up, so it
    /// keeps its angle to up. Example: old up (0,1,0), forward (0,0,1) and new up (1,0,0) give a 90
    /// degree turn about z, which leaves forward at (0,0,1). With no forward yet, the default
    /// forward is turned from world up instead.
    /// </summary>
    public void SetUpLocalDirection(Vector3 newUpLocalDirection)
    {
        Vector3 rot;
        // This must be computed before _upLocalDirection is overwritten. Before initialization
        // only up is stored, and forward is left unchanged.
        if (_forwardLocalDirection.AlmostEqual(Vector3.zero))
            rot = Quaternion.FromToRotation(Vector3.up, newUpLocalDirection) * Vector3.forward;
        else
            rot = Quaternion.FromToRotation(_upLocalDirection, newUpLocalDirection) * _forwardLocalDirection;

        _upLocalDirection = newUpLocalDirection;

        if (!HasBeenInitialized())
        {
            return;
        }

        // Passing false skips a rotation update here; the next line runs it once, with both
        // directions set.
        SetForwardLocalDirection(rot, false);
        UpdateRotation();
        EntityEdited();
        
        onUpDirectionChanged?.Invoke();
    }

    /// <summary>
    /// Converts into parent space so that the stored value stays local.
    /// </summary>
    public void SetUpWorldDirection(Vector3 newUpWorldDirection)
    {
        if (transform.parent == null)
        {
            SetUpLocalDirection(newUpWorldDirection);
        }
        else
        {
            SetUpLocalDirection(transform.parent.InverseTransformDirection(newUpWorldDirection));
        }
    }

    public Vector3 GetForwardLocalDirection()
    {
        return _forwardLocalDirection;
    }

    public Vector3 GetForwardWorldDirection()
    {

        if (transform.parent == null)
        {
            return _forwardLocalDirection;
        }

        return transform.parent.TransformDirection(_forwardLocalDirection);
    }
    
    /// <summary>
    /// When updateRotation is false, forward changes without touching the transform, as
    /// SetUpLocalDirection and UpdateForwardVectorFromUpAndPreviousForward require.
    /// </summary>
    public void SetForwardLocalDirection(Vector3 newForwardLocalDirection, bool updateRotation = true)
    {
        _forwardLocalDirection = newForwardLocalDirection;

        if (!HasBeenInitialized())
        {
            return;
        }
        
        if (updateRotation)
            UpdateRotation();
        EntityEdited();
        
        onForwardDirectionChanged?.Invoke();
    }

    public void SetForwardWorldDirection(Vector3 newForwardWorldDirection, bool updateRotation = true)
    {
        if (transform.parent == null)
        {
            SetForwardLocalDirection(newForwardWorldDirection, updateRotation);
        }
        else
        {
            SetForwardLocalDirection(transform.parent.InverseTransformDirection(newForwardWorldDirection), updateRotation);   
        }
    }
    
    /// <summary>
    /// Up (0,1,0) and forward (0,0,1) give (1,0,0); an unset forward, or one parallel to up, gives
    /// a zero vector.
    /// </summary>
    public Vector3 GetRightLocalDirection()
    {
        return Vector3.Cross(_upLocalDirection, _forwardLocalDirection);
    }    
    
    public Vector3 GetRightWorldDirection()
    {
        if (transform.parent == null)
        {
            return GetRightLocalDirection();
        }

        return transform.parent.TransformDirection(GetRightLocalDirection());
    }

    public Vector3 GetRelativeRotation()
    {
        return _relativeRotation;
    }

    public void SetRelativeRotation(Vector3 newRelativeRotation)
    {
        _relativeRotation = newRelativeRotation;
        
        if (!HasBeenInitialized())
        {
            return;
        }
        
        EntityEdited();
        UpdateRotation();
        UpdatePosition();
        
        onRelativeRotationChanged?.Invoke();
    }

    /// <summary>
    /// Without a design item a generic prefix is used; the entity ID is appended in both cases.
    /// </summary>
    public override string GetDefaultEntityName()
    {
        if (_designItem == null)
            return "PropsInstance" + GetEntityID();
        return _designItem.GetElementName() + GetEntityID();
    }

    /// <summary>
    /// Raycasts do not hit disabled physics colliders, so the prop's collider is off while it is a
    /// preview, for example during an anchor drag. GetMeshCollider may build the mesh components
    /// here.
    /// </summary>
    public override void SetIsPreview(bool isPreview)
    {
        base.SetIsPreview(isPreview);
        if(GetMeshCollider() != null)
            GetMeshCollider().enabled = !isPreview;
    }

    public override EToolName GetToolName()
    {
        return EToolName.PROPS;
    }

    public override string GetHierarchyIconClassName()
    {
        return "Icon_Object";
    }
    
    public override ScpInspectorDescriptor GetInspectorDescriptor()
    {
        return new ScpPropsInstanceInspectorDescriptor(this);
    }

    public override bool ShouldSupportUndoRedo()
    {
        return true;
    }

    /// <summary>
    /// Builds a prop at a new world point with a null design item, so no mesh is spawned until
    /// SetDesignItem is called.
    /// </summary>
    public static ScpPropsInstance CreateEmpty(Vector3 position, Vector3 upDirection, Vector3 forwardDirection, IScpEntity parentEntity = null)
    {
        // if parent entity is null, use the current floor as parent.
        if (parentEntity == null)
        {
            parentEntity = ScpLevelManager.GetCurrentBuildingFloor();
        }
        
        var creationParams = new ScpPropsInstanceCreationParams(ScpWorldPoint.CreateWorld(position), null,
            upDirection, forwardDirection);
        
        return Create(null, parentEntity, creationParams);
    }

    /// <summary>
    /// Packs the creation values into factory params and lets ScpPropsInstanceFactory build the
    /// entity; an existing instance is passed on as existingEntity.
    /// </summary>
    public static ScpPropsInstance Create(ScpPropsInstance existingPropsInstance, IScpEntity parentEntity,
        ScpPropsInstanceCreationParams creationParams, int entityID = -1, bool shouldRegisterEntity = true,
        ScpTool toolOwner = null, string entityName = "")
    {
        var factoryParams = new ScpPropsInstanceFactoryParams
        {
            existingEntity = existingPropsInstance,
            entityID = entityID,
            shouldRegisterEntity = shouldRegisterEntity,
            parentEntity = parentEntity,
            toolOwner = toolOwner,
            entityName = entityName,
            anchorPoint = new ScpOptionalWorldPoint(creationParams.anchorPoint),
            designItem = creationParams.designItem,
            upLocalDirection = creationParams.upLocalDirection,
            forwardLocalDirection = creationParams.forwardLocalDirection,
            localSize = creationParams.localSize,
            relativeRotation = creationParams.relativeRotation
        };
        
        return new ScpPropsInstanceFactory(factoryParams).CreateEntity();
    }

    /// <summary>
    /// Writes the fields directly instead of using the setters, so no events fire and nothing is
    /// spawned. A zero local size is replaced by the design bounds size, which is itself zero when
    /// there is no design item.
    /// </summary>
    public void SetProperties(ScpPropsInstanceCreationParams creationParams, IScpEntity parentEntity,
        ScpTool toolOwner, string entityName)
    {
        _designItem = creationParams.designItem;
        _anchorPoint = creationParams.anchorPoint;
        _localSize = creationParams.localSize;
        _upLocalDirection = creationParams.upLocalDirection;
        _forwardLocalDirection = creationParams.forwardLocalDirection;
        _relativeRotation = creationParams.relativeRotation;
        
        if (_localSize.AlmostEqual(Vector3.zero))
        {
            _localSize = GetDesignDefaultSize();
        }

        SetProperties(parentEntity, entityName, toolOwner);
    }

    /// <summary>
    /// The anchor is parented first; then the child is spawned, placed, sized and rotated, in that
    /// order.
    /// </summary>
    public override void Initialize()
    {
        _anchorPoint?.SetParentEntity(this);
        
        base.Initialize();
        
        SpawnDesignItem();
        UpdatePosition();
        UpdateLocalSizeValue();
        UpdateRotation();
    }

    /// <summary>
    /// Every anchor move marks the prop as edited; the repositioning itself comes through
    /// OnUpdateModification and OnInstantModification.
    /// </summary>
    public override void BindListeners()
    {
        base.BindListeners();
        _anchorPoint.onPositionChanged += EntityEdited;
    }
    
    public override void UnbindListeners()
    {
        base.UnbindListeners();
        _anchorPoint.onPositionChanged -= EntityEdited;
    }

    /// <summary>
    /// Only registered props are removed from the current floor before the base cleanup runs.
    /// </summary>
    public override void Delete()
    {
        if (GetShouldRegisterEntity())
        {
            ScpLevelManager.GetCurrentBuildingFloor()?.UnregisterPropsInstance(this);
        }
        
        base.Delete();
    }

    /// <summary>
    /// Reuses components already on the child and adds only the missing ones; does nothing when no
    /// child can be spawned.
    /// </summary>
    void CreateMeshComponents()
    {
        var designItemInstance = GetDesignItemInstance();
        if (_designItemInstance == null)
        {
            return;
        }

        _meshRenderer = designItemInstance.GetComponent<MeshRenderer>();
        if (_meshRenderer == null)
        {
            _meshRenderer = designItemInstance.AddComponent<MeshRenderer>();
        }

        _meshFilter = designItemInstance.GetComponent<MeshFilter>();
        if (_meshFilter == null)
        {
            _meshFilter = designItemInstance.AddComponent<MeshFilter>();
        }

        _meshCollider = designItemInstance.GetComponent<MeshCollider>();
        if (_meshCollider == null)
        {
            _meshCollider = designItemInstance.AddComponent<MeshCollider>();
        }
    }
    
    /// <summary>
    /// The child is created once, with an identity local transform, and then reused. Each call
    /// reloads the prefab and assigns the mesh and material of the first MeshFilter and
    /// MeshRenderer in its hierarchy as shared assets; the same mesh feeds the collider.
    /// </summary>
    void SpawnDesignItem()
    {
        if (_designItem == null)
        {
            return;
        }

        if (_designItemInstance == null)
        {
            _designItemInstance = new GameObject("DesignItemInstance");
            _designItemInstance.transform.SetParent(transform);
            _designItemInstance.transform.localPosition = Vector3.zero;
            _designItemInstance.transform.localRotation = Quaternion.identity;
            _designItemInstance.transform.localScale = Vector3.one;
        }

        GameObject prefab = _designItem.LoadDesignPrefab();
        // Without a prefab the child is kept, and its mesh and material stay as they were.
        if (prefab == null)
        {
            return;
        }

        var loadedMesh = prefab.GetComponentInChildren<MeshFilter>().sharedMesh;
        var loadedMaterial = prefab.GetComponentInChildren<MeshRenderer>().sharedMaterial;
        
        GetMeshFilter().sharedMesh = loadedMesh;
        GetMeshCollider().sharedMesh = loadedMesh;
        GetMeshRenderer().sharedMaterial = loadedMaterial;
    }
    
    /// <summary>
    /// Does nothing unless the game state is PLAYING; otherwise it reapplies rotation, size and
    /// position in that order.
    /// </summary>
    public void UpdatePropsInstance()
    {
        if (ScpStateManager.GetGameState() != EGameState.PLAYING)
            return;

        UpdateRotation();
        UpdateLocalSizeValue();
        UpdatePosition();
    }

    /// <summary>
    /// Half the local height above the pivot, so the anchor sits at the prop's base; a size of
    /// (2,4,2) gives (0,2,0).
    /// </summary>
    public Vector3 GetPropsCenterLocalPos()
    {
        return Vector3.up * _localSize.y * 0.5f;
    }
    
    /// <summary>
    /// Uses the x ratio alone as a single factor: a design width of 2 and a local width of 3 give
    /// 1.5, and a zero design size gives 1.
    /// </summary>
    float GetScaleFactorFromDesignDefaultSize()
    {
        var defaultSize = GetDesignDefaultSize();

        if (!defaultSize.AlmostEqual(Vector3.zero))
        {
            return _localSize.x / defaultSize.x;
        }
        
        return 1f;
    }

    /// <summary>
    /// Puts the root on the anchor, then offsets the child so that the scaled bounds centre lands
    /// on the prop centre. Example: size (2,4,2), design size (1,2,1) and relative bounds centre
    /// (0,1,0) give a factor of 2, so the child sits at (0,2,0) - (0,2,0) = zero.
    /// </summary>
    public void UpdatePosition()
    {
        transform.position = GetAnchorPoint().GetWorldPosition();
        if (GetDesignItemInstance() != null)
        {
            GetDesignItemInstance().transform.localPosition = GetPropsCenterLocalPos() - _designItem.GetRelativeBoundsCenter() * GetScaleFactorFromDesignDefaultSize();
        }
    }
    
    /// <summary>
    /// LookRotation points the prop's z along forward and tilts its y toward up; the relative
    /// angles then turn it within its own local frame.
    /// </summary>
    public void UpdateRotation()
    {
        Quaternion rot = Quaternion.LookRotation(GetForwardWorldDirection(), GetUpWorldDirection());
        ApplyRelativeRotationToRot(rot);
    }

    /// <summary>
    /// Quaternion is a struct, so rot is a local copy, and only the result written to the transform
    /// matters.
    /// </summary>
    void ApplyRelativeRotationToRot(Quaternion rot)
    {
        rot *= Quaternion.Euler(_relativeRotation);
        transform.rotation = rot;
    }

    /// <summary>
    /// Removes the part of forward along up with two cross products, without normalizing. Example:
    /// up (0,1,0) and forward (0,1,1) give right (1,0,0) and a new forward of (0,0,1). The
    /// transform is not rotated here.
    /// </summary>
    public void UpdateForwardVectorFromUpAndPreviousForward()
    {
        var upWorldDirection = GetUpWorldDirection();
        var forwardWorldDirection = GetForwardWorldDirection();
        var right = Vector3.Cross(upWorldDirection, forwardWorldDirection);
        var newForwardWorldDirection = Vector3.Cross(right, upWorldDirection);
        SetForwardWorldDirection(newForwardWorldDirection, false);
    }

    /// <summary>
    /// Takes the hit normal on the Default layer as the new up, or world up when nothing is hit;
    /// SetUpWorldDirection then carries forward along and rotates the prop.
    /// </summary>
    public void UpdateNormalFromColliderUnderMouse()
    {
        var hitObject = RayCastingHelper.GetRaycastHitUnderMouse(LayerMask.GetMask("Default"));
        var normal = hitObject.collider != null ? hitObject.normal : Vector3.up;
        SetUpWorldDirection(normal);
    }

    /// <summary>
    /// The per-axis ratio of local size to design size becomes the child's scale, so size (2,4,2)
    /// over design (1,2,1) gives (2,2,2). A zero size on either side gives unit scale.
    /// </summary>
    public void ApplyLocalSizeToMesh()
    {
        if (GetDesignItemInstance() == null)
        {
            return;
        }

        var defaultSize = GetDesignDefaultSize();
        var scale = _localSize.AlmostEqual(Vector3.zero) || defaultSize.AlmostEqual(Vector3.zero)
            ? Vector3.one
            : new Vector3(_localSize.x / defaultSize.x, _localSize.y / defaultSize.y, _localSize.z / defaultSize.z);
        GetDesignItemInstance().transform.localScale = scale;
    }

    /// <summary>
    /// A zero local size is replaced through SetLocalSize by the child mesh's bounds size;
    /// otherwise the existing size is applied as scale.
    /// </summary>
    public void UpdateLocalSizeValue()
    {
        if (GetDesignItemInstance() == null)
        {
            return;
        }

        if (_localSize.AlmostEqual(Vector3.zero))
        {
            SetLocalSize(GetMeshFilter().sharedMesh?.bounds.size ?? Vector3.zero);
        }
        else
        {
            ApplyLocalSizeToMesh();
        }
    }

    /// <summary>
    /// Reuses the current gizmo when it is a props gizmo and lets Create build one otherwise, then
    /// stores it on the entity.
    /// </summary>
    public ScpPropsInstanceGizmo InitializeGizmo(ScpPropsInstanceVisualParams propsInstanceVisualParams, ScpTool toolOwner,
        EGizmoMode gizmoMode, List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings)
    {
        var instanceGizmo = ScpPropsInstanceGizmo.Create(GetGizmo() as ScpPropsInstanceGizmo, transform, toolOwner, this, propsInstanceVisualParams, gizmoMode,
            handlePositionConstraints, handleSnappingSettings);
        SetGizmo(instanceGizmo);
        return instanceGizmo;
    }
    
    /// <summary>
    /// Snapshot of the serialized fields; a missing design item is recorded as ID -1.
    /// </summary>
    public override ScpEntityKeyInfos GetKeyInfos()
    {
        var anchorPointKeyInfos = _anchorPoint.GetKeyInfos() as ScpWorldPointKeyInfos;
        return ScpPropsInstanceKeyInfos.Create(GetEntityID(), GetParentEntityID(), anchorPointKeyInfos!,
            _designItem?.GetElementID() ?? -1, _upLocalDirection, _forwardLocalDirection, _localSize, _relativeRotation);
    }
    
    // Modification Tree methods.
    public override int GetModificationTreePriority()
    {
        return 2;
    }
    
    /// <summary>
    /// The anchor point is the only dependency, and it is listed only when set.
    /// </summary>
    public override List<IScpEntity> GetChildrenEntitiesFromWhichThisDepends()
    {
        var entities = new List<IScpEntity>();
        if (_anchorPoint != null)
        {
            entities.Add(_anchorPoint);
        }
        return entities;
    }

    public override List<IScpEntity> GetModificationDependantEntities()
    {
        return base.GetModificationDependantEntities();
    }

    public override void OnUpdateModification(IScpEntity sourceEntity)
    {
        // when anchor point is updated, update position
        if (sourceEntity == _anchorPoint)
        {
            UpdatePosition();
            UpdateRotation();
        }
        base.OnUpdateModification(sourceEntity);
    }

    public override void OnInstantModification(IScpEntity sourceEntity)
    {
        // when anchor point is updated, update position
        if (sourceEntity == _anchorPoint)
        {
            UpdatePosition();
            UpdateRotation();
        }
        base.OnInstantModification(sourceEntity);
    }

    /// <summary>
    /// Existing ports are deleted first, so repeated calls leave a single anchor port. The port is
    /// given the GetAnchorPoint method rather than the current point.
    /// </summary>
    public override void CreateEntityLinkPorts(ScpBuildingFloor buildingFloor)
    {
        if (buildingFloor == null)
        {
            return;
        }

        DeleteEntityLinkPorts();

        var anchorPointPosPort = new ScpPositionLinkPort(ANCHOR_POINT_PORT, this, GetAnchorPoint,
            new ScpWorldPointSnapHandler(GetAnchorPoint), buildingFloor);
        entityLinksPorts.Add(anchorPointPosPort);
    }
    
    public string GetName()
    {
        return GetEntityName();
    }

    /// <summary>
    /// Props have no exportable children, so export treats them as leaves.
    /// </summary>
    public List<IExportable> GetChildren()
    {
        return new List<IExportable>();
    }

    public Transform GetTransform()
    {
        return transform;
    }

    public Vector3 GetWorldPosition()
    {
        return transform.position;
    }
    
    /// <summary>
    /// lossyScale covers the root and its parents, but not the child's size scale set by
    /// ApplyLocalSizeToMesh.
    /// </summary>
    public Vector3 GetWorldScale()
    {
        return transform.lossyScale;
    }

    public Quaternion GetWorldRotation()
    {
        return transform.rotation;
    }

    /// <summary>
    /// Left empty; nothing is prepared or restored around export.
    /// </summary>
    public void BeforeExport()
    {
    }

    public void AfterExport()
    {
    }

    /// <summary>
    /// GetMeshFilter may build the child components here; the result is null when no design item is
    /// set.
    /// </summary>
    public Mesh GetMesh()
    {
        if (GetMeshFilter() == null)
        {
            return null;
        }
        return GetMeshFilter().sharedMesh;
    }

    public void ResetOrigin()
    {
    }
}
