/*
 * Defines the serializable base parameters tools are built from and the shared behaviour of
 * construction tools: lifecycle, selection, entity bookkeeping, creation state and deletion.
 * SetToolState drives the lifecycle, running InitializeTool when a tool becomes active (update
 * subscription, input binding, registration of matching entities from every floor, gizmo modes)
 * and CleanTool when it goes inactive or into multi-selection. Selection helpers raycast under the
 * mouse, climb to an entity owned by this tool and hand it to ScpEntitySelector. Registered
 * entities live in existingEntities and leave it through their deletion events.
 */
using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;

[Serializable]
public class ScpToolParams
{
	/// <summary>
	/// When true, CleanTool sets the gizmo of every registered entity to DISABLED.
	/// </summary>
	public bool shouldDisableGizmosWhenDisabled = true;
	
	public ScpToolParams(bool shouldDisableGizmosWhenDisabled)
    {
	    this.shouldDisableGizmosWhenDisabled = shouldDisableGizmosWhenDisabled;
    }

    public ScpToolParams()
    {
    }

    /// <summary>
    /// The base returns NONE; subclasses override it to tie their params to a tool.
    /// </summary>
    public virtual EToolName GetToolName()
    {
        return EToolName.NONE;
    }
}

public partial class ScpTool : ScpInputReceiver
{
	#region Attributes

	#region Structural
	
	/// <summary>
	/// Set by SetProperties; UpdateExistingEntities registers only entities whose tool name equals
	/// this.
	/// </summary>
	protected EToolName toolName;
	/// <summary>
	/// Changed only through SetToolState, which also runs the matching set-up or clean-up step.
	/// </summary>
	private EToolState toolState;
	/// <summary>
	/// Mirrored on the scene's tool manager by the start, end and cancel creation methods.
	/// </summary>
	protected bool isCreatingEntity = false;
	
	#endregion
	#region Events

	public Action onRefreshUI;
	/// <summary>
	/// onEntityDeleted is raised by DeleteEntity with the entity's ID, before the entity is
	/// deleted.
	/// </summary>
	public Action<int> onEntityCreated;
	public Action<int> onEntityDeleted;
	public Action<int> onEntitySelected;
	public Action<int> onEntityUnselected;
	public Action onStartCreatingEntity;
	public Action onEndCreatingEntity;

	#endregion
	#region Entities
	
	/// <summary>
	/// Entities owned by this tool; RegisterEntity ignores duplicates and deletion events remove
	/// them.
	/// </summary>
	protected List<IScpEntity> existingEntities = new();
	
	#endregion

	#endregion

	public EToolName GetToolName()
	{
		return toolName;
	}

	public EToolState GetToolState()
	{
		return toolState;
	}

	/// <summary>
	/// The state is stored before the switch so that InitializeTool sees IsToolActive as true and
	/// gives entities ACTIVE or PASSIVE gizmos. MULTI_SELECTION cleans up like INACTIVE; NONE only
	/// stores the state. The toolbar is refreshed after every change.
	/// </summary>
	public void SetToolState(EToolState state)
	{
		toolState = state;
		
		switch (toolState)
		{
			case EToolState.ACTIVE:
				InitializeTool();
				break;
			case EToolState.INACTIVE:
				CleanTool();
				break;
			case EToolState.MULTI_SELECTION:
				CleanTool();
				break;
			case EToolState.NONE:
				break;
		}
		
		ScpUIManager.GetRef()?.RefreshUIOfType(EUIDisplayerType.TOOL_BAR);
	}
	
	public bool IsToolActive()
	{
		return toolState == EToolState.ACTIVE;
	}

	public bool IsCreatingEntity()
	{
		return isCreatingEntity;
	}

	public virtual void SetProperties(ScpToolParams toolParams, EToolName toolName)
	{
		Log.Debug($"Set properties {GetType().Name} {toolName.ToString()}");
		this.toolName = toolName;
	}

