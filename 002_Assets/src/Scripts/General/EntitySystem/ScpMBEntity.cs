/*
 * Serves as a MonoBehaviour base for scene entities. It holds an ID, name, visibility and preview
 * flags, a parent entity, link ports, a gizmo and an owning tool, and raises Action events when
 * these change. Initialize registers the entity with ScpEntityManager and its parent building
 * floor when registration is enabled, then binds listeners. Delete runs teardown through
 * ResetEntity and then destroys the GameObject unless the app is in test mode. Modifications
 * travel through a ScpModificationEventNode tree that is built lazily from the parent chain;
 * dependants come from the links that target this entity and from its gizmo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScpMBEntity : ScpInputReceiverMB, IScpEntity
{
    /// <summary>
    /// -1 means unassigned; SetEntityID replaces it with a manager-issued ID only when the entity
    /// should register.
    /// </summary>
    [SerializeField] int entityID = -1;

    protected string entityName = "MBEntity";
    protected bool isVisible = true;
    /// <summary>
    /// Gates ID allocation, manager registration in Initialize, tool registration in SetToolOwner
    /// and undo/redo recording in EntityEdited, so it must be set before those calls.
    /// </summary>
    bool shouldRegisterEntity;
    IScpEntity parentEntity;
    bool _hasBeenPreInitialized;
    bool _hasBeenInitialized;
    protected bool bIsCreationPreview;
    protected bool bIsPreview;
    /// <summary>
    /// Set at the start of Delete so a second call, such as from OnDestroy after an explicit
    /// Delete, returns at once; it also makes GetParentEntityID report -1.
    /// </summary>
    protected bool hasBeenDestroyed;
    /// <summary>
    /// Each last* field holds the transform value captured just before the matching setter
    /// overwrote it, not the current value.
    /// </summary>
    Vector3 lastWorldPosition;
    Vector3 lastLocalPosition;
    Quaternion lastWorldRotation;
    Quaternion lastLocalRotation;
    Vector3 lastWorldScale;
    Vector3 lastLocalScale;

    /// <summary>
    /// May stay null until CreateEntityLinkPorts or DeleteEntityLinkPorts allocates it; the lookup
    /// methods below then return an empty list or null.
    /// </summary>
    protected List<ScpEntityLinkPort> entityLinksPorts;
    /// <summary>
    /// The port in which this entity is itself the linked target; its links feed
    /// GetEntityLinksAsPortEntity and, through it, the modification dependants.
    /// </summary>
    protected ScpEntityLinkPort entityLinkPortAsPortEntity;

    // Modification management
    ScpModificationEventNode modificationEventNode = null;

    // Gizmo Management
    ScpGizmo gizmo = null;

    // ToolManagement
    ScpTool toolOwner = null;

    protected bool isSelected = false;

    public Action<IScpEntity> onEntityDeleted;
    public Action onRefreshUI;
    public Action onTransformChanged;
    public Action onEntityLinkAdded;
    public Action onEntityLinkRemoved;
    public Action onStartModification;
    public Action onUpdateModification;
    public Action onEndModification;
    public Action onInstantModification;

    #region Basic Accessors

    public int GetEntityID()
    {
        return entityID;
    }

    public void SetEntityID(int id)
    {
        // -1 asks for an automatic ID, which is drawn from ScpEntityManager only for registering
        // entities; otherwise the current ID is kept. Any other value is stored as given.
        if (id == -1)
        {
            if (GetShouldRegisterEntity())
            {
                entityID = ScpEntityManager.GetNextID();
            }
        }
        else
        {
            entityID = id;
        }
    }

    public virtual int GetParentEntityID()
    {
        if (hasBeenDestroyed)
            return -1;
        if (parentEntity == null)
        {
            return -1;
        }
        else
        {
            return parentEntity.GetEntityID();
        }
    }

    /// <summary>
    /// Walks up the parent chain recursively until an entity of type T is found, and returns
    /// default(T) (null for reference types) when the chain ends first.
    /// </summary>
    public T GetParentOfType<T>() where T : IScpEntity
    {
        if (parentEntity == null)
            return default(T);

        if (parentEntity is T)
        {
            return (T)parentEntity;
        }
        else
        {
            return parentEntity.GetParentOfType<T>();
        }
    }

    public string GetEntityName()
    {
        return entityName;
    }

    public virtual void SetEntityName(string newName)
    {
        entityName = newName;
        // An empty name falls back to the default, e.g. MBEntity7 for ID 7, and the GameObject is
        // renamed to match; SetProperties relies on this because its name argument defaults to
        // empty.
        if(entityName == "") { ResetEntityName();};
        gameObject.name = entityName;
    }

    public void ResetEntityName()
    {
        entityName = GetDefaultEntityName();
    }

    public bool IsVisible()
    {
        return isVisible;
    }

    public virtual void SetIsVisible(bool newIsVisible)
    {
        isVisible = newIsVisible;
        // Visibility is applied by activating or deactivating the GameObject, so a hidden entity
        // also stops receiving Unity's per-frame callbacks.
        gameObject.SetActive(isVisible);
    }

    public virtual bool IsCreationPreview()
    {
        return bIsCreationPreview;
    }

    public virtual void SetIsCreationPreview(bool isPreview)
    {
        bIsCreationPreview = isPreview;
    }

    public bool IsPreview()
    {
        return bIsPreview;
    }

    public virtual void SetIsPreview(bool isPreview)
    {
        bIsPreview = isPreview;
    }


    public virtual int GetPreviewFillingParamID()
    {
        return 20;
    }

    public virtual Vector3 GetWorldPosition()
    {
        throw new NotImplementedException();
    }

    public bool GetShouldRegisterEntity()
    {
        return shouldRegisterEntity;
    }

    public void SetShouldRegisterEntity(bool shouldRegister)
    {
        shouldRegisterEntity = shouldRegister;
    }

    public bool GetHasBeenDestroyed()
    {
        return hasBeenDestroyed;
    }

    public Vector3 GetLastWorldPosition()
    {
        return lastWorldPosition;
    }

    public Vector3 GetLastLocalPosition()
    {
        return lastLocalPosition;
    }

    public Quaternion GetLastWorldRotation()
    {
        return lastWorldRotation;
    }

    public Quaternion GetLastLocalRotation()
    {
        return lastLocalRotation;
    }

    public Vector3 GetLastWorldScale()
    {
        return lastWorldScale;
    }

    public Vector3 GetLastLocalScale()
    {
        return lastLocalScale;
    }

    /// <summary>
    /// Reads the live world position, unlike GetLastWorldPosition.
    /// </summary>
    public Vector3 position
    {
        get { return transform.position; }
    }

    #endregion

    #region Hierarchy


    public IScpEntity GetParentEntity()
    {
        return parentEntity;
    }

    // ONLY USE THIS FOR VERY SPECIAL CASES (IE gizmo)
    public void SetParentEntity(IScpEntity newParentEntity)
    {
        // The Transform is reparented only when the new parent is a MonoBehaviour entity; for any
        // other IScpEntity only the logical parent changes.
        parentEntity = newParentEntity;
        if (parentEntity is ScpMBEntity newParentMBEntity)
        {
            transform.SetParent(newParentMBEntity.transform);
        }
    }
    #endregion

    #region EntityLinkPorts

    #region EntityLinkAsHolder

    public List<ScpEntityLink2> GetEntityLinksAsHolder()
    {
        if (entityLinksPorts == null)
        {
            return new List<ScpEntityLink2>();
        }

        List<ScpEntityLink2> links = new List<ScpEntityLink2>();
        // A link can be reachable from more than one port, so the Contains check keeps each link
        // once; the check is linear for every insert.
        foreach (ScpEntityLinkPort port in entityLinksPorts)
        {
            foreach (ScpEntityLink2 currLink in port.GetLinks())
            {
                if (!links.Contains(currLink))
                {
                    links.Add(currLink);
                }
            }
        }

        return links;
    }

    public List<ScpEntityLinkPort> GetEntityLinksPorts()
    {
        return entityLinksPorts;
    }

    public ScpEntityLinkPort GetEntityLinksPort(string portName)
    {
        if (entityLinksPorts == null)
        {
            return null;
        }
        // Returns the first port whose name matches, or null.
        return entityLinksPorts.Find(port => port.GetPortName() == portName);
    }

    public List<ScpEntityLinkPort> GetEntityLinkPortInGroup(string groupName)
    {
        if (entityLinksPorts == null)
        {
            return new List<ScpEntityLinkPort>();
        }
        List<ScpEntityLinkPort> links = new List<ScpEntityLinkPort>();
        foreach (ScpEntityLinkPort port in entityLinksPorts)
        {
            if (port.IsInPortGroup(groupName))
            {
                links.Add(port);
            }
        }
        return links;
    }

    public List<ScpEntityLinkPort> GetEntityLinkPortInGroups(List<string> portGroups)
    {
        List<ScpEntityLinkPort> links = new List<ScpEntityLinkPort>();

        if (entityLinksPorts == null)
        {
            return links;
        }

        foreach (ScpEntityLinkPort port in entityLinksPorts)
        {
            // The break stops a port from being added twice when it belongs to several of the
            // requested groups.
            foreach (var portGroupName in portGroups)
            {
                if (port.IsInPortGroup(portGroupName))
                {
                    links.Add(port);
                    break;
                }
            }
        }
        return links;
    }

    public ScpEntityLinkPort GetEntityLinksPort(IScpEntity portEntity)
    {
        if (entityLinksPorts == null)
        {
            return null;
        }
        // Compares each port's target entity with the argument by reference.
        return entityLinksPorts.Find(port => port.getPortEntity() == portEntity);
    }

    public virtual void CreateEntityLinkPorts(ScpBuildingFloor buildingFloor)
    {
        if (entityLinksPorts == null)
        {
            entityLinksPorts = new List<ScpEntityLinkPort>();
        }
        // Only ports already in the list are initialized; buildingFloor is not used at this level.
        foreach (var currLinkPort in entityLinksPorts)
        {
            currLinkPort.Initialize();
        }
    }

    public virtual void DeleteEntityLinkPorts()
    {
        if (entityLinksPorts == null)
        {
            entityLinksPorts = new List<ScpEntityLinkPort>();
        }
        foreach (var currLinkPort in entityLinksPorts)
        {
            currLinkPort.Delete();
        }

        // After each port is deleted the list is emptied but kept allocated, so later lookups find
        // no ports instead of a null list.
        entityLinksPorts.Clear();
    }

    public List<ScpEntityLink2> GetEntityLinksAsHolderOfType(EEntityLinkType entityLinkType)
    {
        List<ScpEntityLink2> entityLinks = new List<ScpEntityLink2>();

        foreach (var entityLink in GetEntityLinksAsHolder())
        {
            if (entityLink.GetEntityLinkType() == entityLinkType)
            {
                entityLinks.Add(entityLink);
            }
        }

        return entityLinks;
    }

    public void RemoveAllNewLinksAsHolder()
    {
        // Deleting while iterating works here because GetEntityLinksAsHolder builds a new list on
        // each call.
        foreach (var entityLink in GetEntityLinksAsHolder())
        {
            entityLink.Delete();
        }
    }

    public void RemoveAllNewLinks()
    {
        foreach (var entityLink in GetEntityLinksAsHolder())
        {
            entityLink.Delete();
        }
    }

    public virtual bool IsLinkedTo(IScpEntity entity)
    {
        // Checks every own port against every port of the other entity and returns on the first
        // linked pair.
        foreach (var myports in GetEntityLinksPorts())
        {
            foreach (var entityPorts in entity.GetEntityLinksPorts())
            {
                if (myports.IsLinkedTo(entityPorts)) return true;
            }
        }
        return false;
    }

    public virtual bool IsLinkedToPort(ScpEntityLinkPort port)
    {
        foreach (var myports in GetEntityLinksPorts())
        {
            if (myports.IsLinkedTo(port)) return true;
        }
        return false;
    }

    /// <summary>
    /// Hook for subclasses; empty here.
    /// </summary>
    public virtual void OnLinkAdded(ScpEntityLink2 newLink)
    {
    }

    public virtual void OnLinkRemoved(ScpEntityLink2 linkToRemove)
    {
    }

    #endregion

    public ScpEntityLinkPort GetEntityLinkPortAsPortEntity()
    {
        return entityLinkPortAsPortEntity;
    }

    public void SetEntityLinkPortAsPortEntity(ScpEntityLinkPort newPortEntity)
    {
        entityLinkPortAsPortEntity = newPortEntity;
    }

    public List<ScpEntityLink2> GetEntityLinksAsPortEntity()
    {
        if (entityLinkPortAsPortEntity == null)
        {
            return new List<ScpEntityLink2>();
        }
        else
        {
            return entityLinkPortAsPortEntity.GetLinks();
        }
    }

    /// <summary>
    /// Deletes each link in which this entity is the port target.
    /// </summary>
    public void RemoveAllNewLinksAsPort()
    {
        GetEntityLinksAsPortEntity();
        foreach (var entityLink in GetEntityLinksAsPortEntity())
        {
            entityLink.Delete();
        }
    }

    #endregion

    #region Modification

    /// <summary>
    /// Builds the node lazily on first request, so any caller gets a node even if none was created
    /// before.
    /// </summary>
    public ScpModificationEventNode GetModificationEventTree()
    {
        if (modificationEventNode == null)
        {
            CreateModificationEventTree();
        }
        return modificationEventNode;
    }

    public ScpModificationEventNode CreateModificationEventTree()
    {
        IScpEntity parentEntity = GetParentEntity();
        ScpModificationEventNode parentNode = null;
        // The parent's node becomes this node's parent only when the parent lists this entity
        // among its modification dependants; otherwise the new node is created with no parent
        // node.
        if (parentEntity != null && parentEntity.GetModificationDependantEntities().Contains(this))
        {
            parentNode = parentEntity.GetModificationEventTree();
        }

        // Each node gets a fresh ID from ScpModificationTreeBuilder and this entity's priority,
        // which is 5 unless overridden.
        modificationEventNode = ScpModificationEventNode.Create(null, this, parentNode, ScpModificationTreeBuilder.GetNextID(), GetModificationTreePriority());
        return modificationEventNode;
    }

    /// <summary>
    /// Needs modificationEventNode to exist, so GetModificationEventTree or
    /// CreateModificationEventTree must run first. Edges go both ways: dependants become children
    /// of this node, and the entities this one depends on take this node as their child.
    /// </summary>
    public void LinkModificationTreeToChildren()
    {
        foreach (var child in GetModificationDependantEntities())
        {
            ScpModificationEventNode childModificationEventNode = child.GetModificationEventTree();
            if (childModificationEventNode != null)
            {
                modificationEventNode.AddChild(childModificationEventNode);
            }
        }

        foreach (var child in GetChildrenEntitiesFromWhichThisDepends())
        {
            ScpModificationEventNode childModificationEventNode = child.GetModificationEventTree();
            if (childModificationEventNode != null)
            {
                childModificationEventNode.AddChild(modificationEventNode);
            }
        }
    }

    public virtual int GetModificationTreePriority()
    {
        return 5;
    }

    #endregion

    #region Gizmos

    /// <summary>
    /// Lists this entity's gizmo followed by that gizmo's own sub-gizmos, so a gizmo must be set
    /// first.
    /// </summary>
    public virtual List<ScpGizmo> GetAllSubGizmos()
    {
        List<ScpGizmo> gizmos = new List<ScpGizmo>();
        gizmos.Add(gizmo);
        gizmos.AddRange(GetGizmo().GetAllSubGizmos());
        return gizmos;
    }

    public T GetGizmo<T>() where T : ScpGizmo
    {
        return gizmo as T;
    }

    public ScpGizmo GetGizmo()
    {
        return gizmo;
    }

    public void SetGizmo(ScpGizmo newGizmo)
    {
        gizmo = newGizmo;
        if (gizmo != null)
        {
            // When the gizmo is deleted, the entity clears its reference through SetGizmo(null),
            // which adds no handler for null.
            gizmo.onEntityDeleted += (IScpEntity gizmo) => { SetGizmo(null); };
        }
    }

    public void ResetGizmo()
    {
        gizmo = null;
    }

    #endregion

    #region ToolOnwerShip

    public ScpTool GetToolOwner()
    {
        return toolOwner;
    }

    public T GetToolOwner<T>() where T : ScpTool
    {
        return toolOwner as T;
    }

    /// <summary>
    /// The tool is registered only when the entity should register and the tool is non-null;
    /// ResetEntity makes the matching UnregisterEntity call.
    /// </summary>
    public virtual void SetToolOwner(ScpTool newToolOwner)
    {
        toolOwner = newToolOwner;
        if (GetShouldRegisterEntity())
        {
            if (toolOwner != null)
            {
                toolOwner.RegisterEntity(this);
            }
        }
    }

    public virtual EToolName GetToolName()
    {
        return EToolName.NONE;
    }

    #endregion

    #region Utility Functions

    public virtual string GetHierarchyIconClassName()
    {
        return "none";
    }

    public Action<IScpEntity> GetOnEntityDeleted()
    {
        return onEntityDeleted;
    }

    /// <summary>
    /// Unity calls this when the GameObject is destroyed; because of Delete's hasBeenDestroyed
    /// guard, nothing happens if Delete already ran and caused the destruction.
    /// </summary>
    public virtual void OnDestroy()
    {
        Delete();
        hasBeenDestroyed = true;
    }
    #endregion


    /// <summary>
    /// Sets the parent (reparenting the Transform for MonoBehaviour parents), then the name, then
    /// the tool owner; the tool is registered only if shouldRegisterEntity is already true.
    /// </summary>
    public void SetProperties(IScpEntity parentEntity, string entityName = "", ScpTool toolOwner = null)
    {
        SetParentEntity(parentEntity);
        SetEntityName(entityName);
        SetToolOwner(toolOwner);
    }

    #region Initialize/Destroy

    public virtual void PreInitialize()
    {
        _hasBeenPreInitialized = true;
    }

    /// <summary>
    /// Registration must be enabled before this call for the entity to reach ScpEntityManager and
    /// its parent floor. Listeners are bound before the initialized flag is set, and the undo/redo
    /// edit is recorded last.
    /// </summary>
    public virtual void Initialize()
    {
        if(GetShouldRegisterEntity())
        {
            RegisterToManager();
        }

        BindListeners();
        _hasBeenInitialized = true;

        if(ShouldSupportUndoRedo())
        {
            EntityEdited();
        }
    }

    public bool HasBeenPreInitialized()
    {
        return _hasBeenPreInitialized;
    }

    public bool HasBeenInitialized()
    {
        return _hasBeenInitialized;
    }

    public virtual void BindListeners()
    {
    }

    public virtual void UnbindListeners()
    {
    }

    /// <summary>
    /// Marks the entity destroyed first to block re-entry, then notifies onEntityDeleted
    /// subscribers, drops event subscriptions, deletes the modification node, resets state and
    /// links, deletes the gizmo and destroys the GameObject.
    /// </summary>
    public virtual void Delete()
    {
        if(hasBeenDestroyed) { return; }
        hasBeenDestroyed = true;
        onEntityDeleted?.Invoke(this);
        
        ScpEventHelpers.UnsubscribeObject(this);
        GetModificationEventTree()?.Delete();
        ResetEntity();

        if(GetGizmo() != null)
        {
            GetGizmo().Delete();
        }

        // Test mode stops here and leaves the GameObject alive.
        if (ScpStateManager.IsInTestMode()) { return; }

        Destroy(gameObject);
    }

    /// <summary>
    /// Clears both initialization flags so the entity can be initialized again, unbinds listeners,
    /// records an undo/redo edit, deletes its link ports, unregisters from its tool and removes its
    /// ID from ScpEntityManager.
    /// </summary>
    public virtual void ResetEntity()
    {
        _hasBeenPreInitialized = false;
        _hasBeenInitialized = false;
        UnbindListeners();

        if (ShouldSupportUndoRedo())
        {
            EntityEdited();
        }
        DeleteEntityLinkPorts();
        if(GetToolOwner() != null)
        {
            GetToolOwner().UnregisterEntity(this);
        }
        GetModificationEventTree()?.Delete();

        ScpEntityManager.RemoveEntity(GetEntityID());
    }

    #endregion

    #region Getters/Setters

    /// <summary>
    /// Each setter captures the previous value before writing and then fires onTransformChanged
    /// once; e.g. moving from (0,0,0) to (1,0,0) leaves GetLastWorldPosition at (0,0,0).
    /// </summary>
    public void SetWorldPosition(Vector3 newPosition)
    {
        lastWorldPosition = transform.position;
        transform.position = newPosition;
        onTransformChanged?.Invoke();
    }

    public void SetLocalPosition(Vector3 newPosition)
    {
        lastLocalPosition = transform.localPosition;
        transform.localPosition = newPosition;
        onTransformChanged?.Invoke();
    }

    public void SetWorldRotation(Quaternion newRotation)
    {
        lastWorldRotation = transform.rotation;
        transform.rotation = newRotation;
        onTransformChanged?.Invoke();
    }

    public void SetLocalRotation(Quaternion newRotation)
    {
        lastLocalRotation = transform.localRotation;
        transform.localRotation = newRotation;
        onTransformChanged?.Invoke();
    }

    public void SetWorldScale(Vector3 newScale)
    {
        lastWorldScale = transform.localScale;
        transform.localScale = newScale;
        onTransformChanged?.Invoke();
    }

    public void SetLocalScale(Vector3 newScale)
    {
        lastLocalScale = transform.localScale;
        transform.localScale = newScale;
        onTransformChanged?.Invoke();
    }


    #endregion

    #region Selection

    public bool IsSelected()
    {
        return isSelected;
    }

    /// <summary>
    /// The gizmo becomes ACTIVE only if there is no tool owner or the owner's tool is active;
    /// otherwise its mode is left as it was.
    /// </summary>
    public virtual void OnSelected()
    {
        isSelected = true;

        if (gizmo != null)
        {
            if (GetToolOwner() == null || GetToolOwner().IsToolActive())
            {
                gizmo.SetGizmoMode(EGizmoMode.ACTIVE);
            }
        }
    }

    public virtual void OnUnselected()
    {
        isSelected = false;

        if (gizmo != null)
        {
            // On deselection the gizmo turns PASSIVE under the same condition and DISABLED
            // otherwise, which also removes it from GetModificationDependantEntities.
            EGizmoMode gizmoMode = (GetToolOwner() == null || GetToolOwner().IsToolActive()) ? EGizmoMode.PASSIVE : EGizmoMode.DISABLED;
            gizmo.SetGizmoMode(gizmoMode);
        }
    } 
    #endregion

    #region Save/Load

    /// <summary>
    /// Registers with ScpEntityManager first, then with the parent when that parent is a building
    /// floor.
    /// </summary>
    public void RegisterToManager()
    {
        ScpEntityManager.RegisterEntity(this);

        if(this is ScpWall)
        {
            ScpLog.Debug("");
        }

        var buildingFloor = GetParentEntity() as ScpBuildingFloor;

        if(buildingFloor != null)
        {
            buildingFloor.RegisterEntity(this);
        }

    }

    public virtual void Save()
    {
    }

    public virtual void Load()
    {
    }

    public virtual ScpEntityKeyInfos GetKeyInfos()
    {
        return null;
    }
    #endregion

    #region Undo/Redo

    public virtual bool ShouldSupportUndoRedo()
    {
        return false;
    }

    /// <summary>
    /// Both guards must pass, so entities that are unregistered or lack undo/redo support record
    /// nothing. The edit is reported by entity ID and then passed to every link this entity holds.
    /// </summary>
    public virtual void EntityEdited()
    {
        if (!GetShouldRegisterEntity())
            return;

        if (!ShouldSupportUndoRedo())
            return;

        ScpUndoRedoManager.EntityEdited(GetEntityID());

        foreach (var link in GetEntityLinksAsHolder())
        {
            link.EntityEdited();
        }
    }
    #endregion

    #region Entity Description

    public virtual string GetDefaultEntityName()
    {
        // The default name is the prefix plus the ID; ID 12 gives MBEntity12, and an unassigned ID
        // gives MBEntity-1.
        return "MBEntity" + GetEntityID().ToString();
    }

    public virtual string GetDescription()
    {
        return GetDefaultEntityName();
    }

    public virtual void RefreshUI()
    {
        onRefreshUI?.Invoke();
    }
    #endregion

    #region Entity Behavior

    public virtual bool ShouldSendModificationToChild(IScpEntity childEntity)
    {
        return true;
    }

    public virtual bool CleanDependencies(IScpEntity sourceEntity)
    {
        return false;
    }

    /// <summary>
    /// Dependants are the links that target this entity as a port entity, plus the gizmo unless it
    /// is DISABLED. CreateModificationEventTree on each dependant checks this list to decide
    /// whether to hang its node under this one.
    /// </summary>
    public virtual List<IScpEntity> GetModificationDependantEntities()
    {
        List<IScpEntity> dependantEntities = new List<IScpEntity>();

        foreach (var link in GetEntityLinksAsPortEntity())
        {
            dependantEntities.Add(link);
        }

        if (gizmo != null && gizmo.GetGizmoMode() != EGizmoMode.DISABLED)
        {
            dependantEntities.Add(gizmo);
        }

        return dependantEntities;
    }

    public virtual List<IScpEntity> GetChildrenEntitiesFromWhichThisDepends()
    {
        return new List<IScpEntity>();
    }

    public virtual void OnStartModification(IScpEntity sourceEntity)
    {
        onStartModification?.Invoke();
    }

    public virtual void OnUpdateModification(IScpEntity sourceEntity)
    {
        // The measurement wraps the event call, so listener cost is profiled under this label.
        ScpProfiler.StartMeasurement("mbentity OnUpdateModification");
        onUpdateModification?.Invoke();
        ScpProfiler.EndCurrentMeasurement();
    }

    public virtual void OnEndModification(IScpEntity sourceEntity)
    {
        onEndModification?.Invoke();
    }

    /// <summary>
    /// Does nothing outside the PLAYING state; otherwise it runs this entity's modification tree,
    /// built on demand, through a new ScpModificationTreeExecutionManager.
    /// </summary>
    public virtual void InstantModify()
    {
        if(ScpStateManager.GetGameState() != EGameState.PLAYING)
        {
            return;
        }
        ScpModificationTreeExecutionManager modificationManager = new ScpModificationTreeExecutionManager(GetModificationEventTree());
        modificationManager.InstantModify();
    }

    public virtual void OnInstantModification(IScpEntity sourceEntity)
    {
        onInstantModification?.Invoke();
    }

    /// <summary>
    /// Returns true by default, so an entity counts as changed unless a subclass overrides this.
    /// </summary>
    public virtual bool HasChangedSinceLastModification()
    {
        return true;
    }

    #endregion


    #region Inspector

    public virtual ScpInspectorDescriptor GetInspectorDescriptor()
    {
        // Logs a warning and returns null by default; entities with an inspector override this.
        ByteCobra.Logging.Log.Warning("GetInspectorDescriptor not implemented");
        return null;
    }

    #endregion

}
