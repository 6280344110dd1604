using System;
using ByteCobra.Logging;
using UnityEngine;

/// <summary>
/// Variables needed to create a new entity
/// </summary>
[Serializable]
public class ScpEntityFactoryParams<TEntityType, TEntityKeyInfosType>
	where TEntityType : IScpEntity
	where TEntityKeyInfosType : ScpEntityKeyInfos
{
	// Try to replace the existing entity with the new one
	public TEntityType existingEntity { protected get; set; }
	// Used when deserializing to register/parent entities later
	public bool shouldRegisterEntity { private get; set; }
	// Used when restoring deletion of an entity
	public IScpEntity parentEntity { private get; set; }
	/// <summary>
	/// -1 means "no id": the manager assigns the next free id when the entity is registered, and
	/// looking up -1 returns null.
	/// </summary>
	public int entityID { private get; set; } = -1;
	public string entityName { private get; set; } = "";
	// Used when creating a new entity
	public bool bIsCreationPreview { private get; set; }
	public bool bIsPreview { private get; set; }
	public bool isVisible { private get; set; } = true;
	public bool shouldCreateEntityLinkPorts { private get; set; } = true;
	// Used when creating new entity and we already know the building floor
	public ScpBuildingFloor buildingFloor { private get; set; }
	// Used to specify the tool owner of the entity (used for the hierarchy tree)
	public ScpTool toolOwner { private get; set; }
	// Used to override the tool owner of the entity
	public bool allowToolOwnerOverride { private get; set; }

	public ScpEntityFactoryParams() {}

	/// <summary>
	/// An existing entity passed in wins. Otherwise the entity registered under the key's id is
	/// reused, but only if it has the right type; a mismatch leaves existingEntity empty so a new
	/// instance is spawned.
	/// </summary>
	public ScpEntityFactoryParams(TEntityKeyInfosType keyInfos, TEntityType existingEntity = default)
	{
		this.existingEntity = existingEntity;
		if (this.existingEntity is null)
		{
			// Ids in the key infos are relative: the manager adds its current id offset before
			// looking them up.
			var entity = ScpEntityManager.GetEntity(keyInfos.GetEntityID());
			if (entity is TEntityType typedEntity)
				this.existingEntity = typedEntity;
		}


		this.entityID = keyInfos.GetEntityID();
		// Entities built from key infos are always registered, unlike those built with the
		// parameterless constructor, where this stays false.
		this.shouldRegisterEntity = true;
		this.parentEntity = ScpEntityManager.GetEntity(keyInfos.GetParentEntityID());
	}

	public TEntityType GetExistingEntity() => existingEntity;
	public virtual int GetEntityID() => entityID;
	public virtual bool GetShouldRegisterEntity() => shouldRegisterEntity;
	public virtual IScpEntity GetParentEntity() => parentEntity;
	public virtual string GetEntityName() => entityName;
	public virtual bool GetIsVisible() => isVisible;
	public virtual bool GetIsCreationPreview() => bIsCreationPreview;
	public virtual bool GetIsPreview() => bIsPreview;
	public virtual bool GetShouldCreateEntityLinkPorts() => shouldCreateEntityLinkPorts;
	/// <summary>
	/// Resolution order: the explicit floor, then the parent if it is itself a floor, then the
	/// nearest floor above the parent. Returns null when there is no parent and no explicit floor.
	/// </summary>
	public virtual ScpBuildingFloor GetBuildingFloor()
	{
		if (buildingFloor != null)
			return buildingFloor;
		if (parentEntity is ScpBuildingFloor parentBuildingFloor)
			return parentBuildingFloor;
		if (parentEntity == null)
			return null;
		return parentEntity.GetParentOfType<ScpBuildingFloor>();
	}
	/// <summary>
	/// An explicit owner always wins. The lookup by existing entity runs only when an override is
	/// allowed, and returns null if there is no tool manager.
	/// </summary>
	public virtual ScpTool GetToolOwner()
	{
		if (toolOwner != null)
			return toolOwner;
		if (allowToolOwnerOverride)
			return ScpToolManager.GetRef()?.GetToolFromEntity(existingEntity);
		return null;
	}

	public virtual void AssertCompareToEntity(TEntityType entity)
	{
		var _existingEntity = GetExistingEntity();
		var _entityID = GetEntityID();
		var _entityName = GetEntityName();
	}
}