	/// <summary>
	/// Order matters: parentInputReceiver must point at the tool manager before BindInputs, and
	/// entities are registered before gizmo modes are updated so newly registered ones get their
	/// mode too.
	/// </summary>
	public virtual void InitializeTool()
	{
		ScpEventHelpers.SubscribeToEvent(EEventType.UPDATE, ScpUpdate, this, 50);
		ScpLog.Debug("Initialize tool " + GetToolName(), LogCategories.TOOLS);

		parentInputReceiver = ScpToolManager.GetRef();

		BindInputs();
		
		UpdateExistingEntities();
		UpdateAllEntitiesGizmoMode();
	}

	/// <summary>
	/// Drops every existing subscription, so overrides that call base rebind from nothing.
	/// </summary>
	public virtual void BindInputs()
	{
		RemoveAllInputSubscriptions(true);
	}

	/// <summary>
	/// An entity's gizmo is DISABLED unless the tool is active and the entity sits on the current
	/// floor; then it is ACTIVE if selected, otherwise PASSIVE. Entities without a gizmo are
	/// skipped.
	/// </summary>
	public virtual void UpdateAllEntitiesGizmoMode()
	{
		ScpBuildingFloor currentFloor = ScpLevelManager.GetCurrentBuildingFloor();

		foreach (IScpEntity entity in existingEntities)
		{
			EGizmoMode gizmoMode = EGizmoMode.DISABLED;
			
			ScpBuildingFloor entityParent = entity.GetParentOfType<ScpBuildingFloor>();
			
			if (IsToolActive() && entityParent == currentFloor)
			{
				gizmoMode = entity.IsSelected() ? EGizmoMode.ACTIVE : EGizmoMode.PASSIVE;
			}
			
			entity.GetGizmo()?.SetGizmoMode(gizmoMode);
		}
	}

	protected virtual void ScpUpdate()
	{
	}
	
	/// <summary>
	/// Any creation in progress is cancelled first, which raises onEndCreatingEntity, before gizmos
	/// are switched off.
	/// </summary>
	public virtual void CleanTool()
	{
		ScpLog.Debug("Clean tool " + GetToolName(), LogCategories.TOOLS);
		
		CancelEntityCreation();
		
		if (GetToolParams().shouldDisableGizmosWhenDisabled)
		{
			foreach (IScpEntity entity in existingEntities)
			{
				entity?.GetGizmo()?.SetGizmoMode(EGizmoMode.DISABLED);
			}
		}
	}
	
	/// <summary>
	/// Setting INACTIVE runs CleanTool, after which this tool's input subscriptions are removed
	/// from its parent receiver.
	/// </summary>
	public virtual void StopTool()
	{
		ScpLog.Debug("Stop tool " + GetToolName(), LogCategories.TOOLS);
		
		SetToolState(EToolState.INACTIVE);

		parentInputReceiver.RemoveAllInputSubscriptionsOfReceiver(this);
	}
	
	/// <summary>
	/// Returns false only for null; otherwise adds to the selection or replaces it.
	/// </summary>
	public bool SelectEntity(IScpEntity entity, bool shouldAddToSelection = false)
	{
		if (entity == null)
		{
			return false;
		}

		ScpLog.Debug($"Select entity {entity.GetEntityName()}", LogCategories.TOOLS);

		if (shouldAddToSelection)
		{
			ScpEntitySelector.AddToSelection(entity);
		}
		else
		{
			ScpEntitySelector.SetSelection(entity);
		}

		return true;
	}
	
	
	/// <summary>
	/// Returns false while any tool is creating or the mouse is over UI. Only a non-gizmo search
	/// clears the selection on a miss.
	/// </summary>
	public bool TrySelectMBEntityUnderMouse<T>(bool bSearchFromGizmo) where T : ScpMBEntity
	{
		if (ScpToolManager.GetRef().IsCreatingEntity() || RayCastingHelper.IsMouseOverUI())
		{
			return false;
		}
		
		IScpEntity entityUnderMouse = GetEntityUnderMouse<T>(bSearchFromGizmo);
		
		return TrySelectEntity<T>(entityUnderMouse, !bSearchFromGizmo);
	}

