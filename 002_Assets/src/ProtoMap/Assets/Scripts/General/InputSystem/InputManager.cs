/*
 * A single MonoBehaviour receives Unity Input System callbacks through a PlayerInput component and
 * passes them to a list of subscriptions sorted by priority. onActionTriggered delivers press
 * start and press end, while Update creates a hold step each frame for every action whose hold
 * flag is set. Dispatch walks the subscriptions from the lowest priority value upward and stops at
 * the first receiver that consumes the input. The manager also keeps an on/off flag per input
 * type. Both query methods return false while no user is logged in.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public class InputManager : MonoBehaviour
{
    public static InputManager instance = null;

    /// <summary>
    /// Global param that say if an input type should be authorized or not.
    /// </summary>
    Dictionary<EInputType, bool> inputsTargetState = new Dictionary<EInputType, bool>();
    
    [SerializeField] private List<EInputType> enabledInputsOnStart = new List<EInputType>();

    private PlayerInput playerInput;
    
    private List<ScpInputSubscription> subscriptions = new List<ScpInputSubscription>();
    
    private Dictionary<EInputAction, bool> inputActionsHoldState = new Dictionary<EInputAction, bool>();

    /// <summary>
    /// Finds a manager in the scene or creates one on a new GameObject; in that case Unity runs
    /// Awake during AddComponent, before the reference is returned.
    /// </summary>
    public static InputManager GetRef()
    {
        if (instance == null)
        {
            //seek into scene
            instance = FindObjectOfType<InputManager>();
        }
        if (instance == null)
        {
            //create
            instance = new GameObject("InputManager").AddComponent<InputManager>();
        }
        return instance;
    }

    public bool GetInputState(EInputType inputType)
    {
        if(!ScpAuthManager.IsLoggedIn())
            return false;
        
        // An input type never set is added as false, so unlisted types count as disabled.
        if (!inputsTargetState.ContainsKey(inputType))
        {
            inputsTargetState.Add(inputType, false);
        }
        return inputsTargetState[inputType];
    }

    public void SetInputState(EInputType inputType, bool state)
    {
        if (!inputsTargetState.ContainsKey(inputType))
        {
            inputsTargetState.Add(inputType, false);
        }
        inputsTargetState[inputType] = state;
    }

    public string TranslateInputAction(EInputAction inputAction)
    {
        return inputAction.ToString();
    }

    /// <summary>
    /// Any non-zero reading counts as pressed; the action has to produce a value that
    /// ReadValue&lt;float&gt; accepts.
    /// </summary>
    public bool ReadInputValue(EInputAction inputAction)
    {
        /// float with threshold
        float rawValue = ReadInputValue<float>(inputAction);
        bool isPressed = !rawValue.AlmostEqual(0);
        return isPressed;
    }

    public T ReadInputValue<T>(EInputAction inputAction) where T : struct
    {
        // The enum member's name is used as the action name, so action names in the asset must
        // match EInputAction names exactly.
        return ReadInputValue<T>(TranslateInputAction(inputAction));
    }
    
    public T ReadInputValue<T>(string inputName) where T : struct
    {
        // The actions indexer throws when no action has that name.
        InputAction inputAction = playerInput.actions[inputName];
        return inputAction.ReadValue<T>();
    }

    public List<ScpInputSubscription> GetSubscriptions() { return subscriptions; }

    /// <summary>
    /// Duplicates are judged by IsSame, not by reference.
    /// </summary>
    public void AddSubscription(ScpInputSubscription newSub)
    {
        //check if this Sub wasn't already added
        if (subscriptions.Find(subscription => subscription.IsSame(newSub)) != null) return;
        subscriptions.Add(newSub);

        ReorderInputSubscriptions(); //reorder priorities
    }

    private void ReorderInputSubscriptions()
    {
        // Sorts ascending, so a lower priority value receives input first; List.Sort is not
        // stable, so equal priorities may change order.
        subscriptions.Sort((sub1, sub2) => sub1.GetPriority().CompareTo(sub2.GetPriority()));
    }

    public void RemoveSubscription(ScpInputSubscription subToRm)
    {
        ScpInputSubscription subscriptionToRemove = subscriptions.Find(subscription => subscription.IsSame(subToRm));
        if (subscriptionToRemove == null) return;
        
        subscriptions.Remove(subscriptionToRemove);
    }
    
    public void RemoveAllInputSubscriptionsOfReceiver(IScpInputReceiver receiver)
    {
        for (int i = 0; i < subscriptions.Count; i++)
        {
            ScpInputSubscription subscription = subscriptions[i];
            if (subscription.GetReceiver() == receiver)
            {
                RemoveSubscription(subscription);
                // Steps back because the removal shifts the next element into index i.
                i--;
            }
        }
    }

    public bool GetInputActionHoldState(EInputAction inputAction)
    {
        if(!ScpAuthManager.IsLoggedIn())
            return false;

        if (!inputActionsHoldState.ContainsKey(inputAction))
        {
            inputActionsHoldState.Add(inputAction, false);
        }
        
        return inputActionsHoldState[inputAction];
    }

    public void SetInputActionHoldState(EInputAction inputAction, bool state)
    {
        if (!inputActionsHoldState.ContainsKey(inputAction))
        {
            inputActionsHoldState.Add(inputAction, false);
        }
        
        inputActionsHoldState[inputAction] = state;
    }

    private void Awake()
    {
        // Uses any PlayerInput in the scene, or adds one to this object, before the input types
        // listed for startup are enabled.
        playerInput = FindObjectOfType<PlayerInput>();
        if (playerInput == null)
        {
            playerInput = gameObject.AddComponent<PlayerInput>();
        }
        
        foreach (EInputType inputType in enabledInputsOnStart)
        {
            SetInputState(inputType, true);
        }
    }

    private void Start()
    {
        // Registers on the PlayerInput found in the scene in Start, after Awake has made sure one
        // exists.
        PlayerInput playerInput = FindObjectOfType<PlayerInput>();
        playerInput.onActionTriggered += InputCallback;
    }

    private void Update()
    {
        // Hold steps are dispatched every frame for each action still flagged as held.
        UpdateHoldingStates();
    }

    private void InputCallback(InputAction.CallbackContext context)
    {
        // The release is recorded before the UI-focus and game-state checks, so an action released
        // while the UI has focus or the game is not PLAYING is not left flagged as held.
        if (context.phase == InputActionPhase.Canceled &&
            System.Enum.TryParse(context.action.name, out EInputAction releasedAction))
        {
            SetInputActionHoldState(releasedAction, false);
        }
        
        ScpUIManager uiManager = ScpUIManager.GetRef();
        if (uiManager != null && uiManager.IsUIInputFocused())
        {
            return;
        }
        
        if (ScpStateManager.GetGameState() != EGameState.PLAYING) {
            return;
        }
        
        // Enum.Parse throws for an action name that is no EInputAction member, unlike the TryParse
        // above.
        EInputAction inputAction = (EInputAction) System.Enum.Parse(typeof(EInputAction), context.action.name);
        
        // Only Performed and Canceled are dispatched; Performed also starts the hold flag that
        // Update turns into PRESS_HOLD steps.
        if (context.phase == InputActionPhase.Performed)
        {
            SetInputActionHoldState(inputAction, true);
            InputPerformed(inputAction, EInputPressStep.PRESS_START);
        }
        else if (context.phase == InputActionPhase.Canceled)
        {
            SetInputActionHoldState(inputAction, false);
            InputPerformed(inputAction, EInputPressStep.PRESS_END);
        }
    }

    /// <summary>
    /// Subscriptions that refuse input over buttons or scroll views are skipped while the pointer
    /// is over one.
    /// </summary>
    private void InputPerformed(EInputAction inputAction, EInputPressStep pressStep)
    {
        if(!ScpAuthManager.IsLoggedIn())
            return;

        ScpUIManager uiManager = ScpUIManager.GetRef();
        bool isMouseOverButton = uiManager != null && uiManager.IsMouseOverButton();
        bool isMouseOverScrollView = uiManager != null && uiManager.IsMouseOverScrollView();
        
        for (int i = 0; i < subscriptions.Count; i++)
        {
            ScpInputSubscription subscription = subscriptions[i];
            if (isMouseOverButton && !subscription.GetReceiveInputOverButton())
                continue;
            if(isMouseOverScrollView && !subscription.GetReceiveInputOverScrollView())
                continue;

            if (subscription.GetInputAction() == inputAction)
            {
                if (subscription.GetPressStep() == pressStep)
                {
                    bool inputWasConsumed = false;
                    if (pressStep == EInputPressStep.PRESS_START || 
                        pressStep == EInputPressStep.PRESS_END ||
                        pressStep == EInputPressStep.PRESS_HOLD)
                    {
                        /// call input
                        inputWasConsumed = subscription.GetReceiver().ReceiveInput(inputAction, pressStep);
                    }
                    
                    /// if input consumed, ignore following inputs
                    if (inputWasConsumed)
                    {
                        // Consumed input never reaches subscriptions later in the priority order.
                        return;
                    }
                }
            }
        }
    }

    private void UpdateHoldingStates()
    {
        if (!ScpAuthManager.IsLoggedIn())
            return;

        // Released actions stay in the dictionary as false and are skipped.
        foreach (var t in inputActionsHoldState)
        {
            EInputAction inputAction = t.Key;
            if(!inputActionsHoldState[inputAction])
                continue;
            InputPerformed(inputAction, EInputPressStep.PRESS_HOLD);
        }
    }
}
