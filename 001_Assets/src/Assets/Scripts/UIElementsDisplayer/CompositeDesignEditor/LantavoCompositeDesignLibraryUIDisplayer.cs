using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

public class LantavoCompositeDesignLibraryUIDisplayer : LantavoUIElement
{
	#region UI References

	private Button createNewPresetButton;
	private ScrollView presetListScrollView;

	private const string CREATE_NEW_PRESET_BUTTON_NAME = "AddCompositeDesign_Button";
	private const string PRESET_LIST_SCROLL_VIEW_NAME = "CompositeDesigns_ScrollView";

	#endregion

	private VisualTreeAsset compositeDesignPresetUIElementTemplate;
	private LantavoCompositeDesignKeyInfos? selectedCompositeDesign = null;
	public Action<LantavoCompositeDesignKeyInfos>? onCompositeDesignSelected = null;

	public void SetSelectedCompositeDesign(LantavoCompositeDesignKeyInfos compositeDesignPreset)
	{
		selectedCompositeDesign = compositeDesignPreset;
	}

	private List<LantavoCompositeDesignUIElement> compositeDesignPresetUIElements = new List<LantavoCompositeDesignUIElement>();

	public LantavoCompositeDesignLibraryUIDisplayer(VisualElement rootElement, VisualTreeAsset compositeDesignPresetUIElementTemplate) : base(rootElement)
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
		foreach (LantavoCompositeDesignUIElement compositeDesignPresetUIElement in compositeDesignPresetUIElements)
		{
			compositeDesignPresetUIElement.Delete();
		}
		compositeDesignPresetUIElements?.Clear();
		presetListScrollView?.Clear();
	}

	private void RefreshCompositeDesignUIElements()
	{
		if (presetListScrollView == null)
		{
			return;
		}
		ClearCompositeDesignUIElements();

		foreach (LantavoCompositeDesignKeyInfos compositeDesignPreset in LantavoLibManager.GetCompositeDesignLib().GetCompositeDesigns())
		{
			CreateCompositeDesignUIElement(compositeDesignPreset);
		}
	}

	private void CreateCompositeDesignUIElement(LantavoCompositeDesignKeyInfos compositeDesignPreset)
	{
		VisualElement compositeDesignPresetUIElement = compositeDesignPresetUIElementTemplate.CloneTree();
		presetListScrollView.Add(compositeDesignPresetUIElement);

		bool isSelected = compositeDesignPreset == selectedCompositeDesign;

		LantavoCompositeDesignUIElement compositeDesignPresetUIElementBehaviour = new LantavoCompositeDesignUIElement(compositeDesignPresetUIElement, compositeDesignPreset, isSelected);
		compositeDesignPresetUIElementBehaviour.Initialize();
		compositeDesignPresetUIElements.Add(compositeDesignPresetUIElementBehaviour);
		compositeDesignPresetUIElementBehaviour.onCompositeDesignSelected += onCompositeDesignSelected;
		compositeDesignPresetUIElementBehaviour.RefreshUI();
	}

	#endregion

	#region Button events

	private void OnCreateNewPresetButtonClick()
	{
		LantavoCompositeDesignLib compositeDesignLib = LantavoLibManager.GetCompositeDesignLib();
		LantavoCompositeDesignKeyInfos compositeDesignPreset = LantavoCompositeDesignKeyInfos.CreateEmpty();
		compositeDesignLib.AddCompositeDesign(compositeDesignPreset);
		onCompositeDesignSelected?.Invoke(compositeDesignPreset);
	}

	#endregion
}
