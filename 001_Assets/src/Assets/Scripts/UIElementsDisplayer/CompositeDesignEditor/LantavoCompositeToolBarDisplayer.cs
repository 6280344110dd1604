/*
 * Builds a toolbar with one button for each tool in a fixed map of tools to icon classes, and
 * shows each tool's state from the tool manager through CSS classes. A click asks the manager to
 * change the state for that tool, starts entity creation on the tool, then raises onRefreshUI. The
 * owner is expected to answer by calling RefreshUI. RefreshUI compares the manager's state with
 * each button's cached isActive flag and swaps the two button classes only when they differ.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ScpCompositeToolBarDisplayer : ScpUIElement
{
	#region UI References

	private VisualElement? toolBtnsContainer;

	private const string TOOL_BTN_CONTAINER = "CompositeDesignToolBar_Container";

	/// <summary>
	/// RefreshToolButtons swaps a button between these two classes; the icon class added at
	/// creation stays in place.
	/// </summary>
	private const string TOOL_BUTTON_ACTIVE_CLASS = "IconButton_Actif";
	private const string TOOL_BUTTON_INACTIVE_CLASS = "IconButton";

	#endregion

	private List<ScpToolButton>? toolBtns;
	
	#region Prefabs

	private VisualTreeAsset? _toolBtnAsset;

	#endregion

	/// <summary>
	/// Sets which tools get a button and which icon class each button carries.
	/// </summary>
	private Dictionary<EToolName, string>? toolNameClasses;

	public Action? onRefreshUI;

	public ScpCompositeToolBarDisplayer(VisualElement rootElement, VisualTreeAsset toolBtnPrefab) : base(rootElement)
	{
		toolBtns = new List<ScpToolButton>();
		toolNameClasses = new Dictionary<EToolName, string>() {
			{ EToolName.COMPOSITE_SEGMENT, "Icon_Wall" },
			{ EToolName.COMPOSITE_DESIGN_COLUMN, "Icon_Column" },
			{ EToolName.COMPOSITE_DESIGN_SPAWNER, "Icon_Roof" },
			{ EToolName.DESIGN_ITEM_SPAWNER, "Icon_Object" },
			{ EToolName.SURFACE, "Icon_Floor" }
		};
		_toolBtnAsset = toolBtnPrefab;
	}

	public override void Initialize()
	{
		base.Initialize();
		// Each call adds one button for every map entry, so Initialize must run only once per
		// toolbar to avoid duplicate buttons.
		SetupToolButtons();
	}

	protected override void FindUIReferences()
	{
		base.FindUIReferences();
		toolBtnsContainer = rootElement.Q<VisualElement>(TOOL_BTN_CONTAINER);
	}

	#region Bind UI

	protected override void BindInteractions()
	{
		base.BindInteractions();
	}

	protected override void UnbindInteractions()
	{
		base.UnbindInteractions();
	}
	#endregion

	private void SetupToolButtons()
	{
		foreach (var item in toolNameClasses)
		{
			CreateToolButton(item.Key, item.Value);
		}
	}

	private void CreateToolButton(EToolName toolName, string toolIconName)
	{
		VisualElement toolButtonElement = _toolBtnAsset.CloneTree();
		Button toolButton = toolButtonElement.Q<Button>();
		// Every button starts with the inactive class plus its icon class.
		toolButton.AddToClassList(TOOL_BUTTON_INACTIVE_CLASS);
		toolButton.AddToClassList(toolIconName);
		toolBtns.Add(new ScpToolButton(toolButtonElement, true, toolName, toolIconName, toolButton));
		toolBtnsContainer.Add(toolButtonElement);
		// The lambda captures this button's tool name, so each button reports its own tool.
		toolButton.clicked += () => OnToolButtonClicked(toolName);
	}

	#region RefreshUI
	public override void RefreshUI()
	{
		base.RefreshUI();
		RefreshToolButtons();
	}

	private void RefreshToolButtons()
	{

		foreach (ScpToolButton toolBtn in toolBtns)
		{
			// A tool the manager does not return is skipped, and its button keeps its current
			// classes.
			ScpTool? toolRef = ScpToolManager.GetRef().GetToolOfType(toolBtn.toolName);

			if (toolRef == null)
			{
				continue;
			}

			if (toolRef.GetToolState() == EToolState.ACTIVE)
			{
				// Example: the tool is ACTIVE and isActive is false, so IconButton_Actif is added,
				// IconButton is removed and isActive becomes true; a later refresh with the tool
				// still ACTIVE skips the button.
				if(toolBtn.isActive)
				{
					continue;
				}
				toolBtn.button.AddToClassList(TOOL_BUTTON_ACTIVE_CLASS);
				toolBtn.button.RemoveFromClassList(TOOL_BUTTON_INACTIVE_CLASS);
				toolBtn.isActive = true;
			}
			else
			{
				if (!toolBtn.isActive)
				{
					continue;
				}
				toolBtn.button.AddToClassList(TOOL_BUTTON_INACTIVE_CLASS);
				toolBtn.button.RemoveFromClassList(TOOL_BUTTON_ACTIVE_CLASS);
				toolBtn.isActive = false;
			}
		}
	}
	#endregion

	private void OnToolButtonClicked(EToolName toolName)
	{
		ScpToolManager toolManager = ScpToolManager.GetRef();
		ScpTool? toolBtn = toolManager.GetToolOfType(toolName);

		if (toolBtn == null)
		{
			return;
		}
		// The toolbar's classes are not updated here; that happens only when the owner answers
		// onRefreshUI with RefreshUI.
		toolManager.ChangeToolStateFromType(toolName, EToolState.ACTIVE, EToolState.INACTIVE);
		toolBtn.StartCreatingEntity();

		onRefreshUI?.Invoke();
	}
}
