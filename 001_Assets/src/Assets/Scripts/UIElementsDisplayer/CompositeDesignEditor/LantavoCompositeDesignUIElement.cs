/*
 * Draws one composite design as a button in the library list, with the design's name, its NORMAL
 * preview sprite as the background, and a selected class that follows isSelected. A click passes
 * the design this entry was built with to onCompositeDesignSelected and does not change the
 * entry's own selected state.
 */
using System;
using UnityEngine.UIElements;

public class ScpCompositeDesignUIElement : ScpUIElement
{
	#region UI References

	private Button button;
	private Label label;

	private const string BUTTON_NAME = "CompositeDesign_Button";
	private const string LABEL_NAME = "CompositeDesign_Label";
	private const string SELECTED_STYLE = "CompositeDesign_selected";

	#endregion

	private ScpCompositeDesignKeyInfos? compositeDesignPreset;

	private bool isSelected;

	#region G_S

	public void SetIsSelected(bool isSelected)
	{
		// Refreshes at once so the class list matches the new flag.
		this.isSelected = isSelected;
		RefreshUI();
	}

	#endregion

	public Action<ScpCompositeDesignKeyInfos>? onCompositeDesignSelected;

	public ScpCompositeDesignUIElement(VisualElement rootVisualElement, ScpCompositeDesignKeyInfos compositeDesignPreset, bool isSelected) :
		base(rootVisualElement)
	{
		this.compositeDesignPreset = compositeDesignPreset;
		this.isSelected = isSelected;
	}

	public override void Initialize()
	{
		base.Initialize();
	}

	protected override void FindUIReferences()
	{
		base.FindUIReferences();
		button = rootElement.Q<Button>(BUTTON_NAME);
		label = rootElement.Q<Label>(LABEL_NAME);
	}

	#region Bind UI

	protected override void BindInteractions()
	{
		base.BindInteractions();
		button.clickable.clicked += OnButtonClicked;
	}

	protected override void UnbindInteractions()
	{
		base.UnbindInteractions();
		button.clickable.clicked -= OnButtonClicked;
	}

	#endregion

	public override void Delete()
	{
		base.Delete();
	}

	public override void RefreshUI()
	{
		base.RefreshUI();
		// With no design, the label, the background and the selected class all keep their earlier
		// values.
		if (compositeDesignPreset == null)
		{
			return;
		}
		label.text = (compositeDesignPreset).GetCompositeDesignName();
		UnityEngine.Sprite compositeDesignPreviewSprite = (compositeDesignPreset).GetPreviewSprite(ECompositeDesignPreviewType.NORMAL);
		// A missing sprite leaves the earlier background in place rather than clearing it.
		if (compositeDesignPreviewSprite != null)
		{
			button.style.backgroundImage = new StyleBackground(compositeDesignPreviewSprite);
		}
		// Both branches are needed so that a refresh with isSelected false removes a class added
		// by an earlier refresh.
		if (isSelected)
		{
			button.AddToClassList(SELECTED_STYLE);
		}
		else
		{
			button.RemoveFromClassList(SELECTED_STYLE);
		}
	}

	private void OnButtonClicked()
	{
		// Only reports the click; the parent decides what becomes selected.
		onCompositeDesignSelected?.Invoke(compositeDesignPreset);
	}
}
