/*
 * Keeps a point as a position relative to an optional origin entity's transform and converts it to
 * and from world space on demand. World-space setters convert through the origin's
 * InverseTransformPoint and pass the result to SetLocalPosition, which stores the value, marks the
 * point as changed and raises onPositionChanged; the "WithMoveEvent" variants then call
 * InstantModify. The static Create methods turn world input into local input and hand everything
 * to ScpWorldPointFactory, whose setup applies the origin before the local position. The change
 * flag is cleared when the entity system reports an update or instant modification. GetKeyInfos
 * saves the local position together with the origin and parent IDs.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpWorldPoint : ScpEntity
{
    #region Properties
    /// <summary>
    /// Holds coordinates in the origin entity's local space while an origin is set, and in world
    /// space otherwise; every getter and setter reads it by that rule.
    /// </summary>
    private Vector3 localPosition;

    /// <summary>
    /// The entity that defines the origin of the coordinate system for localPosition.
    /// If the entity is deleted, the coordinate system will automatically switch back to world.
    /// </summary>
    private ScpMBEntity transformOriginMBEntity = null;

    /// <summary>
    /// Raised by SetLocalPosition only when the value really changes, and by
    /// OnParentTransformChanged; UnbindListeners sets it to null, which drops every subscriber.
    /// </summary>
    public System.Action onPositionChanged;

    /// <summary>
    /// Set by SetLocalPosition and reset after OnUpdateModification or OnInstantModification;
    /// SetTransformOriginMBEntity rewrites localPosition without touching it, because the world
    /// position stays the same.
    /// </summary>
    private bool _hasChangedSinceLastModification = false;
    #endregion Properties

    #region Logic
    #region PositionEditing

    public Vector3 GetLocalPosition()
    {
        return localPosition;
    }
    
    /// <summary>
    /// Example: an origin at world (10,0,0) with no rotation and unit scale, and localPosition
    /// (1,2,3), gives (11,2,3).
    /// </summary>
    public override Vector3 GetWorldPosition()
    {
        if (transformOriginMBEntity != null)
        {
            /// the point is attached to the local coordinates system of the entity "transformOriginMbEntity".
            return transformOriginMBEntity.transform.TransformPoint(localPosition);
        }
        else
        {
            /// otherwise it is attached to the world coordinates system
            return localPosition;
        }
    }
    
    public void SetLocalPosition(Vector3 newPosition)
    {
        // Changes within AlmostEqual's tolerance are dropped, so neither the flag nor the event
        // fires for them.
        if (newPosition.AlmostEqual(localPosition))
        {
            ///early exit if there is nothing to change
            return;
        }
        localPosition = newPosition;
        _hasChangedSinceLastModification = true;
        // Invoked after the field is written, so handlers that read GetWorldPosition see the new
        // value.
        onPositionChanged?.Invoke();
    }
    
    /// <summary>
    /// Inverse of GetWorldPosition: with an unrotated, unscaled origin at (10,0,0), a world
    /// position of (11,2,3) is stored as (1,2,3).
    /// </summary>
    public void SetWorldPosition(Vector3 newPosition)
    {
        if (transformOriginMBEntity != null)
        {
            /// the point is attached to the local coordinates system of the entity "transformOriginMbEntity".
            SetLocalPosition(transformOriginMBEntity.transform.InverseTransformPoint(newPosition));
        }
        else
        {
            /// otherwise it is attached to the world coordinates system
            SetLocalPosition(newPosition);
        }
    }
    
    public void SetWorldPositionWithMoveEvent(Vector3 newPosition)
    {
        SetWorldPosition(newPosition);
        // InstantModify runs even when SetWorldPosition found nothing to change.
        InstantModify();
    }
    
    public void SetLocalPositionWithMoveEvent(Vector3 newPosition)
    {
        SetLocalPosition(newPosition);
        InstantModify();
    }
    
    /// <summary>
    /// Same as Move but follows it with InstantModify; returns this so calls can be chained.
    /// </summary>
    public ScpWorldPoint MoveWithMoveEvent(Vector3 translation, bool isWorldOffset = true)
    {
        Move(translation, isWorldOffset);
        InstantModify();     /// call move event
        return this;
    }
    
    public ScpWorldPoint Move(Vector3 translation, bool isWorldOffset = true)
    {
        // A world offset is added in world space and converted back, so with a scaled or rotated
        // origin the stored local change differs from translation; with an origin scaled by 2, a
        // world offset of (2,0,0) adds (1,0,0) locally.
        if (isWorldOffset) SetWorldPosition(GetWorldPosition() + translation);
        else SetLocalPosition(GetLocalPosition() + translation);
        return this;
    }
    #endregion PositionEditing

    #region TransformOriginEntity

    public ScpMBEntity GetTransformOriginMBEntity()
    {
        return transformOriginMBEntity;
    }

    public void SetTransformOriginMBEntity(ScpMBEntity newTransformOriginMbEntity)
    {
        // Setting the same origin again, including null to null, changes nothing.
        if (newTransformOriginMbEntity == transformOriginMBEntity) return;

        ScpProfiler.StartMeasurement("update local position");
        /// conserve world position
        Vector3 currWorldPosition = GetWorldPosition();
        // Expressing the current world position in the new origin's space keeps the point fixed in
        // the world; example: world (11,2,3) and a new unrotated, unscaled origin at (5,0,0) give
        // (6,2,3). A null origin stores the world position as it is.
        Vector3 newLocalPosition = newTransformOriginMbEntity != null ? 
            newTransformOriginMbEntity.transform.InverseTransformPoint(currWorldPosition) : 
            currWorldPosition;
        // Written directly rather than through SetLocalPosition, so neither the change flag nor
        // onPositionChanged fires for a change of origin.
        localPosition = newLocalPosition;
        ScpProfiler.EndCurrentMeasurement();
        
        // Assigned last, because GetWorldPosition above had to use the old origin.
        transformOriginMBEntity = newTransformOriginMbEntity;
    }

    /// <summary>
    /// The zero local position is the origin entity's pivot when an origin is given, and world zero
    /// otherwise.
    /// </summary>
    public static ScpWorldPoint CreateEmpty(ScpMBEntity transformOriginMbEntity = null, 
        IScpEntity parentEntity = null, 
        int newEntityID = -1, 
        bool shouldRegisterEntity = false)
    {
        return CreateLocal(Vector3.zero, 
            transformOriginMbEntity,
            parentEntity,
            newEntityID,
            shouldRegisterEntity);
    }
    
    public static ScpWorldPoint CreateLocal(Vector3 localPosition, 
        ScpMBEntity transformOriginMbEntity = null, 
        IScpEntity parentEntity = null, 
        int newEntityID = -1, 
        bool shouldRegisterEntity = false)
    {
        // A null existing point asks the factory for a fresh instance.
        return CreateLocal(null, 
            localPosition, 
            transformOriginMbEntity,
            parentEntity,
            newEntityID,
            shouldRegisterEntity);
    }
    
    public static ScpWorldPoint CreateWorld(Vector3 worldPosition, 
        ScpMBEntity transformOriginMBEntity = null, 
        IScpEntity parentEntity = null, 
        int newEntityID = -1, 
        bool shouldRegisterEntity = false)
    {
        // A null existing point asks the factory for a fresh instance.
        return CreateWorld(null, 
            worldPosition,
            transformOriginMBEntity,
            parentEntity,
            newEntityID,
            shouldRegisterEntity);
    }
    
    public static ScpWorldPoint CreateWorld(ScpWorldPoint existingWorldPoint,
        Vector3 worldPosition,
        ScpMBEntity transformOriginMBEntity = null,
        IScpEntity parentEntity = null,
        int newEntityID = -1,
        bool shouldRegisterEntity = false)
    {
        // The world position is converted to local once, here, using the origin's transform at the
        // time of the call.
        Vector3 localPoint = transformOriginMBEntity != null ? 
            transformOriginMBEntity.transform.InverseTransformPoint(worldPosition) : 
            worldPosition;
        return CreateLocal(existingWorldPoint,
            localPoint,
            transformOriginMBEntity,
            parentEntity,
            newEntityID,
            shouldRegisterEntity);
    }
    
    /// <summary>
    /// Every Create overload ends here; the local position and origin travel together in an
    /// ScpPosition inside the factory params.
    /// </summary>
    public static ScpWorldPoint CreateLocal(ScpWorldPoint existingWorldPoint,
        Vector3 localPosition, 
        ScpMBEntity transformOriginMBEntity = null, 
        IScpEntity parentEntity = null, 
        int newEntityID = -1, 
        bool shouldRegisterEntity = false)
    {
        ScpProfiler.StartMeasurement("Create WP Factory params");
        
        /// build point
        ScpWorldPointFactoryParams worldPointFactoryParams = new ScpWorldPointFactoryParams
        {
            existingEntity = existingWorldPoint,
            entityID = newEntityID,
            shouldRegisterEntity = shouldRegisterEntity,
            parentEntity = parentEntity,
            position = new ScpPosition(localPosition, transformOriginMBEntity)
        };
        
        ScpProfiler.EndCurrentMeasurement();
        ScpProfiler.StartMeasurement("Create WP");
        
        // ScpWorldPointFactory supplies the new instance through the parameterless constructor,
        // and in its SetupEntityProperties override sets the origin and then the local position.
        ScpWorldPointFactory factory = new ScpWorldPointFactory(worldPointFactoryParams);
        ScpWorldPoint worldPoint = factory.CreateEntity();
        
        ScpProfiler.EndCurrentMeasurement();
        return worldPoint;
    }
    #endregion TransformOriginEntity

    #region Constructors
    /// <summary>
    /// Leaves every field at its default; the factory fills them in afterwards.
    /// </summary>
    public ScpWorldPoint()
    {
        
    }
    
    /// <summary>
    /// Assigns the fields directly, so neither the change flag nor onPositionChanged is set here.
    /// </summary>
    public ScpWorldPoint(Vector3 localPosition, ScpMBEntity transformOriginMbEntity = null, IScpEntity parentEntity = null)
    {
        this.localPosition = localPosition;
        this.transformOriginMBEntity = transformOriginMbEntity;
        this.parentEntity = parentEntity;
    }

    #region Clone

    /// <summary>
    /// Goes through the world position, so the copy lands on the same world spot with the same
    /// origin and parent and asks for entity ID -1.
    /// </summary>
    public ScpWorldPoint Clone(bool shouldRegisterNewEntity = false)
    {
        return CreateWorld(GetWorldPosition(), transformOriginMBEntity, parentEntity, -1, shouldRegisterNewEntity);
    }

    #endregion Clone
    #endregion Constructors
    
    #region SetupEntity
    public override void Initialize()
    {
        base.Initialize();
    }

    public override void Delete()
    {
        base.Delete();
    }
    #endregion SetupEntity
    
    #region Bind/Unbind Listeners
    public override void BindListeners()
    {
        base.BindListeners();
    }

    public override void UnbindListeners()
    {
        base.UnbindListeners();
        
        onPositionChanged = null;
    }
    #endregion Bind/Unbind Listeners
    
    #endregion Logic
    
    #region Display/Delete Visuals
    /// <summary>
    /// Passes the current gizmo to ScpWorldPointGizmo.Create so it can be reused; the visual parent
    /// is the given parent, else the origin's transform, else null. On a null result it returns
    /// null and keeps the stored gizmo. Grab events are bound only when a handle exists and
    /// hasControlOverPoint is true.
    /// </summary>
    public ScpWorldPointGizmo InitializeGizmo(ScpTool toolOwner,
        ScpWorldPointVisualParams pointVisualParams,
        EGizmoMode gizmoMode,
        List<ScpPositionConstraint> handlePositionConstraints,
        ScpSnappingSettings handleSnappingSettings = null,
        bool hasControlOverPoint = true,
        Transform parent = null,
        string entityName = "")
    {
        ScpWorldPointGizmo worldPointGizmo = ScpWorldPointGizmo.Create(GetGizmo() as ScpWorldPointGizmo,
            toolOwner,
            parent != null ? parent : transformOriginMBEntity?.transform,
            this,
            gizmoMode,
            handlePositionConstraints,
            handleSnappingSettings,
            pointVisualParams,
            hasControlOverPoint,
            entityName);

        if (worldPointGizmo == null) return null;
        
        SetGizmo(worldPointGizmo);
        
        ScpGizmoHandle handle = worldPointGizmo.GetHandle();
        if (handle != null && hasControlOverPoint)
        {
            handle.BindGrabEvents(this);
        }
        
        return worldPointGizmo;
    }
    #endregion Display/Delete Visuals

    #region Serialization
    /// <summary>
    /// Saves the local position rather than the world one; on load, ScpWorldPointFactoryParams
    /// looks up the origin by ID and reads the position in that origin's space.
    /// </summary>
    public override ScpEntityKeyInfos GetKeyInfos()
    {
        int originTransformEntityID = GetTransformOriginEntityID();
        int parentEntityID = GetParentEntityID();
        return ScpWorldPointKeyInfos.Create(
            GetEntityID(),
            localPosition,
            originTransformEntityID,
            parentEntityID);
    }
    
    /// <summary>
    /// Returns -1 when no origin is set.
    /// </summary>
    public int GetTransformOriginEntityID()
    {
        if (transformOriginMBEntity == null)
            return -1;
        
        return transformOriginMBEntity.GetEntityID();
    }
    #endregion Serialization

    #region Informations

    public override string GetDefaultEntityName()
    {
        return "WP" + GetEntityID();
    }

    public override string GetDescription()
    {
        return "WP[" + GetEntityID() + "]";
    }

    public override bool HasChangedSinceLastModification()
    {
        return _hasChangedSinceLastModification;
    }
    
    public override void OnUpdateModification(IScpEntity sourceEntity)
    {
        base.OnUpdateModification(sourceEntity);
        _hasChangedSinceLastModification = false;
    }
    
    public override void OnInstantModification(IScpEntity sourceEntity)
    {
        base.OnInstantModification(sourceEntity);
        _hasChangedSinceLastModification = false;
    }
    

    #endregion Informations

    #region Debug

    /// <summary>
    /// Only raises onPositionChanged; localPosition stays the same while the world position has
    /// moved with the origin's transform.
    /// </summary>
    public void OnParentTransformChanged()
    {
        onPositionChanged?.Invoke();
    }
    
    public string GetDebugString()
    {
        Vector3 worldPosition = GetWorldPosition();
        // Each axis is formatted with two decimals, e.g. "1.50, 0.00, -2.25".
        return $"{worldPosition.x:F2}, {worldPosition.y:F2}, {worldPosition.z:F2}";
    }
    
    #endregion Debug
}
