/*
 * Serializable pairing of an icon with the displayer type it selects. It also holds the UI button
 * bound to it at runtime; that field is private and not marked for serialization, so it is not
 * serialized.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

[Serializable]
public class ImporterSwitcherButton {

	public Sprite icon;
	public EUIDisplayerType displayerType;

	private Button correspondingButton;

	public Button GetButton() { return correspondingButton; }
	public void SetButton(Button button) { correspondingButton = button; }

	public ImporterSwitcherButton(Sprite icon, EUIDisplayerType displayerType) {
		this.icon = icon;
		this.displayerType = displayerType;
	}
}
