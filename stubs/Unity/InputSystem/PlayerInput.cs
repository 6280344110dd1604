// Stand-in for UnityEngine.InputSystem.PlayerInput (Unity Input System package, not available outside the editor); fed by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        private static readonly List<PlayerInput> enabledPlayerInputs = new List<PlayerInput>();
        private static readonly Queue<KeyValuePair<string, bool>> queuedActions = new Queue<KeyValuePair<string, bool>>();

        [NonSerialized] private InputActionAsset actionAsset;

        public InputActionAsset actions
        {
            // Unity's getter returns null when no asset has been assigned. This stub instead
            // creates an empty InputActionAsset on first read and keeps it, so the getter never
            // gives null.
            get { return actionAsset ??= new InputActionAsset(); }
            set { actionAsset = value; }
        }

        public event Action<InputAction.CallbackContext> onActionTriggered;

        /// <summary>
        /// Unity's PlayerInput also activates its action map and pairs devices when it is enabled.
        /// This stub only records itself in the static list and hooks the host frame events.
        /// </summary>
        private void OnEnable()
        {
            if (!enabledPlayerInputs.Contains(this))
            {
                enabledPlayerInputs.Add(this);
            }
            ListenToFrames();
        }

        private void OnDisable()
        {
            enabledPlayerInputs.Remove(this);
        }

        private void OnDestroy()
        {
            enabledPlayerInputs.Remove(this);
        }

        // Queued; applied in order at the start of the next frame (EngineHost.FrameStarted).
        public static void HostTriggerAction(string actionName, bool pressed)
        {
            ListenToFrames();
            queuedActions.Enqueue(new KeyValuePair<string, bool>(actionName, pressed));
        }

        // Applied at once to the action of that name of every enabled PlayerInput (no callback).
        public static void HostSetActionValue(string actionName, object value)
        {
            foreach (PlayerInput playerInput in LivePlayerInputs())
            {
                InputAction action = playerInput.actions?.FindAction(actionName);
                if (action != null)
                {
                    action.HostSetValue(value);
                }
            }
        }

        private static void ListenToFrames()
        {
            EngineHost.FrameStarted -= FlushQueuedActions;
            EngineHost.FrameStarted += FlushQueuedActions;
            EngineHost.Resetting -= ReleaseAll;
            EngineHost.Resetting += ReleaseAll;
        }

        private static void ReleaseAll()
        {
            queuedActions.Clear();
            enabledPlayerInputs.Clear();
        }

        private static List<PlayerInput> LivePlayerInputs()
        {
            enabledPlayerInputs.RemoveAll(p => p == null);
            List<PlayerInput> live = new List<PlayerInput>();
            foreach (PlayerInput playerInput in enabledPlayerInputs)
            {
                if (playerInput.isActiveAndEnabled && playerInput.actions != null && playerInput.actions.enabled)
                {
                    live.Add(playerInput);
                }
            }
            return live;
        }

        private static void FlushQueuedActions()
        {
            while (queuedActions.Count > 0)
            {
                KeyValuePair<string, bool> queued = queuedActions.Dequeue();
                foreach (PlayerInput playerInput in LivePlayerInputs())
                {
                    InputAction action = playerInput.actions.FindAction(queued.Key);
                    if (action == null)
                    {
                        continue;
                    }
                    InputAction.CallbackContext context = action.HostPress(queued.Value);
                    try
                    {
                        playerInput.onActionTriggered?.Invoke(context);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    action.HostEndCallback();
                }
            }
        }
    }
}
