/*
 * Tracks which entities are selected, keeping a separate list for each ESelectionType and reading
 * ALL as the union of those lists, which can be queried but not set or added to. Queries return
 * copies or counts and never change state. Each change updates a list, can match ScpToolManager's
 * active tools to the result, notifies the affected entities through OnSelected or OnUnselected,
 * and refreshes the hierarchy and inspector UI. Selecting also moves the grid to the height of the
 * entity's building floor and fires onSelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ByteCobra.Logging;
using UnityEngine;

public static class ScpEntitySelector
{
	/// <summary>
	/// One list per selection kind; the setters refuse ALL, so readers build it as the union of
	/// every list, and an entity held in two lists appears twice.
	/// </summary>
	public static Dictionary<ESelectionType, List<IScpEntity>> selections = new Dictionary<ESelectionType, List<IScpEntity>>();
	/// <summary>
	/// Invoked once per entity selected and after each clear; RemoveFromSelection does not invoke
	/// it.
	/// </summary>
	public static Action onSelectionChanged;

	public static List<IScpEntity> GetSelection(ESelectionType selectionType = ESelectionType.NORMAL)
	{
		// Returns a fresh list in every case, so callers can change it without touching the stored
		// selection.
		if (selectionType == ESelectionType.ALL)
		{
			var allSelection = new List<IScpEntity>();
			foreach (var selection in selections)
				allSelection.AddRange(selection.Value);
			return allSelection;
		}
		if (selections.ContainsKey(selectionType))
			return new List<IScpEntity>(selections[selectionType]);
		return new List<IScpEntity>();
	}

	/// <summary>
	/// True as soon as one selected entity is not a T; an empty or missing selection gives false,
	/// and with ALL every stored list is scanned before the key lookup.
	/// </summary>
	public static bool HasSelectedEntitiesOfOtherType<T>(ESelectionType selectionType = ESelectionType.NORMAL) where T : IScpEntity
	{
		if (selectionType == ESelectionType.ALL)
			foreach (var selection in selections)
				foreach (var entity in selection.Value)
					if (!(entity is T))
						return true;
		if (selections.ContainsKey(selectionType))
			foreach (var entity in selections[selectionType])
				if (!(entity is T))
					return true;
		return false;
	}
	
	public static bool HasSelectedEntitiesOfType<T>(ESelectionType selectionType = ESelectionType.NORMAL) where T : IScpEntity
	{
		if (selectionType == ESelectionType.ALL)
			foreach (var selection in selections)
				foreach (var entity in selection.Value)
					if (entity is T)
						return true;
		if (selections.ContainsKey(selectionType))
			foreach (var entity in selections[selectionType])
				if (entity is T)
					return true;
		return false;
	}

	public static List<T> GetSelection<T>(ESelectionType selectionType = ESelectionType.NORMAL) where T : IScpEntity
	{
		if (selectionType == ESelectionType.ALL)
		{
			var allSelection = new List<T>();
			foreach (var selection in selections)
				foreach (var entity in selection.Value)
					if (entity is T)
						allSelection.Add((T)entity);
			return allSelection;
		}
		if (selections.ContainsKey(selectionType))
		{
			var typedSelection = new List<T>();
			foreach (var entity in selections[selectionType])
				if (entity is T)
					typedSelection.Add((T)entity);
			return typedSelection;
		}
		return new List<T>();
	}

	public static int GetSelectionCount(ESelectionType selectionType = ESelectionType.NORMAL)
	{
		if (selectionType == ESelectionType.ALL)
		{
			var count = 0;
			foreach (var selection in selections)
				count += selection.Value.Count;
			return count;
		}
		if (selections.ContainsKey(selectionType))
			return selections[selectionType].Count;
		return 0;
	}

	public static bool IsMultiSelecting(ESelectionType selectionType = ESelectionType.NORMAL)
	{
		return GetSelectionCount(selectionType) > 1;
	}

	public static void SetSelection(IScpEntity selection, ESelectionType selectionType = ESelectionType.NORMAL, bool shouldMatchToolsToSelection = true)
	{
		if (selectionType == ESelectionType.ALL)
		{
			Log.Warning("Cannot set selection to ALL type");
			return;
		}
		if (selections.ContainsKey(selectionType))
		{
			// Passing false skips matching tools to an empty selection, since they are matched to
			// the new one below; the clear still unselects the old entities, refreshes UI and
			// fires onSelectionChanged.
			ClearSelection(selectionType, false);
			selections[selectionType] = new List<IScpEntity>() {selection};
		}
		else
			selections.Add(selectionType, new List<IScpEntity>() {selection});
		
		if (shouldMatchToolsToSelection)
			ScpToolManager.GetRef()?.MatchActiveToolsToSelection(GetSelection(selectionType));
		OnSelected(selection);

		// Refresh UI
		ScpUIManager.GetRef()?.RefreshUIOfTypes(new[] { EUIDisplayerType.HIERARCHY, EUIDisplayerType.INSPECTOR });
	}

	public static void SetSelection(List<IScpEntity> selection, ESelectionType selectionType = ESelectionType.NORMAL, bool shouldMatchToolsToSelection = true)
	{
		if (selectionType == ESelectionType.ALL)
		{
			Log.Warning("Cannot set selection to ALL type");
			return;
		}
		if (selections.ContainsKey(selectionType))
		{
			// Tool matching is left on here, so active tools are matched to an empty selection
			// first and then again to the new list.
			ClearSelection(selectionType);
			selections[selectionType] = new List<IScpEntity>(selection);
		}
		else
			selections.Add(selectionType, new List<IScpEntity>(selection));
		
		if (shouldMatchToolsToSelection)
			ScpToolManager.GetRef()?.MatchActiveToolsToSelection(GetSelection(selectionType));
		// Each entity is selected in turn, so onSelectionChanged fires once per entity and the
		// grid ends at the floor height of the last entity that has a building floor.
		OnSelected(selection);
		
		// Refresh UI
		ScpUIManager.GetRef()?.RefreshUIOfTypes(new[] { EUIDisplayerType.HIERARCHY, EUIDisplayerType.INSPECTOR });
	}
	
	public static void AddToSelection(IScpEntity entity, ESelectionType selectionType = ESelectionType.NORMAL, bool shouldMatchToolsToSelection = true)
	{
		if (selectionType == ESelectionType.ALL)
		{
			Log.Warning("Cannot add selection to ALL type");
			return;
		}
		if (selections.ContainsKey(selectionType))
		{
			// An entity already in the list is not added twice, but it still goes through
			// OnSelected below.
			if (!selections[selectionType].Contains(entity))
				selections[selectionType].Add(entity);
		}
		else
			selections.Add(selectionType, new List<IScpEntity>() {entity});
		
		if (shouldMatchToolsToSelection)
			ScpToolManager.GetRef()?.MatchActiveToolsToSelection(GetSelection(selectionType));
		OnSelected(entity);
		
		// Refresh UI
		ScpUIManager.GetRef()?.RefreshUIOfTypes(new[] { EUIDisplayerType.HIERARCHY, EUIDisplayerType.INSPECTOR });
	}

	public static void RemoveFromSelection(IScpEntity entity, ESelectionType selectionType = ESelectionType.NORMAL, bool shouldMatchToolsToSelection = true)
	{
		var anySelectionChanged = false;
		// With ALL the entity is taken out of every list; nothing after this block runs unless
		// some list held it.
		if (selectionType == ESelectionType.ALL)
		{
			foreach (var selection in selections)
				if (selection.Value.Contains(entity))
				{
					selection.Value.Remove(entity);
					anySelectionChanged = true;
				}
		}	
		if (selections.ContainsKey(selectionType) && selections[selectionType].Contains(entity))
		{
			selections[selectionType].Remove(entity);
			anySelectionChanged = true;
		}
		if (!anySelectionChanged)
			return;
		// Tools are matched to what remains of the given kind, or of all kinds for ALL.
		if (shouldMatchToolsToSelection)
			ScpToolManager.GetRef()?.MatchActiveToolsToSelection(GetSelection(selectionType));
		OnUnselected(entity);
		
		// Refresh UI
		ScpUIManager.GetRef()?.RefreshUIOfTypes(new[] { EUIDisplayerType.HIERARCHY, EUIDisplayerType.INSPECTOR });
	}
	
	public static void ClearSelectionOfEntityType<T>(ESelectionType selectionType = ESelectionType.NORMAL, bool shouldMatchToolsToSelection = true) where T : IScpEntity
	{
		// ALL clears every selection, whatever T is.
		if (selectionType == ESelectionType.ALL)
		{
			ClearSelections(shouldMatchToolsToSelection);
			return;
		}
		if (selections.ContainsKey(selectionType))
		{
			// The list is rebuilt from the entities that are not a T, unselecting each T as it is
			// dropped.
			var newSelection = new List<IScpEntity>();
			foreach (var entity in selections[selectionType])
				if (!(entity is T))
					newSelection.Add(entity);
				else
					OnUnselected(entity);
			selections[selectionType] = newSelection;
		}

		if (shouldMatchToolsToSelection)
			ScpToolManager.GetRef()?.MatchActiveToolsToSelection(GetSelection(selectionType));
		
		// Refresh UI
		ScpUIManager.GetRef()?.RefreshUIOfTypes(new[] { EUIDisplayerType.HIERARCHY, EUIDisplayerType.INSPECTOR });
		
		// Callback
		onSelectionChanged?.Invoke();
	}

	public static void ClearSelection(ESelectionType selectionType = ESelectionType.NORMAL, bool shouldMatchToolsToSelection = true)
	{
		if (selectionType == ESelectionType.ALL)
		{
			ClearSelections(shouldMatchToolsToSelection);
			return;
		}
		// The list is emptied in place, so the key stays present for later calls.
		if (selections.ContainsKey(selectionType))
		{
			foreach (var selection in selections[selectionType])
				OnUnselected(selection);
			selections[selectionType].Clear();
		}
		
		// Tools are matched to an empty list here, even though other selection kinds may still
		// hold entities.
		if (shouldMatchToolsToSelection)
			ScpToolManager.GetRef()?.MatchActiveToolsToSelection(new List<IScpEntity>());
		
		// Refresh UI
		ScpUIManager.GetRef()?.RefreshUIOfTypes(new[] { EUIDisplayerType.HIERARCHY, EUIDisplayerType.INSPECTOR });
		
		// Callback
		onSelectionChanged?.Invoke();
	}

	public static void ClearSelections(bool shouldMatchToolsToSelection = true)
	{
		// A null dictionary is recreated rather than iterated.
		if (selections == null)
		{
			selections = new Dictionary<ESelectionType, List<IScpEntity>>();
		}
		else
		{
			foreach (var selection in selections)
				OnUnselected(selection.Value);
			selections.Clear();
		}
		
		if (shouldMatchToolsToSelection)
			ScpToolManager.GetRef()?.MatchActiveToolsToSelection(new List<IScpEntity>());
		
		// Refresh UI
		ScpUIManager.GetRef()?.RefreshUIOfTypes(new[] { EUIDisplayerType.HIERARCHY, EUIDisplayerType.INSPECTOR });

		// Callback
		onSelectionChanged?.Invoke();
	}

	/// <summary>
	/// Marks the entity selected, fires onSelectionChanged, then sets the current building floor to
	/// the height of the ScpBuildingFloor that GetParentOfType returns; without one it only logs a
	/// warning.
	/// </summary>
	static void OnSelected(IScpEntity entity)
	{
		entity.OnSelected();
		
		// Callback
		onSelectionChanged?.Invoke();
		
		// Update grid height
		var buildingFloor = entity.GetParentOfType<ScpBuildingFloor>();
		if (buildingFloor == null)
			Log.Warning("Entity " + entity.GetEntityName() + " has no parent building floor, cannot change grid height.");
		else
			ScpLevelManager.SetCurrentBuildingFloorToHeight(buildingFloor.GetFloorHeight(), false);
	}

	static void OnSelected(List<IScpEntity> entities)
	{
		foreach (var entity in entities)
			OnSelected(entity);
	}

	static void OnUnselected(IScpEntity entity)
	{
		entity.OnUnselected();
	}

	/// <summary>
	/// Unlike OnSelected, unselecting fires no callback and leaves the grid height as it is.
	/// </summary>
	static void OnUnselected(List<IScpEntity> entities)
	{
		foreach (var entity in entities)
			entity.OnUnselected();
	}
}