/// <summary>
/// Builds one entity or rebuilds an existing one from factoryParams. CreateEntity runs a fixed
/// sequence that subclasses customise by overriding each step.
/// </summary>
public class ScpEntityFactory<TEntityType, TFactoryParamsType, TEntityKeyInfosType>
	where TEntityType : IScpEntity
	where TFactoryParamsType : ScpEntityFactoryParams<TEntityType, TEntityKeyInfosType>
	where TEntityKeyInfosType : ScpEntityKeyInfos
{
	protected TFactoryParamsType factoryParams;

	protected TEntityType createdEntity;

	public TFactoryParamsType GetFactoryParams() => factoryParams;
	public void SetFactoryParams(TFactoryParamsType newParams) => factoryParams = newParams;

	public ScpEntityFactory(TFactoryParamsType factoryParams)
	{
		this.factoryParams = factoryParams;
	}

	protected virtual bool AreFactoryParamsValid() => factoryParams != null;
	protected virtual bool CanCreateEntity() => AreFactoryParamsValid();

	// CreateEntity can only be called once !
	public virtual TEntityType CreateEntity()
	{
		if (!CanCreateEntity())
			throw new ArgumentException("Cannot create entity from factory params: " + factoryParams.ToString());

		// Spawn the entity if no existing entity was found
		createdEntity = factoryParams.GetExistingEntity();
		// A reused entity keeps its object and is reset in place, so references held elsewhere
		// stay valid.
		if (createdEntity is null)
			createdEntity = CreateEntityInstance();
		else
			// This will clean the existing entity to be able to be recreated
			CleanExistingEntity();


		// Create the world object corresponding to this entity
		CreateModificationEventTree();

		// Setup common entity properties
		SetupEntity();

		// Initialize the entity
		InitializeEntity();

		// Create building floor port link, we do this after initialization so
		// ScpBuildingFloor children entities are parented correctly
		CreateEntityLinkPorts();

		// Link the world object to the parent world object necessary to create the modification tree structure
		LinkModificationTreeToChildren();

		return createdEntity;
	}

	// Must be overridden by every factory that can spawn a new entity
	protected virtual TEntityType CreateEntityInstance() => throw new InvalidOperationException("CreateEntityInstance must be overridden by the factory.");

	/// <summary>
	/// Properties come first so the id and registration flag are set before the parent and tool
	/// owner are assigned.
	/// </summary>
	protected virtual void SetupEntity()
	{
		SetupEntityProperties();
		SetupParentEntity();
		SetupEntityTool();
	}

	protected virtual void SetupParentEntity() => createdEntity.SetParentEntity(factoryParams.GetParentEntity());

	protected virtual void SetupEntityProperties()
	{
		createdEntity.SetShouldRegisterEntity(factoryParams.GetShouldRegisterEntity());
		createdEntity.SetEntityID(factoryParams.GetEntityID());
		createdEntity.SetEntityName(factoryParams.GetEntityName());
		createdEntity.SetIsVisible(factoryParams.GetIsVisible());
		createdEntity.SetIsCreationPreview(factoryParams.GetIsCreationPreview());
		createdEntity.SetIsPreview(factoryParams.GetIsPreview());
	}

	protected virtual void SetupEntityTool() => createdEntity.SetToolOwner(factoryParams.GetToolOwner());

	protected virtual void InitializeEntity() => createdEntity.Initialize();
	
	protected virtual void CreateEntityLinkPorts()
	{
		// Ports are skipped when disabled or when neither the params nor the level manager supply
		// a building floor.
		if (!factoryParams.GetShouldCreateEntityLinkPorts())
			return;

		var buildingFloor = factoryParams.GetBuildingFloor();
		if (buildingFloor == null)
			buildingFloor = ScpLevelManager.GetCurrentBuildingFloor();
		if (buildingFloor == null)
			return;
		
		createdEntity.CreateEntityLinkPorts(buildingFloor);
	}
	
	protected virtual void CreateModificationEventTree() => createdEntity.CreateModificationEventTree();
	protected virtual void LinkModificationTreeToChildren() => createdEntity.LinkModificationTreeToChildren();

	protected virtual void CleanExistingEntity() => createdEntity?.ResetEntity();
}
