/*
 * Shows the composite design library as a scroll list, with one entry cloned from a template for
 * each design the library manager returns. Each RefreshUI deletes every existing entry and
 * rebuilds the list from the library. The stored selected design decides which entry gets the
 * selected style. The entries and the create button both report a choice through
 * onCompositeDesignSelected. The create button adds an empty design to the library but does not
 * rebuild the list, so the new entry appears only on the next RefreshUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ScpCompositeDesignLibraryUIDisplayer : ScpUIElement
{
	#region UI References

	private Button createNewPresetButton;
	private ScrollView presetListScrollView;

	private const string CREATE_NEW_PRESET_BUTTON_NAME = "AddCompositeDesign_Button";
	private const string PRESET_LIST_SCROLL_VIEW_NAME = "CompositeDesigns_ScrollView";

	#endregion

	/// <summary>
	/// Cloned once per design, so each entry gets its own visual tree.
	/// </summary>
	private VisualTreeAsset compositeDesignPresetUIElementTemplate;
	/// <summary>
	/// Read only while entries are built, so a new selection shows only after the next RefreshUI
	/// rebuilds the list.
	/// </summary>
	private ScpCompositeDesignKeyInfos? selectedCompositeDesign = null;
	/// <summary>
	/// Combined into each entry's own callback when that entry is created.
	/// </summary>
	public Action<ScpCompositeDesignKeyInfos>? onCompositeDesignSelected = null;

	public void SetSelectedCompositeDesign(ScpCompositeDesignKeyInfos compositeDesignPreset)
	{
		// The stored value is not applied to existing entries here; a RefreshUI is needed for the
		// selected style to move.
		selectedCompositeDesign = compositeDesignPreset;
	}

	private List<ScpCompositeDesignUIElement> compositeDesignPresetUIElements = new List<ScpCompositeDesignUIElement>();

	public ScpCompositeDesignLibraryUIDisplayer(VisualElement rootElement, VisualTreeAsset compositeDesignPresetUIElementTemplate) : base(rootElement)
	{
		this.compositeDesignPresetUIElementTemplate = compositeDesignPresetUIElementTemplate;
	}

	public override void Initialize()
	{
		base.Initialize();
	}

	protected override void FindUIReferences()
	{
		base.FindUIReferences();
		createNewPresetButton = FindVisualElement<Button>(CREATE_NEW_PRESET_BUTTON_NAME);
		presetListScrollView = FindVisualElement<ScrollView>(PRESET_LIST_SCROLL_VIEW_NAME);
	}

	#region BindUI

	protected override void BindInteractions()
	{
		base.BindInteractions();
		createNewPresetButton.clickable.clicked += OnCreateNewPresetButtonClick;
	}

	protected override void UnbindInteractions()
	{
		base.UnbindInteractions();
		createNewPresetButton.clickable.clicked -= OnCreateNewPresetButtonClick;
	}

	#endregion

	#region RefreshUI

	public override void RefreshUI()
	{
		base.RefreshUI();
		RefreshCompositeDesignUIElements();
	}

	private void ClearCompositeDesignUIElements()
	{
		// Each entry is deleted through its own Delete before the list and the scroll view are
		// emptied, so its teardown runs before the visuals are dropped.
		foreach (ScpCompositeDesignUIElement compositeDesignPresetUIElement in compositeDesignPresetUIElements)
		{
			compositeDesignPresetUIElement.Delete();
		}
		compositeDesignPresetUIElements?.Clear();
		presetListScrollView?.Clear();
	}

	private void RefreshCompositeDesignUIElements()
	{
		// With no scroll view found, the method returns before clearing, so the old entries and
		// the list stay as they were.
		if (presetListScrollView == null)
		{
			return;
		}
		ClearCompositeDesignUIElements();

		foreach (ScpCompositeDesignKeyInfos compositeDesignPreset in ScpLibManager.GetCompositeDesignLib().GetCompositeDesigns())
		{
			CreateCompositeDesignUIElement(compositeDesignPreset);
		}
	}

	private void CreateCompositeDesignUIElement(ScpCompositeDesignKeyInfos compositeDesignPreset)
	{
		VisualElement compositeDesignPresetUIElement = compositeDesignPresetUIElementTemplate.CloneTree();
		presetListScrollView.Add(compositeDesignPresetUIElement);

		// The selected state is fixed when the entry is constructed; it changes only when the
		// whole list is rebuilt.
		bool isSelected = compositeDesignPreset == selectedCompositeDesign;

		ScpCompositeDesignUIElement compositeDesignPresetUIElementBehaviour = new ScpCompositeDesignUIElement(compositeDesignPresetUIElement, compositeDesignPreset, isSelected);
		compositeDesignPresetUIElementBehaviour.Initialize();
		compositeDesignPresetUIElements.Add(compositeDesignPresetUIElementBehaviour);
		// Delegate combination copies the current invocation list, so handlers added to
		// onCompositeDesignSelected later do not reach this entry until the next rebuild.
		compositeDesignPresetUIElementBehaviour.onCompositeDesignSelected += onCompositeDesignSelected;
		// Fills the label, preview and selected class right after the entry is added to the list.
		compositeDesignPresetUIElementBehaviour.RefreshUI();
	}

	#endregion

	#region Button events

	private void OnCreateNewPresetButtonClick()
	{
		ScpCompositeDesignLib compositeDesignLib = ScpLibManager.GetCompositeDesignLib();
		// The new empty design is added to the library and passed on as a selection, but the list
		// is not rebuilt here.
		ScpCompositeDesignKeyInfos compositeDesignPreset = ScpCompositeDesignKeyInfos.CreateEmpty();
		compositeDesignLib.AddCompositeDesign(compositeDesignPreset);
		onCompositeDesignSelected?.Invoke(compositeDesignPreset);
	}

	#endregion
}