	public bool TrySelectEntityLinkUnderMouse<L, T>(bool bSearchFromGizmo) where L : ScpEntityLink2 where T : ScpMBEntity
	{
		if (ScpToolManager.GetRef().IsCreatingEntity() || RayCastingHelper.IsMouseOverUI())
		{
			return false;
		}
		
		ScpMBEntity baseEntityUnderMouse = GetEntityUnderMouse<T>(bSearchFromGizmo);
		// Only LINKED_COLUMN links held by the entity under the mouse are considered, and only the
		// first; a link that isn't an L or is owned by another tool gives null.
		List<ScpEntityLink2> entityLinks = baseEntityUnderMouse?.GetEntityLinksAsHolderOfType(EEntityLinkType.LINKED_COLUMN);
		L entityUnderMouse = entityLinks is { Count: > 0 } ? entityLinks[0] as L : null;
		
		if (entityUnderMouse != null && entityUnderMouse.GetToolOwner() != this)
		{
			entityUnderMouse = null;
		}
		
		return TrySelectEntity<L>(entityUnderMouse, !bSearchFromGizmo);
	}

	/// <summary>
	/// Returns null while creating or over UI, or when no ancestor in the hierarchy belongs to this
	/// tool.
	/// </summary>
	private T GetEntityUnderMouse<T>(bool bSearchFromGizmo) where T : ScpMBEntity
	{
		if (ScpToolManager.GetRef().IsCreatingEntity() || RayCastingHelper.IsMouseOverUI())
		{
			return null;
		}
		
		T entityUnderMouse = null;
		
		if (bSearchFromGizmo)
		{
			entityUnderMouse = RayCastingHelper.GetComponentUnderMouse<T>(ScpGizmosManager.GetGizmosLayerMask());
		}
		else
		{
			//To make sure the default layermask didn't changed, it's better to set it explicitly
			entityUnderMouse = RayCastingHelper.GetComponentUnderMouse<T>(~(1 << 6));
		}

		// The climb starts from the parent because GetComponentInParent also checks the object
		// itself, which would find the same component again and loop.
		while (entityUnderMouse != null && entityUnderMouse.GetToolOwner() != this)
		{
			entityUnderMouse = entityUnderMouse.transform.parent?.GetComponentInParent<T>();
		}
		
		return entityUnderMouse;
	}
	
	/// <summary>
	/// Maps the gizmo under the mouse to its associated entity and clears the selection of E on a
	/// miss.
	/// </summary>
	public bool TrySelectEntityFromGizmoUnderMouse<G, E>() where G : ScpGizmo where E : IScpEntity
	{
		if (ScpToolManager.GetRef().IsCreatingEntity() || RayCastingHelper.IsMouseOverUI())
		{
			return false;
		}
		
		IScpEntity entityUnderMouse = GetEntityUnderMouse<G>(true)?.GetAssociatedEntity();
		
		return TrySelectEntity<E>(entityUnderMouse, true);
	}
	
	public bool TrySelectEntity<E>(IScpEntity entityUnderMouse, bool shouldDeselectOnFail) where E : IScpEntity
	{
		// Despite its name, isCrtlHeld is true when either Shift key is down.
		bool isCrtlHeld = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		
		// An unselected hit is selected (added when Shift is held) and a handle under the cursor
		// is picked. A selected hit during multi-selection is removed with Shift, or becomes the
		// sole selection without it; a selected hit outside multi-selection changes nothing. Any
		// hit returns true.
		if (entityUnderMouse != null)
		{
			if (!entityUnderMouse.IsSelected())
			{
				SelectEntity(entityUnderMouse, isCrtlHeld);
				
				ScpGizmosManager.GetRef()?.TrySelectHandleUnderCursor();
			}
			else
			{
				if (ScpEntitySelector.IsMultiSelecting() && isCrtlHeld)
				{
					UnselectEntity(entityUnderMouse);
				}
				else if (ScpEntitySelector.IsMultiSelecting() && !isCrtlHeld)
				{
					SelectEntity(entityUnderMouse);
				}
			}

			return true;
		}
		
		// A miss clears the selection of type E only when deselecting is allowed, Shift is up and
		// the tool isn't INACTIVE.
		if (shouldDeselectOnFail && !isCrtlHeld && GetToolState() != EToolState.INACTIVE)
		{
			UnselectAllEntitiesOfType<E>();
		}
		
		return false;
	}

