using System.Collections.Generic;
using UnityEngine;
using AggroBird.UnityExtend;

//Cette interface représente chaque entité qui composera le design d'un bâtiment
//Par exemple : les murs, sols, stairs, piliers etc.
public interface IScpEntity 
{
    /// <summary>
    /// None of these members has a default body, so an implementer must provide every one of them.
    /// </summary>
    public int GetEntityID();
    public void SetEntityID(int id);

    /// <summary>
    /// The parent is exposed both as an entity and as an ID. The interface itself does not tie the
    /// two together.
    /// </summary>
    public IScpEntity GetParentEntity();
    public int GetParentEntityID();
    public void SetParentEntity(IScpEntity newParentEntity);
    public T GetParentOfType<T>() where T : IScpEntity;

    public string GetDefaultEntityName();
    public string GetEntityName();
    public void SetEntityName(string newName);
    public bool IsVisible();
    public void SetIsVisible(bool visible);
    public string GetDescription();

    public Vector3 GetWorldPosition();

    public void RegisterToManager();
    public bool GetShouldRegisterEntity();
    public void SetShouldRegisterEntity(bool shouldRegister);

    /// <summary>
    /// Pre-initialization and initialization have separate flags, so each stage can be checked on
    /// its own.
    /// </summary>
    public bool HasBeenPreInitialized();
    public bool HasBeenInitialized();
    public void PreInitialize();
    public void Initialize();
    public void BindListeners();
    public void UnbindListeners();
    public void Load();
    public void Save();
    public void Delete();
    public void ResetEntity();

    /* ENTITY LINK 2 */
    // We get only links which we're part of
    public List<ScpEntityLink2> GetEntityLinksAsHolder();
    // We get only links which we're part of, by link type
    public List<ScpEntityLink2> GetEntityLinksAsHolderOfType(EEntityLinkType entityLinkType);
    // We clear all links which we're part of
    public void RemoveAllNewLinksAsHolder();

    /* ENTITY LINK PORT */
    public ScpEntityLinkPort GetEntityLinkPortAsPortEntity();
    public void SetEntityLinkPortAsPortEntity(ScpEntityLinkPort port);
    
    // Entity Link Port which accepts links
    public List<ScpEntityLinkPort> GetEntityLinksPorts();

    // Returns entity link port that links to the requested entity from the entity port list
    public ScpEntityLinkPort GetEntityLinksPort(string portName);

    // Returns entity link ports that has specific group
    public List<ScpEntityLinkPort> GetEntityLinkPortInGroup(string groupName);
    /// <summary>
    /// This is the list form of GetEntityLinkPortInGroup, taking several group names in one call.
    /// </summary>
    public List<ScpEntityLinkPort> GetEntityLinkPortInGroups(List<string> portGroups);

    // Returns entity link port that links to the requested entity from the entity port list
    public ScpEntityLinkPort GetEntityLinksPort(IScpEntity portEntity);
    
    // To be created after the floor is created
    public void CreateEntityLinkPorts(ScpBuildingFloor buildingFloor);
    
    // To be called when a link is added in down relationships (i.e. this link belongs now to us and we're holder of this link)
    public void OnLinkAdded(ScpEntityLink2 newLink);

    // To be called when a link is removed in down relationships (i.e. we're not links holder anymore)
    public void OnLinkRemoved(ScpEntityLink2 linkToRemove);

    /* ENTITY LINK */
    // returns true if there is at least one link between the 2 entities
    public bool IsLinkedTo(IScpEntity entity);
    public bool IsLinkedToPort(ScpEntityLinkPort port);
    //Destroy only the ports and not the links
    public void DeleteEntityLinkPorts();


    public ScpEntityKeyInfos GetKeyInfos();
 
    // To know if the entity could put a change on the list of undoable events
    // The default can be happening uppon a change in the parent entity but shoukld not be pushed back in the history list.
    public bool ShouldSupportUndoRedo();

    // Function response of the moment there is a change in transform, post undo/redo
    public void EntityEdited();

    // This thing generate a tree for the entity
    public ScpModificationEventNode GetModificationEventTree();
    /// <summary>
    /// Reading the tree and building it are separate calls, so getting the tree does not create one
    /// by this contract alone.
    /// </summary>
    public ScpModificationEventNode CreateModificationEventTree();
    public void LinkModificationTreeToChildren();
    public int GetModificationTreePriority();

    // Function called from the modification tree, call the onStart, Update and End and trigger an event callback to the node in the tree if he exists
    // The tree looks different from the event callbacks
    // Nodes are a tree that propagate the modifications from parent to children
    // EventCallback are more about subscribing to certains parts of the tree 
    public void OnStartModification(IScpEntity sourceEntity);
    public void OnUpdateModification(IScpEntity sourceEntity);
    public void OnEndModification(IScpEntity sourceEntity);

    // Function allowing for instant modification of an entity, avoir launching the start, update and end
    public void InstantModify();

    // Function triggered upon instant modification
    public void OnInstantModification(IScpEntity sourceEntity);

    // Must set the cache transform to the transform of the line
    // Must send the modificationEvent code (could be not the best way) to update only certains entities
    // 1 = the parent changed, its children have to update
    // 2 = the children is the one that changed, its parent doesn't need to change
    public bool HasChangedSinceLastModification();
    public bool CleanDependencies(IScpEntity sourceEntity);
    // Return true or false wether a child should be updated or not
    public bool ShouldSendModificationToChild(IScpEntity childEntity);
    // Used by the end modification tree to know what entities really needs to be updated
    // If no modificationDependantEntities, the end node will propagate a modification event. (If modificationDependantEntities != null)
    public List<IScpEntity> GetModificationDependantEntities();
    public List<IScpEntity> GetChildrenEntitiesFromWhichThisDepends();

    /* Tools */
    public ScpTool GetToolOwner();
    /// <summary>
    /// This is a generic overload beside the non-generic GetToolOwner, with T limited to ScpTool
    /// types.
    /// </summary>
    public T GetToolOwner<T>() where T : ScpTool;
    public void SetToolOwner(ScpTool newToolOwner);
    public EToolName GetToolName();
    public bool IsSelected();
    public void OnSelected();
    public void OnUnselected();

    /// <summary>
    /// Creation-preview and preview are separate flags with their own setters, and setting one does
    /// not set the other here.
    /// </summary>
    public bool IsCreationPreview();
    public void SetIsCreationPreview(bool isPreview);

    public bool IsPreview();
    public void SetIsPreview(bool isPreview);
    public int GetPreviewFillingParamID();

    //Debug
    public List<ScpGizmo> GetAllSubGizmos();

    public ScpGizmo GetGizmo();
    public void SetGizmo(ScpGizmo newGizmo);
    /// <summary>
    /// As with tools, GetGizmo has a generic overload, with T limited to ScpGizmo types.
    /// </summary>
    public T GetGizmo<T>() where T : ScpGizmo;
    public void ResetGizmo();

    public void RefreshUI();
    public ScpInspectorDescriptor GetInspectorDescriptor();
    public string GetHierarchyIconClassName();
}
