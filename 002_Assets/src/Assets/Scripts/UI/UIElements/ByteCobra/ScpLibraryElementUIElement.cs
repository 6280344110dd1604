/*
 * Clickable library card. It finds the icon, name label and button by element name, hooks onClick
 * to the button's clicked event, and on RefreshUI fills the icon and label from the library
 * element.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;


public class ScpLibraryElementUIElement : ScpUIElement
{
	protected ScpLibraryElement libraryAsset;
	/// <summary>
	/// SetOnClick replaces this and rebinds the button; writing the field directly does not change
	/// what the button calls.
	/// </summary>
	public Action onClick;

	protected VisualElement iconImage;
	protected Label nameLabel;
	protected Button cardButton;

	const string ICON_IMAGE_NAME = "Icon_Image";
	const string NAME_LABEL_NAME = "Card_Label";
	const string CARD_BUTTON_NAME = "Button_Container_Library_Card";


	public ScpLibraryElement GetLibraryAsset() => libraryAsset;
	public void SetLibraryAsset(ScpLibraryElement libraryAsset) => this.libraryAsset = libraryAsset;

	public void SetOnClick(Action onClick)
	{
		// Unbinding first matters: -= removes only a delegate equal to the one added, so it must
		// run while onClick still holds the old handler.
		UnbindInteractions();
		this.onClick = onClick;
		BindInteractions();
	}

	public ScpLibraryElementUIElement(VisualElement rootElement, ScpLibraryElement libraryAsset, Action onClick) : base(rootElement)
	{
		this.libraryAsset = libraryAsset;
		this.onClick = onClick;
	}

	public override void Initialize()
	{
		base.Initialize();
	}

	protected override void FindUIReferences()
	{
		base.FindUIReferences();
		iconImage = FindVisualElement(ICON_IMAGE_NAME);
		nameLabel = FindVisualElement<Label>(NAME_LABEL_NAME);
		cardButton = FindVisualElement<Button>(CARD_BUTTON_NAME);
	}

	protected override void BindInteractions()
	{
		base.BindInteractions();

		// The button is optional; with no element of that name, clicks are simply not wired.
		if (cardButton != null)
		{
			cardButton.clickable.clicked += onClick;
		}
	}
	protected override void UnbindInteractions()
	{
		base.UnbindInteractions();

		if (cardButton != null)
		{
			cardButton.clickable.clicked -= onClick;
		}
	}

	public override void Delete()
	{
		base.Delete();
	}

	public override void RefreshUI()
	{
		base.RefreshUI();

		// Uses the element's preview sprite as the icon background and its name as the label text
		// on every refresh.
		iconImage.style.backgroundImage = new StyleBackground(libraryAsset.getPreviewSprite());
		nameLabel.text = libraryAsset.getName();
	}
}