	/// <summary>
	/// Returns false for null or for an entity that isn't selected.
	/// </summary>
	public bool UnselectEntity(IScpEntity entity)
	{
		if (entity == null || !entity.IsSelected())
		{
			return false;
		}
		
		ScpLog.Debug($"Unselect entity {entity.GetEntityName()}", LogCategories.TOOLS);
			
		ScpEntitySelector.RemoveFromSelection(entity, shouldMatchToolsToSelection: true);

		return true;
	}

	public bool UnselectAllEntitiesOfType<T>() where T : IScpEntity
	{
		if (GetToolState() == EToolState.INACTIVE)
		{
			return false;
		}

		ScpEntitySelector.ClearSelectionOfEntityType<T>(shouldMatchToolsToSelection: true);

		// Returns true after clearing unless the tool is in multi-selection; an INACTIVE tool
		// clears nothing and returns false.
		return GetToolState() != EToolState.MULTI_SELECTION;
	}

	/// <summary>
	/// Gizmo setup is skipped in test mode; otherwise the gizmo starts PASSIVE only when the tool
	/// is active and the entity is on the current floor. Subscribing UnregisterEntity to the
	/// deletion event keeps existingEntities in step when an entity is deleted elsewhere;
	/// ScpMBEntity is checked before ScpEntity.
	/// </summary>
	public virtual void RegisterEntity(IScpEntity entity)
	{
		if(existingEntities.Contains(entity))
		{
			return;
		}

		if (!ScpStateManager.IsInTestMode())
		{
			ScpBuildingFloor buildingFloor = entity.GetParentOfType<ScpBuildingFloor>();
			EGizmoMode gizmoMode = EGizmoMode.DISABLED;

			if (GetToolState() == EToolState.ACTIVE && buildingFloor == ScpLevelManager.GetCurrentBuildingFloor())
			{
				gizmoMode = EGizmoMode.PASSIVE;
			}

			InitializeGizmoOfEntity(entity, gizmoMode);
		}
		
		existingEntities.Add(entity);
		entity.SetToolOwner(this);
		
		if (entity is ScpMBEntity mBEntity)
		{
			mBEntity.onEntityDeleted += UnregisterEntity;
		}
		else if (entity is ScpEntity entity1)
		{
			entity1.onEntityDeleted += UnregisterEntity;
		}
		
		ScpUIManager.GetRef()?.RefreshUIOfType(EUIDisplayerType.HIERARCHY);
	}

	public void RegisterEntities(List<IScpEntity> entities)
	{
		foreach (IScpEntity entity in entities)
		{
			RegisterEntity(entity);
		}
	}

	/// <summary>
	/// Gizmo handles and the gizmo are removed from the gizmos manager before the event is
	/// unhooked, the entity unselected and dropped from the list. The hierarchy view refreshes only
	/// while the game state is PLAYING.
	/// </summary>
	public virtual void UnregisterEntity(IScpEntity entity)
	{
		if (entity.GetGizmo() != null)
		{
			foreach (ScpGizmoHandle handle in entity.GetGizmo().GetAllGizmosHandles())
			{
				ScpGizmosManager.GetRef()?.RemoveSelectableHandle(handle, this);
			}

			ScpGizmosManager.GetRef()?.RemoveGizmo(entity.GetGizmo(), this);
		}
		
		if (entity is ScpMBEntity mBEntity)
		{
			mBEntity.onEntityDeleted -= UnregisterEntity;
		}
		else if (entity is ScpEntity entity1)
		{
			entity1.onEntityDeleted -= UnregisterEntity;
		}
		
		UnselectEntity(entity);
		existingEntities.Remove(entity);

		if (ScpStateManager.GetGameState() == EGameState.PLAYING)
		{
			ScpUIManager.GetRef()?.RefreshUIOfType(EUIDisplayerType.HIERARCHY);
		}
	}

