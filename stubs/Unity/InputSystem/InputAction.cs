// Stand-in for UnityEngine.InputSystem.InputAction and its callback context (Unity Input System package, not available outside the editor).
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Imitates input actions whose value and phase the host sets directly instead of reading
    /// devices.
    /// </summary>
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public class InputAction
    {
        private object value;

        public InputAction(string name)
        {
            this.name = name;
            // Unity starts a new action in the Disabled phase until Enable is called, but here the
            // action is Waiting at once.
            phase = InputActionPhase.Waiting;
        }

        public string name { get; }
        public InputActionPhase phase { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public T ReadValue<T>() where T : struct
        {
            return ConvertValue<T>(value);
        }

        public object ReadValueAsObject()
        {
            return value;
        }

        public override string ToString()
        {
            return name;
        }

        internal void HostSetValue(object newValue)
        {
            value = newValue;
        }

        // Press: value 1, phase Performed; release: value 0, phase Canceled then back to Waiting.
        internal CallbackContext HostPress(bool pressed)
        {
            value = pressed ? 1f : 0f;
            phase = pressed ? InputActionPhase.Performed : InputActionPhase.Canceled;
            CallbackContext context = new CallbackContext(this, phase);
            if (pressed)
            {
                // Unity fires started before performed when a button is pressed, but this stub
                // fires only performed, so started handlers never run.
                performed?.Invoke(context);
            }
            else
            {
                canceled?.Invoke(context);
            }
            return context;
        }

        internal void HostEndCallback()
        {
            if (phase == InputActionPhase.Canceled)
            {
                phase = InputActionPhase.Waiting;
            }
        }

        internal static T ConvertValue<T>(object source) where T : struct
        {
            if (source == null)
            {
                return default;
            }
            if (source is T typed)
            {
                return typed;
            }
            // Unity throws when T does not match the control's value type, but this stub converts
            // instead, turning a Vector2 into its length and a bool into 0 or 1.
            if (source is Vector2 vector)
            {
                source = vector.magnitude;
            }
            else if (source is bool flag)
            {
                source = flag ? 1f : 0f;
            }
            if (typeof(T) == typeof(bool))
            {
                return (T)(object)(Convert.ToSingle(source, System.Globalization.CultureInfo.InvariantCulture) != 0f);
            }
            if (source is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)) && !typeof(T).IsEnum)
            {
                return (T)Convert.ChangeType(source, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            return default;
        }

        public struct CallbackContext
        {
            private readonly InputAction contextAction;
            private readonly InputActionPhase contextPhase;

            internal CallbackContext(InputAction action, InputActionPhase phase)
            {
                contextAction = action;
                contextPhase = phase;
            }

            public InputAction action => contextAction;
            public InputActionPhase phase => contextPhase;
            public bool started => contextPhase == InputActionPhase.Started;
            public bool performed => contextPhase == InputActionPhase.Performed;
            public bool canceled => contextPhase == InputActionPhase.Canceled;

            public T ReadValue<T>() where T : struct
            {
                return contextAction == null ? default : contextAction.ReadValue<T>();
            }

            public object ReadValueAsObject()
            {
                return contextAction?.ReadValueAsObject();
            }
        }
    }

    public class InputActionAsset : IEnumerable<InputAction>
    {
        private readonly List<InputAction> actionList = new List<InputAction>();

        public bool enabled { get; private set; } = true;

        public InputAction this[string actionNameOrId]
        {
            get
            {
                InputAction action = FindAction(actionNameOrId);
                if (action == null)
                {
                    throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "'");
                }
                return action;
            }
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            foreach (InputAction action in actionList)
            {
                if (string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase))
                {
                    return action;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in asset", nameof(actionNameOrId));
            }
            return null;
        }

        public void Disable()
        {
            enabled = false;
        }

        public InputAction HostAddAction(string name)
        {
            InputAction action = FindAction(name);
            if (action == null)
            {
                action = new InputAction(name);
                actionList.Add(action);
            }
            return action;
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            return actionList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
