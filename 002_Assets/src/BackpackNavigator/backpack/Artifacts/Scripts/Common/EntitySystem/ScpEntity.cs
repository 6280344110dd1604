using ByteCobra.Logging;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base entity. It holds the ID, parent, name, link ports, gizmo and tool owner. It also drives
/// registration, undo/redo notification and the modification event tree.
/// </summary>
public class ScpEntity : IScpEntity
{
    /// <summary>
    /// -1 means no ID has been assigned. GetParentEntityID also returns -1, meaning no parent.
    /// </summary>
    private int entityID = -1;
    /// <summary>
    /// When false, the entity stays out of the entity manager, the tool owner's registry and
    /// undo/redo.
    /// </summary>
    private bool shouldRegisterEntity = false;

    protected IScpEntity parentEntity = null;

    protected string entityName = "Entity";
    protected bool isVisible = true;

    #region Flags functions
    bool _hasBeenPreInitialized = false;
    bool _hasBeenInitialized = false;

    protected bool bIsCreationPreview = false;
    protected bool bIsPreview = false;
    #endregion

    #region Entity Links

    // Each entity link port represents a set of links between entities.
    // An entity has potentially many entity link ports, each for different than others but each link of an entity link group is similar.
    // Example, a door has two ports : two points of entry from each side.
    // Any other entity may link itself to one of these ports, but not both, because
    // all these links are in the same "group". However, another entity("switch")
    // may link itself or not to all the existing ports, because it belongs to another group.
    protected List<ScpEntityLinkPort> entityLinksPorts;
    // For I/O systems, each entity is considered as a port on its own, so it is able to store
    // as an entity port the links targeting it.
    protected ScpEntityLinkPort entityLinkPortAsPortEntity;

    #endregion

    #region Modification algorithm

    ScpModificationEventNode modificationEventNode;

    #endregion

    #region Geometrical editor

    private ScpGizmo gizmo;
    private ScpTool toolOwner;

    private bool isSelected;

    #endregion


    public Action<IScpEntity> onEntityDeleted;
    public Action onRefreshUI;
    public Action onEntityLinkAdded;
    public Action onEntityLinkRemoved;
    public Action onStartModification;
    public Action onUpdateModification;
    public Action onEndModification;
    public Action onInstantModification;

    #region Getters/Setters
    public int GetEntityID()
    {
        return entityID;
    }

    public void SetEntityID(int id)
    {
        // -1 asks for a fresh ID. Only registered entities draw one from the manager; an
        // unregistered entity keeps -1.
        if (id == -1 && GetShouldRegisterEntity())
        {
            entityID = ScpEntityManager.GetNextID();
        }
        else
        {
            entityID = id;
        }
    }

    public IScpEntity GetParentEntity()
    {
        return parentEntity;
    }

    public int GetParentEntityID()
    {
        if (parentEntity == null)
        {
            return -1;
        }
        else
        {
            return parentEntity.GetEntityID();
        }
    }

    public virtual void SetParentEntity(IScpEntity newParentEntity)
    {
        parentEntity = newParentEntity;
    }

    /// <summary>
    /// Walks up the parent chain and returns the nearest ancestor of type T, or default when none
    /// matches. The entity itself is never tested, only its ancestors.
    /// </summary>
    public T GetParentOfType<T>() where T : IScpEntity
    {
        if (parentEntity == null)
        {
            return default(T);
        }
        else
        {
            T pa;
            if (parentEntity is T pae)
            {
                pa = pae;
            }
            else
            {
                pa = parentEntity.GetParentOfType<T>();
            }
            return pa;
        }
    }

    public string GetEntityName()
    {
        return entityName;
    }

    /// <summary>
    /// An empty name is replaced by the default name, for example "Entity12" for ID 12. A null name
    /// is not treated as empty.
    /// </summary>
    public virtual void SetEntityName(string newName)
    {
        entityName = newName;
        if (entityName == "")
        {
            ResetEntityName();
        }
    }

