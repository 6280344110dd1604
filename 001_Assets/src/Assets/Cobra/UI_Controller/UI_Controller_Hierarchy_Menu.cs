/*
 * Drives the hierarchy panel's filter bar by swapping USS classes on elements that are looked up
 * by name in the attached UIDocument. Each of the four filter buttons cycles its own icon through
 * three classes. The filter button and the icon strip trade places, either when the filter button
 * is clicked or when the search button is clicked; the search button also clears and focuses the
 * search field. When the icon strip is being hidden, only its class changes at first, and
 * OnTransitionEnd sets its display to none once a transition on it ends.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UI_Controller_Hierarchy_Menu : MonoBehaviour
{
	private Button _WallButton;
    private Button _RoofButton;
    private Button _ColumnButton;
    private Button _ObjectButton;
    private Button _ButtonFilter;
    private Button _ButtonSearchField;

    private VisualElement _WallIconFilter;
    private VisualElement _RoofIconFilter;
    private VisualElement _ColumnIconFilter;
    private VisualElement _ObjectIconFilter;
    private VisualElement _VEFilterIcons;

    private TextField _SearchField;

    private void Start()
    {
        // Q returns null when no element has the given name, and the class and callback calls
        // below would then throw, so the UXML names must match these strings.
        var rootElement = GetComponent<UIDocument>().rootVisualElement;

        _WallButton = rootElement.Q<Button>("Wall_Filter_Button");
        _WallIconFilter = rootElement.Q<VisualElement>("Wall_Filter_Icon_Filter");

        _RoofButton = rootElement.Q<Button>("Roof_Filter_Button");
        _RoofIconFilter = rootElement.Q<VisualElement>("Roof_Filter_Icon_Filter");

        _ColumnButton = rootElement.Q<Button>("Column_Filter_Button");
        _ColumnIconFilter = rootElement.Q<VisualElement>("Column_Filter_Icon_Filter");

        _ObjectButton = rootElement.Q<Button>("Object_Filter_Button");
        _ObjectIconFilter = rootElement.Q<VisualElement>("Object_Filter_Icon_Filter");

        _ButtonFilter = rootElement.Q<Button>("Button_Filter");
        _VEFilterIcons = rootElement.Q<VisualElement>("VE_Filter_Icons");

        _ButtonSearchField = rootElement.Q<Button>("Button_SearchField");
        _SearchField = rootElement.Q<TextField>("SearchField");

        // Initialize visibility states
        _ButtonFilter.AddToClassList("Icon_Filter_None");
        // Together with the class added to the filter button just above, this sets the starting
        // state. ToggleDisplay reads the button's class to decide which way to switch.
        _VEFilterIcons.AddToClassList("VE_Filter_Flex");

        // Register callbacks for the buttons
        _WallButton.RegisterCallback<ClickEvent>(evt => OnButtonClicked(_WallIconFilter));
        // Each lambda captures its own icon element, so one OnButtonClicked serves every filter
        // button.
        _RoofButton.RegisterCallback<ClickEvent>(evt => OnButtonClicked(_RoofIconFilter));
        _ColumnButton.RegisterCallback<ClickEvent>(evt => OnButtonClicked(_ColumnIconFilter));
        _ObjectButton.RegisterCallback<ClickEvent>(evt => OnButtonClicked(_ObjectIconFilter));
        _ButtonFilter.RegisterCallback<ClickEvent>(evt => ToggleDisplay());
        _ButtonSearchField.RegisterCallback<MouseUpEvent>(evt => OnSearchButtonClicked());

		// Bind the method to the TransitionEndEvent for both elements
		_ButtonFilter.RegisterCallback<TransitionEndEvent>(evt => OnTransitionEnd(_ButtonFilter));
        // Each handler passes the element it is registered on, so OnTransitionEnd settles only
        // that element's display.
        _VEFilterIcons.RegisterCallback<TransitionEndEvent>(evt => OnTransitionEnd(_VEFilterIcons));
    }

    /// <summary>
    /// Cycles the icon from Automatic to Visible, then to Hidden and back to Automatic. An icon
    /// with none of the three classes falls into the last branch, so its first click gives
    /// Automatic and its second gives Visible.
    /// </summary>
    private void OnButtonClicked(VisualElement iconFilter)
    {
        // Toggle visibility of the icon filter based on its current state
        if (iconFilter.ClassListContains("Automatic_Filter_Icons"))
        {
            iconFilter.RemoveFromClassList("Automatic_Filter_Icons");
            iconFilter.AddToClassList("Visible_Filter_Icons");
        }
        else if (iconFilter.ClassListContains("Visible_Filter_Icons"))
        {
            iconFilter.RemoveFromClassList("Visible_Filter_Icons");
            iconFilter.AddToClassList("Hidden_Filter_Icons");
        }
        else
        {
            iconFilter.RemoveFromClassList("Hidden_Filter_Icons");
            iconFilter.AddToClassList("Automatic_Filter_Icons");
        }
    }

    /// <summary>
    /// The direction is read from the filter button's class alone. When the button is shown, its
    /// display is set at once, while the icon strip only gets its None class and is hidden later by
    /// OnTransitionEnd. When switching back, both displays are set at once, so the strip is visible
    /// before its transition runs.
    /// </summary>
    private void ToggleDisplay()
    {
        // Toggle the visibility of the icon filter and icons
        if (_ButtonFilter.ClassListContains("Icon_Filter_None"))
        {
            _ButtonFilter.style.display = DisplayStyle.Flex;
            _ButtonFilter.RemoveFromClassList("Icon_Filter_None");
            _ButtonFilter.AddToClassList("Icon_Filter_Flex");

            _VEFilterIcons.RemoveFromClassList("VE_Filter_Flex");
            _VEFilterIcons.AddToClassList("VE_Filter_None");
        }
        else
        {
            _ButtonFilter.style.display = DisplayStyle.None;
            _ButtonFilter.RemoveFromClassList("Icon_Filter_Flex");
            _ButtonFilter.AddToClassList("Icon_Filter_None");

            _VEFilterIcons.style.display = DisplayStyle.Flex;
            _VEFilterIcons.RemoveFromClassList("VE_Filter_None");
            _VEFilterIcons.AddToClassList("VE_Filter_Flex");
        }
    }

    /// <summary>
    /// Moves to the same state as the first ToggleDisplay branch without checking the current
    /// state, after focusing and clearing the search field.
    /// </summary>
    private void OnSearchButtonClicked()
    {
        _SearchField.Focus();
        _SearchField.value = "";
        
        _VEFilterIcons.RemoveFromClassList("VE_Filter_Flex");
        _VEFilterIcons.AddToClassList("VE_Filter_None");

        _ButtonFilter.style.display = DisplayStyle.Flex;
        _ButtonFilter.RemoveFromClassList("Icon_Filter_None");
        _ButtonFilter.AddToClassList("Icon_Filter_Flex");
    }

    /// <summary>
    /// Settles display from the classes: either None class hides the element, and any other class
    /// set shows it. The inequality checks skip rewriting an inline display that already matches.
    /// </summary>
    private void OnTransitionEnd(VisualElement element)
    {
        // Check the final state classes of the element after the transition
        if (element.ClassListContains("Icon_Filter_None") || element.ClassListContains("VE_Filter_None"))
        {
            if (element.style.display != DisplayStyle.None)
            {
                element.style.display = DisplayStyle.None;
            }
        }
        else
        {
            if (element.style.display != DisplayStyle.Flex)
            {
                element.style.display = DisplayStyle.Flex;
            }
        }
    }
}
