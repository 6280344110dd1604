using System;
using UnityEngine;
using UnityEngine.UI;
using ByteCobra.Logging;


/// <summary>
/// The state is the name of the selected child Button, and that button is made non-interactable.
/// </summary>
public class SwitchDisplayer : MonoBehaviour
{
    UnityEngine.UI.Button[] buttons;
    [SerializeField] string defaultState = "first";
    string currentState = "";
    [HideInInspector] public Action onStateChange;
    [SerializeField] bool canBeWithoutSelectedState = false;

    public string GetCurrentState()
    {
        return currentState;
    }

    private void Awake()
    {
        Setup();
    }


    public void Setup()
    {
        FindButtons();
        FindStartState();
        SetupButtonsCallbacks();
    }

    private void FindButtons()
    {
        Log.Debug("Finding buttons");
        // Includes nested children; this overload skips inactive ones.
        buttons = GetComponentsInChildren<Button>();
    }

    private void FindStartState()
    {
        // "first" and "last" need at least one child Button, as does the fallback when no
        // selection is allowed to be empty. Any other non-empty value is taken as the state name
        // as is, even with no matching button.
        if (defaultState == "first")
        {
            currentState = buttons[0].name;
        }
        else if (defaultState == "last")
        {
            currentState = buttons[buttons.Length - 1].name;
        }
        else if (defaultState != "")
        {
            currentState = defaultState;
        }
        if (currentState == "")
        {
            if (!canBeWithoutSelectedState)
            {
                currentState = buttons[0].name;
            }
        }
        // The start state is applied without raising onStateChange.
        UpdateButtons();
    }

    /// <summary>
    /// setup the buttons callbacks. Note that the callbacks are removed before adding the new ones.
    /// </summary>
    private void SetupButtonsCallbacks()
    {
        Log.Debug("Setting up buttons callbacks on " + buttons.Length + " buttons");
        foreach (var button in buttons)
        {
            // Clearing first stops repeated Setup calls from stacking listeners; only listeners
            // added from script are removed.
            button.onClick.RemoveAllListeners();
            // The button's name at setup time becomes the state it selects.
            button.onClick.AddListener(() => ButtonClicked(button.name));
        }
    }

    /// <summary>
    /// Set the current state of the switch displayer.
    /// </summary>
    /// <param name="newState">the name of the new state.</param>
    public void SetCurrentState(string newState)
    {
        Log.Debug("Setting current state to " + newState + " from " + currentState);
        // Setting the state from code never raises onStateChange; only a click does.
        if (newState == currentState) return;
        currentState = newState;
        UpdateButtons();
    }

    /// <summary>
    /// Update the buttons interactable status. (the button with the current state will be not interactable)
    /// </summary>
    public void UpdateButtons()
    {
        foreach (var button in buttons)
        {
            if (button.name == currentState)
            {
                button.interactable = false;
            }
            else
            {
                button.interactable = true;
            }
        }
    }

    /// <summary>
    /// Called when a button is clicked. (From OnClick UnityEvent)
    /// </summary>
    /// <param name="buttonName">The name of the button.</param>
    public void ButtonClicked(string buttonName)
    {
        Log.Debug("Button clicked: " + buttonName + " current state: " + currentState);
        if (buttonName == currentState) return;
        SetCurrentState(buttonName);
        Log.Debug("invoke state change with " + currentState);
        onStateChange?.Invoke();
    }



}