	public void UpdateExistingEntities()
	{
		// The floor list is copied, so changes to the level's list during registration don't
		// disturb the loop. Null floors and floors without sub-entities are skipped, and entities
		// already registered are ignored by RegisterEntity.
		List<ScpBuildingFloor> floors = new List<ScpBuildingFloor>(ScpLevelManager.GetCurrentLevel().GetBuildingFloors());
		
		foreach (ScpBuildingFloor floor in floors)
		{
			if (floor == null)
			{
				continue;
			}
			
			List<IScpEntity> entities = floor.GetAllSubEntities();
			
			if (entities == null || entities.Count == 0)
			{
				continue;
			}

			foreach (IScpEntity entity in entities)
			{
				if (entity.GetToolName() != GetToolName())
				{
					continue;
				}
				
				RegisterEntity(entity);
			}
		}
	}

	public virtual void ClearExistingEntities()
	{
		// Iterates over a copy because UnregisterEntity removes from existingEntities.
		foreach (IScpEntity entity in new List<IScpEntity>(existingEntities))
		{
			UnregisterEntity(entity);
		}
	}

	/// <summary>
	///  Start creating an entity
	/// </summary>
	public virtual bool StartCreatingEntity()
	{
		// Clears the whole selection, activates this tool through the tool manager if needed, then
		// sets the creating flag here and on the manager. The base always returns true.
		ScpLog.Debug("Start creating entity on tool " + GetToolName(), LogCategories.TOOLS);
		
		ScpEntitySelector.ClearSelection();
		
		if (!IsToolActive())
		{
			ScpToolManager.GetRef()?.ChangeToolState(this, EToolState.ACTIVE, EToolState.INACTIVE);
		}
		
		isCreatingEntity = true;
		ScpToolManager.GetRef()?.SetIsCreatingEntity(true);
		
		onStartCreatingEntity?.Invoke();

		return true;
	}
	
	/// <summary>
	/// The base always returns true and raises the same event as a cancel.
	/// </summary>
	public virtual bool EndCreatingEntity()
	{
		ScpLog.Debug("End creating entity on tool " + GetToolName(), LogCategories.TOOLS);

		isCreatingEntity = false;
		ScpToolManager.GetRef()?.SetIsCreatingEntity(false);
		
		onEndCreatingEntity?.Invoke();
		
		return true;
	}

	/// <summary>
	/// Unlike EndCreatingEntity, returns false and does nothing when no creation is in progress;
	/// listeners to onEndCreatingEntity can't tell a cancel from an end.
	/// </summary>
	public virtual bool CancelEntityCreation()
	{
		if (!IsCreatingEntity())
		{
			return false;
		}
		
		ScpLog.Debug("Cancel creating entity on tool " + GetToolName(), LogCategories.TOOLS);
		
		isCreatingEntity = false;
		ScpToolManager.GetRef()?.SetIsCreatingEntity(false);
		
		onEndCreatingEntity?.Invoke();
		
		return true;
	}

	/// <summary>
	/// The base has no creation step to undo.
	/// </summary>
	public virtual bool RevertCreationStep()
	{
		return false;
	}

	/// <summary>
	/// Try to delete selected entities
	/// </summary>
	/// <returns>False if no entity were selected</returns>
	public bool TryDeleteSelectedEntities<T>() where T : IScpEntity
	{
		if (GetToolState() == EToolState.INACTIVE)
		{
			return false;
		}
		
		// Deletes from the end of the list; the result is true only when the whole selection, of
		// every type, is empty afterwards, so selected entities of other types make it false.
		List<T> entitiesToDelete = ScpEntitySelector.GetSelection<T>();
		
		if (entitiesToDelete != null && entitiesToDelete.Count > 0)
		{
			for (int i = entitiesToDelete.Count - 1; i >= 0; i--)
			{
				DeleteEntity(entitiesToDelete[i]);
			}
			
			return ScpEntitySelector.GetSelection().Count == 0;
		}

		return false;
	}

	public void DeleteEntity(IScpEntity entity)
	{
		if (entity == null)
		{
			return;
		}
		
		ScpLog.Debug($"Delete entity {entity.GetEntityName()}", LogCategories.TOOLS);

		// Listeners hear about the deletion while the entity still exists; the hierarchy refresh
		// and undo step come after it is deleted.
		onEntityDeleted?.Invoke(entity.GetEntityID());
		
		entity.Delete();	
		
		ScpUIManager.GetRef()?.RefreshUIOfType(EUIDisplayerType.HIERARCHY);
		
		ScpUndoRedoManager.ActionDone(false);
	}
}
