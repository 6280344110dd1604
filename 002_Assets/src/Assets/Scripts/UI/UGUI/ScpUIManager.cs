/*
 * Keeps a registry of UI displayers grouped by EUIDisplayerType and opens, closes, toggles or
 * refreshes them by type, including a refresh deferred to the end of the frame. It also queries
 * the UI Toolkit panel of its UIDocument for the element under the mouse and for the focused
 * element, caching each result once per frame. Callers can then ask whether the pointer is over
 * buttons, inputs, scroll views or draggables, and whether a text or dropdown input has focus. The
 * focus query reads the root element that the mouse lookup caches, so the mouse lookup has to run
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpUIManager : ScpInputReceiverMB
{
    /// <summary>
    /// Frame in which the focused element was last read; -1 means never, so the first query always
    /// reads it.
    /// </summary>
    long _lastFocusInputFrame = -1;
    /// <summary>
    /// Frame in which the element under the mouse was last picked; -1 forces a pick on the first
    /// call.
    /// </summary>
    long _lastVisualElementUnderMouseFrame = -1;

    //A Monobehaviour singleton class that manages UI displayers, including opening, closing, and refreshing them
    Dictionary<EUIDisplayerType, List<ScpUIDisplayer>> displayers = new Dictionary<EUIDisplayerType, List<ScpUIDisplayer>>();

    UIDocument _uiDocument;
    VisualElement _currentFocusedInput;


    Vector2 _screenPos;
    VisualElement _visualElementUnderMouse;
    /// <summary>
    /// Ratios of panel size to screen pixels, used to convert mouse coordinates into panel
    /// coordinates.
    /// </summary>
    float _arw, _arh;

    VisualElement _rootVisualElement;

    public static ScpUIManager GetRef()
    {
        return ScpSingletonManager.FindMBSingletonRef<ScpUIManager>(true);
    }

    public UIDocument GetUIDocument()
    {
        if (_uiDocument == null)
        {
            _uiDocument = GetComponent<UIDocument>();
        }
        return _uiDocument;
    }

    public VisualElement GetRootVisualElement()
    {
        if (_rootVisualElement == null)
        {
            // The cached root is the parent of the document's rootVisualElement. The
            // null-conditionals leave it null when there is no UIDocument or root, and it is
            // looked up again on the next call.
            _rootVisualElement = GetUIDocument()?.rootVisualElement?.parent;
        }
        return _rootVisualElement;
    }

    //displayers methods
    public List<ScpUIDisplayer> GetDisplayers()
    {
        // Builds a new flat list on each call, so callers can iterate it while the registry
        // changes.
        List<ScpUIDisplayer> tmplist = new List<ScpUIDisplayer>();
        foreach (var displayer in displayers)
        {
            tmplist.AddRange(displayer.Value);
        }
        return tmplist;
    }

    public List<ScpUIDisplayer> GetDisplayersOfType(EUIDisplayerType type)
    {
        if (displayers.ContainsKey(type))
        {
            // Returns the registry's own list, so changing the result changes the registry; an
            // unknown type gets a fresh empty list instead.
            return displayers[type];
        }
        return new List<ScpUIDisplayer>();
    }

    public void AddDisplayer(ScpUIDisplayer displayer, EUIDisplayerType type)
    {
        if (!displayers.ContainsKey(type))
        {
            displayers.Add(type, new List<ScpUIDisplayer>());
        }
        // Duplicates within a type are ignored, so one registration means one Open or Refresh per
        // call.
        if (!displayers[type].Contains(displayer))
        {
            displayers[type].Add(displayer);
        }
    }

    public void RemoveDisplayer(ScpUIDisplayer displayer, EUIDisplayerType type)
    {
        if (displayers.ContainsKey(type))
        {
            if (displayers[type].Contains(displayer))
            {
                displayers[type].Remove(displayer);
            }
        }
    }

    public void ClearDisplayerOfType(EUIDisplayerType type)
    {
        if (displayers.ContainsKey(type))
        {
            displayers[type].Clear();
        }
    }

    //base methods
    protected void Start()
    {
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, 0, OnLeftClickPressed, true, true, false);
        ScpEventHelpers.SubscribeToEvent(EEventType.UPDATE, ScpUpdate, this, 50);
    }

    protected void ScpUpdate()
    {
        // Running both queries on every update keeps the per-frame caches current, and moves the
        // Return-key handler when focus changes, even when nothing else asks.
        var visualEleemnt = GetFocusedVisualElement();
        string focusedEString = "null";

        if (visualEleemnt != null)
        {
            focusedEString = visualEleemnt.name + "[";
            foreach (var item in visualEleemnt.GetClasses())
            {
                focusedEString += item + ", ";
            }
            focusedEString += "]";
        }


        string ve = GetVisualElementUnderMouse() != null ? _visualElementUnderMouse.name : "null";
        _ = "VE under mouse: " + ve + " | Input focus:" + IsUIInputFocused() + " | Scroll: " + IsMouseOverScrollView() + " | Button: " + IsMouseOverButton() + " | Input: " + IsMouseOverInputField() + " | focused: " + focusedEString;


    }

    /// <summary>
    /// Destroying the manager sets the game state to CLOSING.
    /// </summary>
    void OnDestroy()
    {
        ScpStateManager.SetGameState(EGameState.CLOSING);
    }

    public void OpenUIOfTypes(params EUIDisplayerType[] types)
    {
        foreach (var item in types)
        {
            OpenUIOfType(item);
        }
    }

    public void CloseUIOfTypes(params EUIDisplayerType[] types)
    {
        foreach (var item in types)
        {
            CloseUIOfType(item);
        }
    }

    /// <summary>
    /// Open all displayers of a given type and close all other one
    /// </summary>
    public void OpenUIOfTypeAndCloseOthers(EUIDisplayerType type)
    {
        // Matches on each displayer's own GetDisplayerType rather than on the key it was
        // registered under.
        foreach (var displayer in GetDisplayers())
        {
            if (displayer.GetDisplayerType() == type)
            {
                displayer.Open();
            }
            else
            {
                displayer.Close();
            }
        }
    }

    public void OpenUIOfType(EUIDisplayerType type)
    {
        foreach (var displayer in GetDisplayersOfType(type))
        {
            displayer.Open();
        }
    }

    public void ToggleUIOfType(EUIDisplayerType type)
    {
        var displayers = GetDisplayersOfType(type);
        if (displayers.Count == 0)
        {
            return;
        }
        // Only the first displayer of the type decides the toggle and is toggled; other displayers
        // of that type are left as they are.
        var displayer = displayers[0];
        if (displayer.IsOpen())
        {
            displayer.Close();
        }
        else
        {
            displayer.Open();
        }
    }

    public void CloseUIOfType(EUIDisplayerType type)
    {
        foreach (var displayer in GetDisplayersOfType(type))
        {
            displayer.Close();
        }
    }

    public void RefreshUIOfTypes(params EUIDisplayerType[] types)
    {
        foreach (var item in types)
        {
            RefreshUIOfType(item);
        }
    }

    public void RefreshUIOfType(EUIDisplayerType type)
    {
        foreach (var displayer in GetDisplayersOfType(type))
        {
            displayer.RefreshUI();
        }
    }

    /// <summary>
    /// Refresh the UI of a given type at the end of the frame if the game is playing and not in test mode
    /// </summary>
    /// <param name="types"></param>
    public void RefreshUIOfTypesOnEndOfFrame(params EUIDisplayerType[] types)
    {
        // Requests are dropped unless the game is PLAYING and not in test mode. Each accepted call
        // starts its own coroutine, so repeated calls in one frame refresh repeatedly.
        if (ScpStateManager.GetGameState() != EGameState.PLAYING) return;
        if (ScpStateManager.IsInTestMode()) return;
        StartCoroutine(RefreshUIOfTypesOnEndOfFrameCoroutine(types));
    }

    private IEnumerator RefreshUIOfTypesOnEndOfFrameCoroutine(params EUIDisplayerType[] types)
    {
        // Resuming at the end of the frame lets the refresh see every change made earlier in that
        // frame.
        yield return new WaitForEndOfFrame();
        RefreshUIOfTypes(types);
    }

    /// <summary>
    /// Returns true only while a TextField or an open dropdown list is focused.
    /// </summary>
    bool OnLeftClickPressed()
    {
        if (!IsUIInputFocused())
        {
            return false;
        }
        return true;
    }

    VisualElement GetVisualElementUnderMouse()
    {
        // A frame difference of zero means the element was already picked this frame, so the
        // cached element is reused. Without a root, the last cached element, null at first, is
        // returned.
        if (Time.frameCount - _lastVisualElementUnderMouseFrame == 0 || GetRootVisualElement() == null)
        {
            return _visualElementUnderMouse;
        }

        // Converts screen pixels to panel units: a panel 960 units wide on a 1920-pixel screen
        // gives _arw 0.5, so mouse x 800 becomes 400.
        _arw = _rootVisualElement.worldBound.width / Screen.width;
        _arh = _rootVisualElement.worldBound.height / Screen.height;

        _screenPos = Input.mousePosition;
        // Screen y grows upward from the bottom while panel y grows downward, so y is flipped
        // before scaling: on a 1080-high screen with ratio 1, mouse y 1000 becomes 80.
        var pos = new Vector2
        {
            x = _screenPos.x * _arw,
            y = (Screen.height - _screenPos.y) * _arh
        };
        _visualElementUnderMouse = _rootVisualElement.panel.Pick(pos);

        _lastVisualElementUnderMouseFrame = Time.frameCount;


        return _visualElementUnderMouse;
    }

    /// <summary>
    /// If shouldCheckInParent is false, returns directly if VisualElement is of type. If true, also checks in parents.
    /// </summary>
    bool IsMouseOverUIOfType<T>(bool shouldCheckInParent) where T : VisualElement
    {
        var ve = GetVisualElementUnderMouse();
        if (ve == null) return false;
        if (ve is T)
        {
            return true;
        }
        else if (shouldCheckInParent)
        {
            return ve.HasParentOfType<T>();
        }
        return false;
    }
    bool IsMouseOverUIWithClass(string className, bool shouldCheckInParent)
    {
        var ve = GetVisualElementUnderMouse();
        if (ve == null) return false;
        if (ve.ClassListContains(className))
        {
            return true;
        }
        else if (shouldCheckInParent)
        {
            return ve.HasParentWithClass(className);
        }
        return false;
    }

    bool IsMouseOverDraggable()
    {
        return IsMouseOverUIWithClass("draggable", true);
    }

    void SetCurrentFocusedInput(VisualElement input)
    {
        // The frame is stamped before the equality check, so GetFocusedVisualElement skips reading
        // focus again for the rest of this frame even when focus is unchanged.
        _lastFocusInputFrame = Time.frameCount;
        if (input == _currentFocusedInput)
        {
            return;
        }
        // The Return-key handler moves from the previous TextField to the new one, so only the
        // current input has it registered.
        if (_currentFocusedInput is TextField)
        {
            (_currentFocusedInput as TextField).UnregisterCallback<KeyDownEvent>(OnInputKeyDownEvent);
        }
        _currentFocusedInput = input;
        if (_currentFocusedInput is TextField)
        {
            (_currentFocusedInput as TextField).RegisterCallback<KeyDownEvent>(OnInputKeyDownEvent);
        }
    }

    private void OnInputKeyDownEvent(KeyDownEvent evt)
    {
        // Return blurs the input to end editing, and stopping propagation keeps the key press from
        // being handled further up the panel.
        if (evt.keyCode == KeyCode.Return)
        {
            _currentFocusedInput.Blur();
            evt.StopPropagation();
        }
    }

    VisualElement GetFocusedVisualElement()
    {
        // Reads the field rather than calling GetRootVisualElement, so focus reports null until
        // something such as the mouse lookup has cached the root.
        if (_rootVisualElement == null)
        {
            return null;
        }
        if (_lastFocusInputFrame == Time.frameCount)
        {
            return _currentFocusedInput;
        }
        // focusedElement is a Focusable; the cast gives null for focusables that are not
        // VisualElements, which clears the tracked input.
        SetCurrentFocusedInput(_rootVisualElement.panel.focusController.focusedElement as VisualElement);
        return _currentFocusedInput;
    }

    bool IsUIOfTypeFocused<T>(bool shouldCheckInParent) where T : VisualElement
    {
        var ve = GetFocusedVisualElement();
        if (ve == null) return false;
        if (ve is T)
        {
            return true;
        }
        else if (shouldCheckInParent)
        {
            return ve.HasParentOfType<T>();
        }

        return false;
    }

    bool IsUIWithClassFocused(string className, bool shouldCheckInParent)
    {
        var ve = GetFocusedVisualElement();
        if (ve == null) return false;
        if (ve.ClassListContains(className))
        {
            return true;
        }
        else if (shouldCheckInParent)
        {
            return ve.HasParentWithClass(className);
        }

        return false;
    }

    //cheks
    const string DROPDOWN_OPTIONS_CLASS_NAME = "unity-base-dropdown__container-outer";
    /// <summary>
    /// Input fields and anything carrying the draggable class, on the element or an ancestor, count
    /// as buttons too.
    /// </summary>
    public bool IsMouseOverButton()
    {
        return IsMouseOverUIOfType<Button>(true) || IsMouseOverInputField() || IsMouseOverDraggable();
    }
    /// <summary>
    /// Open dropdown options are matched by the USS class of their outer container, so a pointer
    /// over an expanded option list counts as over an input field.
    /// </summary>
    public bool IsMouseOverInputField()
    {
        return IsMouseOverUIOfType<TextField>(true) || IsMouseOverUIOfType<DropdownField>(true) || IsMouseOverUIWithClass(DROPDOWN_OPTIONS_CLASS_NAME, true);
    }
    public bool IsMouseOverScrollView()
    {
        return IsMouseOverUIOfType<ScrollView>(true);
    }

    /// <summary>
    /// Only text fields and open dropdown option lists count as focused input; a focused Button
    /// does not.
    /// </summary>
    public bool IsUIInputFocused()
    {
        return IsUIOfTypeFocused<TextField>(true) || IsUIWithClassFocused(DROPDOWN_OPTIONS_CLASS_NAME, true);
    }
}