    public void ResetEntityName()
    {
        entityName = GetDefaultEntityName();
    }

    public bool IsVisible()
    {
        return isVisible;
    }

    public virtual void SetIsVisible(bool visible)
    {
        isVisible = visible;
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

    public void SetIsPreview(bool newIsPreview)
    {
        bIsPreview = newIsPreview;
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

    /// <summary>
    /// Gets the combined list of all the links with this ScpEntity.
    /// A specific port is not required.
    /// </summary>
    /// <returns></returns>
    public List<ScpEntityLink2> GetEntityLinksAsHolder()
    {
        // Before any port list exists this returns an empty list, not null.
        if (entityLinksPorts == null)
        {
            return new List<ScpEntityLink2>();
        }

        // A link reachable from several ports is listed only once. Contains is a linear scan, so
        // the work grows with the square of the link count.
        List<ScpEntityLink2> relatedLinks = new List<ScpEntityLink2>();
        foreach (ScpEntityLinkPort port in entityLinksPorts)
        {
            foreach (ScpEntityLink2 link in port.GetLinks())
            {
                if (!relatedLinks.Contains(link))
                {
                    relatedLinks.Add(link);
                }
            }
        }
        return relatedLinks;
    }

    /// <summary>
    /// May return null until CreateEntityLinkPorts or DeleteEntityLinkPorts has created the list.
    /// </summary>
    public List<ScpEntityLinkPort> GetEntityLinksPorts()
    {
        return entityLinksPorts;
    }
    
    /// <summary>
    /// Returns the first port with that name, or null.
    /// </summary>
    public ScpEntityLinkPort GetEntityLinksPort(string portName)
    {
        if (entityLinksPorts == null)
        {
            return null;
        }

        return entityLinksPorts.Find((port) =>
        {
            return port.GetPortName() == portName;
        });
    }

    
    /// <summary>
    /// Precondition: the port list must already exist.
    /// </summary>
    public List<ScpEntityLinkPort> GetEntityLinkPortInGroup(string groupName)
    {
        List<ScpEntityLinkPort> linkPorts = new List<ScpEntityLinkPort>();
        foreach (ScpEntityLinkPort linkPort in entityLinksPorts)
        {
            if (linkPort.IsInPortGroup(groupName))
            {
                linkPorts.Add(linkPort);
            }
        }
        return linkPorts;
    }
    
    /// <summary>
    /// A port that belongs to several of the groups is added once, because of the break.
    /// </summary>
    public List<ScpEntityLinkPort> GetEntityLinkPortInGroups(List<string> portGroups)
    {
        List<ScpEntityLinkPort> linkPorts = new List<ScpEntityLinkPort>();
        foreach (ScpEntityLinkPort linkPort in entityLinksPorts)
        {
            foreach (string portGroup in portGroups)
            {
                if (linkPort.IsInPortGroup(portGroup))
                {
                    linkPorts.Add(linkPort);
                    break;
                }
            }
        }
        return linkPorts;
    }

    /// <summary>
    /// Matches the port's entity by reference and returns the first match, or null.
    /// </summary>
    public ScpEntityLinkPort GetEntityLinksPort(IScpEntity portEntity)
    {
        if (entityLinksPorts == null)
        {
            return null;
        }

        return entityLinksPorts.Find((port) =>
        {
            return port.getPortEntity() == portEntity;
        });
    }

    public virtual void OnLinkAdded(ScpEntityLink2 newLink)
    {

    }

    public virtual void OnLinkRemoved(ScpEntityLink2 linkToRemove)
    {

    }

    public ScpEntityLinkPort GetEntityLinkPortAsPortEntity()
    {
        return entityLinkPortAsPortEntity;
    }

    public void SetEntityLinkPortAsPortEntity(ScpEntityLinkPort port)
    {
        entityLinkPortAsPortEntity = port;
    }

    /// <summary>
    /// These are links that target this entity as a port, as opposed to links held through its own
    /// ports.
    /// </summary>
    public List<ScpEntityLink2> GetEntityLinksAsPortEntity()
    {
        if (entityLinkPortAsPortEntity == null)
        {
            return new List<ScpEntityLink2>();
        }
        return entityLinkPortAsPortEntity.GetLinks();
    }

    public void RemoveAllNewLinksAsPort()
    {
        foreach (ScpEntityLink2 link in GetEntityLinksAsPortEntity())
        {
            link.Delete();
        }
    }

    /// <summary>
    /// Get all links this ScpEntity has, for a specific link type.
    /// </summary>
    /// <param name="entityLinkType"></param>
    /// <returns></returns>
    public List<ScpEntityLink2> GetEntityLinksAsHolderOfType(EEntityLinkType entityLinkType)
    {
        List<ScpEntityLink2> linksOfType = new List<ScpEntityLink2>();
        foreach(ScpEntityLink2 entityLink in GetEntityLinksAsHolder())
        {
            if(entityLink.GetEntityLinkType() == entityLinkType)
            {
                linksOfType.Add(entityLink);
            }
        }
        return linksOfType;
    }

    /// <summary>
    /// Called after initializing the links ports. Each derived entity can set which links determines each entity link.
    /// For example, a door may have two ports, like two points of entrance from each side.
    /// </summary>
    public virtual void CreateEntityLinkPorts(ScpBuildingFloor buildingFloor)
    {
        // Only ports already in the list get Initialize; a port added after this call does not.
        if(entityLinksPorts == null)
        {
            entityLinksPorts = new List<ScpEntityLinkPort>();
        }

        foreach(ScpEntityLinkPort linkPort in entityLinksPorts)
        {
            linkPort.Initialize();
        }
    }

    /// <summary>
    /// Deletes all ScpEntityLinkPorts of this entity.
    /// </summary>
    public virtual void DeleteEntityLinkPorts()
    {
        // A null list is replaced so the list is always non-null after deletion.
        if(entityLinksPorts == null)
        {
            entityLinksPorts = new List<ScpEntityLinkPort>();
        }

        // Each port is deleted before the list is cleared, so no port is dropped without its
        // Delete.
        foreach(ScpEntityLinkPort linkPort in entityLinksPorts)
        {
            linkPort.Delete();
        }
        entityLinksPorts.Clear();
    }

    /// <summary>
    /// Remove all links this ScpEntity has with other ScpEntities.
    /// </summary>
    public void RemoveAllNewLinksAsHolder()
    {
        foreach (ScpEntityLink2 link in GetEntityLinksAsHolder())
        {
            link.Delete();
        }
    }

    /// <summary>
    /// True if any of this entity's ports is linked to any port of the other entity. Every pair of
    /// ports is compared.
    /// </summary>
    public virtual bool IsLinkedTo(IScpEntity entity)
    {
        foreach (ScpEntityLinkPort linkPort in GetEntityLinksPorts())
        {
            foreach (ScpEntityLinkPort linkPort2 in entity.GetEntityLinksPorts())
            {
                if(linkPort.IsLinkedTo(linkPort2))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public virtual bool IsLinkedToPort(ScpEntityLinkPort port)
    {
        foreach(ScpEntityLinkPort linkPort in GetEntityLinksPorts())
        {
            if(linkPort.IsLinkedTo(port))
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region Modification algorithm

    /// <summary>
    /// The tree is built lazily on first request.
    /// </summary>
    public ScpModificationEventNode GetModificationEventTree()
    {
        if(modificationEventNode == null)
        {
            CreateModificationEventTree();
        }

        return modificationEventNode;
    }

    /// <summary>
    /// Create the modification event tree associated to this Composite. This tree will link sub-components event trees, link event trees of ports composites, and event tree of parent entity composite.
    /// </summary>
    public ScpModificationEventNode CreateModificationEventTree()
    {
        // The parent's tree becomes this node's parent only when the parent lists this entity
        // among its modification dependants. Otherwise this node is a root.
        IScpEntity parentEntity = GetParentEntity();
        ScpModificationEventNode parentEventTree = null;
        if (parentEntity != null)
        {
            if(parentEntity.GetModificationDependantEntities().Contains(this))
            {
                parentEventTree = parentEntity.GetModificationEventTree();
            }
        }

        // Each call creates a new node with a fresh tree ID.
        modificationEventNode = ScpModificationEventNode.Create(
            null,
            this,
            parentEventTree,
            ScpModificationTreeBuilder.GetNextID(),
            GetModificationTreePriority()
        );

        return modificationEventNode;
    }

    /// <summary>
    /// For sub-event trees, this composite is linked to its children as the source event, and its children event tree and ports event trees as 
    /// children of this sub trees.
    /// </summary>
    public void LinkModificationTreeToChildren()
    {
        // The composite is the parent of its sub-components(only added if its dependant entities includes it) 
        // in the event composite, in the case of a hierarchical link of modifications
        foreach (IScpEntity dependantEntity in GetModificationDependantEntities())
        {
            ScpModificationEventNode dependantEntityEventTree = dependantEntity.GetModificationEventTree();
            if (dependantEntityEventTree != null)
            {
                modificationEventNode.AddChild(dependantEntityEventTree);
            }
        }

        // The composite becomes the child of ports compositions in the event composite
        foreach (IScpEntity childrenEntity in GetChildrenEntitiesFromWhichThisDepends())
        {
            ScpModificationEventNode childEventTree = childrenEntity.GetModificationEventTree();
            if (childEventTree != null)
            {
                childEventTree.AddChild(modificationEventNode);
            }
        }
    }


    /// <summary>
    /// Default priority handed to the node when the tree is created. Subclasses may override it.
    /// </summary>
    public virtual int GetModificationTreePriority()
    {
        return 5;
    }

    #endregion

    /// <summary>
    /// Precondition: a gizmo must be set.
    /// </summary>
    public virtual List<ScpGizmo> GetAllSubGizmos()
    {
        List<ScpGizmo> gizmos = new List<ScpGizmo>();
        gizmos.Add(GetGizmo());
        gizmos.AddRange(GetGizmo().GetAllSubGizmos());
        return gizmos;
    }

    #region Geometrical editor
    public T GetGizmo<T>() where T : ScpGizmo
    {
        return gizmo as T;
    }
    public ScpGizmo GetGizmo()
    {
        return gizmo;
    }
    public void ResetGizmo()
    {
        gizmo = null;
    }
    /// <summary>
    /// When the gizmo is deleted, the handler below clears it from this entity.
    /// </summary>
    public void SetGizmo(ScpGizmo newGizmo)
    {
        gizmo = newGizmo;
        if (gizmo != null)
        {
            gizmo.onEntityDeleted += ((IScpEntity gizmo) =>
            {
               SetGizmo(null);
            });
        } 
    }


    public ScpTool GetToolOwner()
    {
        return toolOwner;
    }

    public T GetToolOwner<T>() where T : ScpTool
    {
        return toolOwner as T;
    }

    /// <summary>
    /// The entity is registered with the tool only if it is itself registered. Passing null clears
    /// the owner.
    /// </summary>
    public virtual void SetToolOwner(ScpTool newToolOwner)
    {
        toolOwner = newToolOwner;

        if(GetShouldRegisterEntity())
        {
            toolOwner?.RegisterEntity(this);
        }
    }

    public virtual EToolName GetToolName()
    {
        return EToolName.NONE;
    }

    public virtual string GetHierarchyIconClassName()
    {
        return "none";
    }

    #endregion

    #region Initialization
    /// <summary>
    /// Base method that creates an entity.
    /// </summary>
    public void SetProperties(IScpEntity parentEntity, string entityName = "", ScpTool toolOwner=null)
    {
        // The tool owner is assigned directly, bypassing SetToolOwner, so no registration with the
        // tool happens here.
        SetParentEntity(parentEntity);
        SetEntityName(entityName);
        this.toolOwner = toolOwner;
    }

    public virtual void PreInitialize()
    {
        _hasBeenPreInitialized = true;
    }

    /// <summary>
    /// Initializes this ScpEntity.
    /// It will register this entity and bind all of its listeners for this entity.
    /// </summary>
    public virtual void Initialize()
    {
        // Registration comes before listeners and the undo/redo notification. The initialized flag
        // is set last.
        if (GetShouldRegisterEntity())
        {
            RegisterToManager();
        }

        BindListeners();

        if(ShouldSupportUndoRedo())
        {
            EntityEdited();
        }

        _hasBeenInitialized = true;
    }

    public bool HasBeenPreInitialized()
    {
        return _hasBeenPreInitialized;
    }

    public bool HasBeenInitialized()
    {
        return _hasBeenInitialized;
    }

    /// <summary>
    /// Binds all listeners related to this entity.
    /// </summary>
    public virtual void BindListeners()
    {

    }

    /// <summary>
    /// Unbinds all listeners related to this entity.
    /// </summary>
    public virtual void UnbindListeners()
    {
        ScpEventHelpers.UnsubscribeObject(this);
    }
    #endregion

    #region Deletion
    public virtual void Delete()
    {
        // Subscribers are notified first, while the entity is still registered and its links still
        // exist.
        onEntityDeleted?.Invoke(this);

        GetModificationEventTree()?.Delete();
        ResetEntity();

        if (GetGizmo() != null)
        {
            // The gizmo is deleted last. Its onEntityDeleted handler from SetGizmo then clears
            // this entity's reference.
            GetGizmo().Delete();
        }
    }

    public virtual void ResetEntity()
    {
        // Flags are cleared first so the entity reads as uninitialized during teardown.
        _hasBeenPreInitialized = false;
        _hasBeenInitialized = false;
        UnbindListeners();

        // Undo/redo is notified before the ports are deleted, so EntityEdited still reaches the
        // held links.
        if (ShouldSupportUndoRedo())
        {
            EntityEdited();
        }
        
        GetModificationEventTree()?.Delete();
        DeleteEntityLinkPorts();

        if (GetShouldRegisterEntity())
        {
            ScpEntityManager.RemoveEntity(GetEntityID());
        }

        if (GetToolOwner() != null)
        {
            GetToolOwner().UnregisterEntity(this);
        }

        // Removed from every selection type.
        ScpEntitySelector.RemoveFromSelection(this, ESelectionType.ALL, true);

        ScpEntityManager.RemoveEntity(GetEntityID());
    }
    #endregion

    #region Selection
    public bool IsSelected()
    {
        return isSelected;
    }

    /// <summary>
    /// Called when this entity is selected. Also triggered if it is selected during play Mode.
    /// </summary>
    public virtual void OnSelected()
    {
        // The gizmo becomes active only while its tool is active. With a gizmo set, a tool owner
        // must be set too.
        isSelected = true;
        
        if (gizmo != null && GetToolOwner().IsToolActive())
        {
            gizmo.SetGizmoMode(EGizmoMode.ACTIVE);
        }
    }

    /// <summary>
    /// Called when this entity is unselected.
    /// </summary>
    public virtual void OnUnselected()
    {
        isSelected = false;

        if (gizmo != null)
        {
            // A deselected gizmo stays passive while its tool is active; otherwise it is disabled.
            EGizmoMode mode = GetToolOwner().IsToolActive() ? EGizmoMode.PASSIVE : EGizmoMode.DISABLED;
            gizmo.SetGizmoMode(mode);
        }
    }
    #endregion

    #region Load/Save
    /// <summary>
    /// Register this entity to entity manager.
    /// </summary>
    public void RegisterToManager()
    {
        ScpEntityManager.RegisterEntity(this);
        // Entities whose direct parent is a floor are also registered on that floor. Deeper
        // descendants are not.
        if (GetParentEntity() is ScpBuildingFloor floor)
        {
            floor.RegisterEntity(this);
        }
    }

    public virtual void Save()
    {

    }

    public virtual void Load()
    {
    }

    /// <summary>
    /// Returns the keyinfos that are serialized to Json of this type of entity.
    /// </summary>
    /// <returns></returns>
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

    public virtual void EntityEdited()
    {
        // Both conditions are required; an unregistered entity has no undo/redo record.
        if (!GetShouldRegisterEntity() || !ShouldSupportUndoRedo())
        {
            return;
        }

        ScpUndoRedoManager.EntityEdited(GetEntityID());

        // Entity links are source entity of undoable modifications. Apply transform each time the holder entity is modified.
        foreach(ScpEntityLink2 link in GetEntityLinksAsHolder())
        {
            link.EntityEdited();
        }
    }
    #endregion

    #region Description
    public virtual string GetDefaultEntityName()
    {
        // For example "Entity7", or "Entity-1" before an ID is assigned.
        return "Entity" + GetEntityID();
    }

    public virtual string GetDescription()
    {
        return GetDefaultEntityName();
    }
    #endregion

    public virtual void RefreshUI()
    {
        onRefreshUI?.Invoke();
    }
    #region Modification management

    public virtual bool ShouldSendModificationToChild(IScpEntity childEntity)
    {
        return true;
    }

    /// <summary>
    /// Returns whether the entity is dependant on the source entity, and has yet consider that the modification is done
    /// Thus, remove the dependency.
    /// </summary>
    /// <param name="sourceEntity"></param>
    public virtual bool CleanDependencies(IScpEntity sourceEntity)
    {
        return false;
    }

    /// <summary>
    /// These dependants become child nodes in LinkModificationTreeToChildren. They also decide
    /// whether a parent's tree adopts this node in CreateModificationEventTree.
    /// </summary>
    public virtual List<IScpEntity> GetModificationDependantEntities()
    {
        List<IScpEntity> res = new List<IScpEntity>();

        // Get all entity links
        foreach (ScpEntityLink2 entityLink in GetEntityLinksAsPortEntity())
        {
            res.Add(entityLink);
        }

        // Get gizmo if it is intended to be visible
        if (GetGizmo() != null)
        {
            if (GetGizmo().GetGizmoMode() != EGizmoMode.DISABLED)
            {
                res.Add(GetGizmo());
            }
        }

        return res;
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
        onUpdateModification?.Invoke();
    }

    public virtual void OnEndModification(IScpEntity sourceEntity)
    {
        onEndModification?.Invoke();
    }


    public virtual void InstantModify()
    {
        // Instant modification runs only in the PLAYING state; otherwise nothing happens.
        if (ScpStateManager.GetGameState() != EGameState.PLAYING)
        {
            return;
        }
        // A new manager is used per call, over this entity's tree (built on demand).
        ScpModificationTreeExecutionManager instantModificationManager = new ScpModificationTreeExecutionManager(GetModificationEventTree());
        instantModificationManager.InstantModify();
    }

    public virtual void OnInstantModification(IScpEntity sourceEntity)
    {
        onInstantModification?.Invoke();
    }

    /// <summary>
    /// Returns whether this entity has changed since the execution of its modification tree.
    /// </summary>
    /// <returns></returns>
    public virtual bool HasChangedSinceLastModification()
    {
        // By default the base entity always reports a change.
        return true;
    }
    #endregion

    #region Inspector
    public virtual ScpInspectorDescriptor GetInspectorDescriptor()
    {
        Log.Warning("GetInspectorDescriptor not implemented");
        return null;
    }
    #endregion
}
