/*
 * Drives a single hierarchy row widget. A quick second click on the name button opens an inline
 * text field whose edits are copied into the button text as the user types, and Enter or a mouse
 * press outside the field closes it. The tree and visibility buttons each switch their image
 * between two USS classes. ClickOutsideManipulator, attached to the document root, calls back into
 * DeactivateNameField, so Start must have run before it can fire.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UI_Controller_Hierarchy : MonoBehaviour
{
    private Button _TypeButton, _VisibilityButton,
        _NameButton, _TreeButton;
    private VisualElement _NameField, _TreeImage, _VisibilityIcon;
    private TextField _TextField;
    private string _lastButtonText;

    /// <summary>
    /// Seconds allowed between two name-button clicks for them to count as a double click.
    /// </summary>
    private float clickDelay = 0.5f;
    private int clickCount = 0;
    private float lastClickTime = 0f;
    
    void Start()
    {
        VisualElement root = GetComponent<UIDocument>().rootVisualElement;
        _TypeButton = root.Q<Button>("Type_Button");
        _VisibilityButton = root.Q<Button>("Visibility_Button");
        _NameButton = root.Q<Button>("Name_Button");
        _TreeButton = root.Q<Button>("Tree_Button");
        _NameField = root.Q<VisualElement>("VE_NameField");
        _TreeImage = root.Q<VisualElement>("Tree_Image");
        _TextField = root.Q<TextField>("NameField");
        _VisibilityIcon = root.Q<VisualElement>("Visibility_Icon");

        // The rename field starts hidden, and its display style is what every handler checks to
        // tell whether it is open.
        _NameField.style.display = DisplayStyle.None;

        _NameButton.RegisterCallback<ClickEvent>(OnNameButtonClicked);
        _TreeButton.RegisterCallback<ClickEvent>(OnTreeButtonClicked);
        _VisibilityButton.RegisterCallback<ClickEvent>(OnVisibilityButtonClicked);
        // Attached to the root so that a press anywhere in the document reaches it.
        root.AddManipulator(new ClickOutsideManipulator(_NameField, this));
        _NameField.RegisterCallback<KeyUpEvent>(OnNameFieldKeyUp);
        _TextField.RegisterValueChangedCallback(OnTextFieldValueChanged);
    }

    private void OnNameButtonClicked(ClickEvent evt)
    {
        // Example: clicks at 10.0 s and 10.3 s reach a count of 2 within 0.5 s and toggle the
        // field. If the second click comes at 10.7 s, neither branch fires and the count stays 2.
        // A third click at 11.2 s then makes the count 3 and resets it to 0, so a fresh pair is
        // needed.
        clickCount++;
        if (clickCount == 1)
        {
            lastClickTime = Time.time;
        }

        if (clickCount > 1 && Time.time - lastClickTime < clickDelay)
        {
            clickCount = 0;
            lastClickTime = 0f;

            if (_NameField.style.display.value == DisplayStyle.None)
            {
                _NameField.style.display = DisplayStyle.Flex;
                _TextField.value = _NameButton.text;
                SelectAllText(_TextField);
                // The text from before editing is kept so DeactivateNameField can restore it if
                // the field is left empty.
                _lastButtonText = _NameButton.text;
            }
            else
            {
                DeactivateNameField();
            }
        }
        else if (clickCount > 2 || Time.time - lastClickTime > 1f)
        {
            clickCount = 0;
        }
    }
    private void OnTreeButtonClicked(ClickEvent evt)
    {
        if (_TreeImage.ClassListContains("Tree_Image_Retracted"))
        {
            _TreeImage.RemoveFromClassList("Tree_Image_Retracted");
            _TreeImage.AddToClassList("Tree_Image_Deployed");
        }
        else
        {
            _TreeImage.RemoveFromClassList("Tree_Image_Deployed");
            _TreeImage.AddToClassList("Tree_Image_Retracted");
        }
    }

    private void OnVisibilityButtonClicked(ClickEvent evt)
    {
        if (_VisibilityIcon.ClassListContains("Visibility_Icon_Visible"))
        {
            _VisibilityIcon.RemoveFromClassList("Visibility_Icon_Visible");
            _VisibilityIcon.AddToClassList("Visibility_Icon_Hidden");
        }
        else
        {
            _VisibilityIcon.RemoveFromClassList("Visibility_Icon_Hidden");
            _VisibilityIcon.AddToClassList("Visibility_Icon_Visible");
        }
    }

    private void OnNameFieldKeyUp(KeyUpEvent evt)
    {
        if (evt.keyCode == KeyCode.Return)
        {
            if (_NameField.style.display.value == DisplayStyle.Flex)
            {
                DeactivateNameField();
            }
        }
    }

    private void OnTextFieldValueChanged(ChangeEvent<string> evt)
    {
        // The button mirrors every keystroke, and shows an empty string while the field is empty
        // until it closes.
        _NameButton.text = evt.newValue;
    }

    public void DeactivateNameField()
    {
        _NameField.style.display = DisplayStyle.None;
        // An emptied field falls back to the text saved when it was opened; otherwise the typed
        // text stays on the button.
        if (string.IsNullOrEmpty(_TextField.value))
        {
            _NameButton.text = _lastButtonText;
        }
    }

    private void SelectAllText(TextField textField)
    {
        
    }
    
    void Update()
    {
    }
}

public class ClickOutsideManipulator : Manipulator
{
    private VisualElement targetElement;
    private UI_Controller_Hierarchy controller;

    public ClickOutsideManipulator(VisualElement targetElement, UI_Controller_Hierarchy controller)
    {
        this.targetElement = targetElement;
        this.controller = controller;
    }
    
    protected override void RegisterCallbacksOnTarget()
    {
        // TrickleDown lets the root see the press before the element under the pointer handles it.
        target.RegisterCallback<MouseDownEvent>(OnMouseDown, TrickleDown.TrickleDown);
    }

    protected override void UnregisterCallbacksFromTarget()
    {
        target.UnregisterCallback<MouseDownEvent>(OnMouseDown, TrickleDown.TrickleDown);
    }

    private void OnMouseDown(MouseDownEvent evt)
    {
        // Acts only while the field is shown, and closes it when the press falls outside the
        // field's world bounds.
        if (targetElement.style.display.value == DisplayStyle.Flex)
        {
            if (!targetElement.worldBound.Contains(evt.localMousePosition))
            {
                controller.DeactivateNameField();
            }
        }
    }
}
