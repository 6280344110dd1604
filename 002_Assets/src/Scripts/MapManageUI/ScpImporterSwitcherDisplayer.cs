using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Dropdown that switches between importer displayers, closing the previous importer before opening
/// the chosen one.
/// </summary>
public class ScpImporterSwitcherDisplayer : ScpUIDisplayer {

	/// <summary>
	/// The dropdown lists these types in this order.
	/// </summary>
	[SerializeField]
	private List<EUIDisplayerType> _importerTypes = new();

	/// <summary>
	/// Stays NONE until the user picks a type from the dropdown.
	/// </summary>
	[SerializeField] 
	private EUIDisplayerType _currentImporterType = EUIDisplayerType.NONE;
	

	private DropdownField _importerDropdown;

	#region Contants
	
	private const string IMPORTER_DROPDOWN_NAME = "ImporterSwitcher_Dropdown";

	#endregion
	#region Getters

	#endregion

	#region Setters

	#endregion
	
	public void OnValidate() {
		// Automatically set the correct displayer type in the OnValidate method so you don't need to do it manually.
		// You don't need to do this normally, this is a special case
		SetDisplayerType(EUIDisplayerType.IMPORTER_SWITCHER);
	}

	public override void Initialize() {
		// Choices are filled here, after base.Initialize, which is expected to have found the
		// dropdown.
		base.Initialize();
		//Fill the dropdown with each of the types in the list
		SetupDropdown();
	}
	
	public override void FindUIReferences() {
		base.FindUIReferences();
		//Find the elements defined in the uxml (same structure as CSS/HTML, need class, name etc) 
		//here to have functional Unity Buttons
		_importerDropdown = FindVisualElement<DropdownField>(IMPORTER_DROPDOWN_NAME);
		
	}
	
	protected override void BindInteractions() {
		base.BindInteractions();
		//Add listener to change the importer on dropdown field valueChanged
		_importerDropdown.RegisterValueChangedCallback(OnDropdownValueChanged);
	}
	
	protected override void UnbindInteractions() {
		base.UnbindInteractions();
		//Remove listener
		_importerDropdown.UnregisterValueChangedCallback(OnDropdownValueChanged);
	}

	private void SetupDropdown() {
		List<string> list = new List<string>();
		foreach (var eUIDisplayerType in _importerTypes) {
			// Enum names are used as labels so OnDropdownValueChanged can parse them back. Any
			// other string makes Enum.Parse throw.
			list.Add(eUIDisplayerType.ToString());
		}
		//Set the values in the dropdown
		_importerDropdown.choices = list;
	}

	//Customize what happens when we refresh the Visual element to have the UI we want
	public override void RefreshUI() {
		base.RefreshUI();
		// Every refresh reopens the current importer type.
		UpdateUIDisplayers();
	}


	private void UpdateUIDisplayers() {
		ScpUIManager.GetRef()?.OpenUIOfType(_currentImporterType);
	}

	private void OnDropdownValueChanged(ChangeEvent<string> evt) {
		var newOption = (EUIDisplayerType)Enum.Parse(typeof(EUIDisplayerType), evt.newValue);
		// Picking the already active type does nothing.
		if (newOption == _currentImporterType) return;
		//close current ui
		ScpUIManager.GetRef()?.CloseUIOfType(_currentImporterType);
		//setup the new one
		_currentImporterType = newOption;
		// RefreshUI opens the newly chosen importer through UpdateUIDisplayers.
		RefreshUI();
	}
}
