// Stand-in for the UnityEngine.UIElements event system (EventBase, callbacks, dispatch, event types; Unity engine, not available outside the editor).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }
}

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public enum PropagationPhase { None = 0, TrickleDown = 1, AtTarget = 2, BubbleUp = 3, DefaultAction = 4, DefaultActionAtTarget = 5 }
    public enum TrickleDown { NoTrickleDown = 0, TrickleDown = 1 }

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
        void HandleEvent(EventBase evt);
        bool HasTrickleDownHandlers();
        bool HasBubbleUpHandlers();
    }

    public abstract class EventBase : IDisposable
    {
        static long s_LastTypeId;

        protected static long RegisterEventType() => ++s_LastTypeId;

        protected EventBase()
        {
            Init();
        }

        public virtual long eventTypeId => -1;
        public long timestamp { get; private set; }
        public bool bubbles { get; protected set; }
        public bool tricklesDown { get; protected set; }
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }
        public bool isDefaultPrevented { get; private set; }

        protected virtual void Init()
        {
            timestamp = (long)(Time.time * 1000f);
            bubbles = false;
            tricklesDown = false;
            target = null;
            currentTarget = null;
            propagationPhase = PropagationPhase.None;
            isPropagationStopped = false;
            isImmediatePropagationStopped = false;
            isDefaultPrevented = false;
        }

        public void StopPropagation()
        {
            isPropagationStopped = true;
        }

        public void StopImmediatePropagation()
        {
            isPropagationStopped = true;
            isImmediatePropagationStopped = true;
        }

        public void PreventDefault()
        {
            isDefaultPrevented = true;
        }

        /// <summary>
        /// Empty in this stub; in Unity, disposing a pooled event releases it back to its pool.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        static readonly long s_TypeId = RegisterEventType();
        public override long eventTypeId => s_TypeId;

        /// <summary>
        /// Each call allocates a new event here. Unity's GetPooled takes an instance from a
        /// per-type pool that Dispose refills, so in this stub a disposed event is never handed out
        /// again.
        /// </summary>
        public static T GetPooled() => new T();
    }

    public abstract class CallbackEventHandler : IEventHandler
    {
        sealed class Registration
        {
            public Type type;
            public Delegate callback;
            public TrickleDown phase;
            public Action<EventBase> invoke;
            public bool removed;
        }

        List<Registration> m_Callbacks;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            if (callback == null)
            {
                throw new ArgumentException("callback parameter is null");
            }
            m_Callbacks ??= new List<Registration>();
            if (m_Callbacks.Exists(r => r.type == typeof(TEventType) && r.phase == useTrickleDown && r.callback.Equals(callback)))
            {
                return;
            }
            m_Callbacks.Add(new Registration
            {
                type = typeof(TEventType),
                callback = callback,
                phase = useTrickleDown,
                invoke = e => callback((TEventType)e)
            });
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            if (m_Callbacks == null || callback == null)
            {
                return;
            }
            int i = m_Callbacks.FindIndex(r => r.type == typeof(TEventType) && r.phase == useTrickleDown && r.callback.Equals(callback));
            if (i >= 0)
            {
                m_Callbacks[i].removed = true;
                m_Callbacks.RemoveAt(i);
            }
        }

        public abstract void SendEvent(EventBase e);

        public virtual void HandleEvent(EventBase evt)
        {
            if (evt == null || m_Callbacks == null)
            {
                return;
            }
            PropagationPhase phase = evt.propagationPhase;
            foreach (Registration r in m_Callbacks.ToArray())
            {
                if (evt.isImmediatePropagationStopped)
                {
                    break;
                }
                if (r.removed || r.type != evt.GetType())
                {
                    continue;
                }
                bool matches = phase == PropagationPhase.AtTarget
                    || (phase == PropagationPhase.TrickleDown && r.phase == TrickleDown.TrickleDown)
                    || (phase == PropagationPhase.BubbleUp && r.phase == TrickleDown.NoTrickleDown);
                if (!matches)
                {
                    continue;
                }
                try
                {
                    r.invoke(evt);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }

        public bool HasTrickleDownHandlers() => m_Callbacks != null && m_Callbacks.Exists(r => r.phase == TrickleDown.TrickleDown);
        public bool HasBubbleUpHandlers() => m_Callbacks != null && m_Callbacks.Exists(r => r.phase == TrickleDown.NoTrickleDown);
    }

    // Dispatches like Unity: trickle-down from the root to the target's parent, the target, then bubble-up.
    // An event sent while another is being dispatched waits until that one is done (Unity's dispatcher gate).
    internal static class EventDispatcher
    {
        static readonly Queue<EventBase> s_Queue = new Queue<EventBase>();
        static int s_Gate;

        internal static void Dispatch(EventBase evt, bool immediate)
        {
            if (s_Gate > 0 && !immediate)
            {
                s_Queue.Enqueue(evt);
                return;
            }
            s_Gate++;
            try
            {
                Propagate(evt);
                if (s_Gate == 1)
                {
                    while (s_Queue.Count > 0)
                    {
                        Propagate(s_Queue.Dequeue());
                    }
                }
            }
            finally
            {
                s_Gate--;
            }
        }

        internal static void Reset()
        {
            s_Queue.Clear();
        }

        static void Propagate(EventBase evt)
        {
            if (!(evt.target is VisualElement target) || target.panel == null)
            {
                return;
            }
            List<VisualElement> path = new List<VisualElement>();
            for (VisualElement p = target.hierarchy.parent; p != null; p = p.hierarchy.parent)
            {
                path.Add(p);
            }
            if (evt.tricklesDown)
            {
                for (int i = path.Count - 1; i >= 0 && !evt.isPropagationStopped; i--)
                {
                    Invoke(evt, path[i], PropagationPhase.TrickleDown);
                }
            }
            if (!evt.isPropagationStopped)
            {
                Invoke(evt, target, PropagationPhase.AtTarget);
            }
            if (evt.bubbles)
            {
                for (int i = 0; i < path.Count && !evt.isPropagationStopped; i++)
                {
                    Invoke(evt, path[i], PropagationPhase.BubbleUp);
                }
            }
            // No default-action phase follows in this stub, so PreventDefault has no effect and no
            // element's default action runs. Unity, unlike this stub, runs the target's default
            // actions after bubble-up unless the default was prevented.
            evt.currentTarget = null;
            evt.propagationPhase = PropagationPhase.None;
        }

        static void Invoke(EventBase evt, VisualElement element, PropagationPhase phase)
        {
            evt.currentTarget = element;
            evt.propagationPhase = phase;
            if (evt is IMouseEventInternal m)
            {
                // The local position is the world position minus the corner of the element's world
                // bound, so any scale or rotation on the element is ignored. Unity, unlike this
                // stub, converts through the element's world-to-local transform.
                m.SetLocal(m.GetWorld() - element.worldBound.position);
            }
            element.HandleEvent(evt);
        }
    }

    internal interface IMouseEventInternal
    {
        Vector2 GetWorld();
        void SetLocal(Vector2 local);
    }

    public static class PointerId
    {
        public static readonly int mousePointerId = 0;
    }

    public static class PointerType
    {
        public static readonly string mouse = "mouse";
    }

    public interface IMouseEvent
    {
        EventModifiers modifiers { get; }
        Vector2 mousePosition { get; }
        Vector2 localMousePosition { get; }
        Vector2 mouseDelta { get; }
        int clickCount { get; }
        int button { get; }
        int pressedButtons { get; }
        bool shiftKey { get; }
        bool ctrlKey { get; }
        bool commandKey { get; }
        bool altKey { get; }
        bool actionKey { get; }
    }

    public interface IPointerEvent
    {
        int pointerId { get; }
        string pointerType { get; }
        bool isPrimary { get; }
        int button { get; }
        int pressedButtons { get; }
        Vector3 position { get; }
        Vector3 localPosition { get; }
        Vector3 deltaPosition { get; }
        int clickCount { get; }
        EventModifiers modifiers { get; }
        bool shiftKey { get; }
        bool ctrlKey { get; }
        bool commandKey { get; }
        bool altKey { get; }
        bool actionKey { get; }
    }

    public abstract class MouseEventBase<T> : EventBase<T>, IMouseEvent, IMouseEventInternal where T : MouseEventBase<T>, new()
    {
        public EventModifiers modifiers { get; protected set; }
        public Vector2 mousePosition { get; protected set; }
        public Vector2 localMousePosition { get; internal set; }
        public Vector2 mouseDelta { get; protected set; }
        public int clickCount { get; protected set; }
        public int button { get; protected set; }
        public int pressedButtons { get; protected set; }
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool commandKey => (modifiers & EventModifiers.Command) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
        /// <summary>
        /// In this stub this is always the Control flag; in Unity, actionKey is the Command key on
        /// macOS and Control on other platforms.
        /// </summary>
        public bool actionKey => ctrlKey;

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            modifiers = EventModifiers.None;
            mousePosition = Vector2.zero;
            localMousePosition = Vector2.zero;
            mouseDelta = Vector2.zero;
            clickCount = 0;
            button = 0;
            pressedButtons = 0;
        }

        public static T GetPooled(Vector2 position, int button, int clickCount, Vector2 delta, EventModifiers modifiers = EventModifiers.None)
        {
            T e = GetPooled();
            e.mousePosition = position;
            e.localMousePosition = position;
            e.button = button;
            e.clickCount = clickCount;
            e.mouseDelta = delta;
            e.modifiers = modifiers;
            e.pressedButtons = button >= 0 ? 1 << button : 0;
            return e;
        }

        internal static T Create(Vector2 position, int button, int pressedButtons, int clickCount, EventModifiers modifiers)
        {
            T e = GetPooled(position, button, clickCount, Vector2.zero, modifiers);
            e.pressedButtons = pressedButtons;
            return e;
        }

        Vector2 IMouseEventInternal.GetWorld() => mousePosition;
        void IMouseEventInternal.SetLocal(Vector2 local) => localMousePosition = local;
    }

    public sealed class MouseDownEvent : MouseEventBase<MouseDownEvent> { }
    public sealed class MouseUpEvent : MouseEventBase<MouseUpEvent> { }
    public sealed class MouseMoveEvent : MouseEventBase<MouseMoveEvent> { }
    public sealed class MouseOverEvent : MouseEventBase<MouseOverEvent> { }
    public sealed class MouseOutEvent : MouseEventBase<MouseOutEvent> { }

    public sealed class MouseEnterEvent : MouseEventBase<MouseEnterEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    public sealed class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    public sealed class WheelEvent : MouseEventBase<WheelEvent>
    {
        public Vector3 delta { get; internal set; }
    }

    public abstract class PointerEventBase<T> : EventBase<T>, IPointerEvent, IMouseEventInternal where T : PointerEventBase<T>, new()
    {
        public int pointerId { get; protected set; }
        public string pointerType { get; protected set; }
        public bool isPrimary { get; protected set; }
        public int button { get; protected set; }
        public int pressedButtons { get; protected set; }
        public Vector3 position { get; protected set; }
        public Vector3 localPosition { get; internal set; }
        public Vector3 deltaPosition { get; protected set; }
        public int clickCount { get; protected set; }
        public EventModifiers modifiers { get; protected set; }
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool commandKey => (modifiers & EventModifiers.Command) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
        /// <summary>
        /// As in the mouse events, this is Control only on every platform, unlike Unity, where
        /// macOS uses Command.
        /// </summary>
        public bool actionKey => ctrlKey;

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            pointerId = PointerId.mousePointerId;
            pointerType = PointerType.mouse;
            isPrimary = true;
            button = -1;
            pressedButtons = 0;
            position = Vector3.zero;
            localPosition = Vector3.zero;
            deltaPosition = Vector3.zero;
            clickCount = 0;
            modifiers = EventModifiers.None;
        }

        internal static T Create(Vector2 position, int button, int pressedButtons, int clickCount, EventModifiers modifiers)
        {
            T e = GetPooled();
            e.position = new Vector3(position.x, position.y, 0f);
            e.localPosition = e.position;
            e.button = button;
            e.pressedButtons = pressedButtons;
            e.clickCount = clickCount;
            e.modifiers = modifiers;
            return e;
        }

        Vector2 IMouseEventInternal.GetWorld() => new Vector2(position.x, position.y);
        void IMouseEventInternal.SetLocal(Vector2 local) => localPosition = new Vector3(local.x, local.y, 0f);
    }

    public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public sealed class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public sealed class PointerOverEvent : PointerEventBase<PointerOverEvent> { }
    public sealed class PointerOutEvent : PointerEventBase<PointerOutEvent> { }
    public sealed class ClickEvent : PointerEventBase<ClickEvent> { }

    public sealed class PointerEnterEvent : PointerEventBase<PointerEnterEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    public sealed class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    public abstract class KeyboardEventBase<T> : EventBase<T> where T : KeyboardEventBase<T>, new()
    {
        public EventModifiers modifiers { get; protected set; }
        public char character { get; protected set; }
        public KeyCode keyCode { get; protected set; }
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool commandKey => (modifiers & EventModifiers.Command) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
        /// <summary>
        /// As in the mouse events, this is Control only on every platform, unlike Unity, where
        /// macOS uses Command.
        /// </summary>
        public bool actionKey => ctrlKey;

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            modifiers = EventModifiers.None;
            character = '\0';
            keyCode = default;
        }

        public static T GetPooled(char c, KeyCode keyCode, EventModifiers modifiers)
        {
            T e = GetPooled();
            e.character = c;
            e.keyCode = keyCode;
            e.modifiers = modifiers;
            return e;
        }
    }

    public sealed class KeyDownEvent : KeyboardEventBase<KeyDownEvent> { }
    public sealed class KeyUpEvent : KeyboardEventBase<KeyUpEvent> { }

    public abstract class FocusEventBase<T> : EventBase<T> where T : FocusEventBase<T>, new()
    {
        public Focusable relatedTarget { get; protected set; }
        public FocusController focusController { get; protected set; }

        protected override void Init()
        {
            base.Init();
            tricklesDown = true;
            relatedTarget = null;
            focusController = null;
        }

        internal static T Create(IEventHandler target, Focusable relatedTarget, FocusController focusController)
        {
            T e = GetPooled();
            e.target = target;
            e.relatedTarget = relatedTarget;
            e.focusController = focusController;
            return e;
        }
    }

    public sealed class FocusEvent : FocusEventBase<FocusEvent> { }
    public sealed class BlurEvent : FocusEventBase<BlurEvent> { }

    public sealed class FocusInEvent : FocusEventBase<FocusInEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = true;
        }
    }

    public sealed class FocusOutEvent : FocusEventBase<FocusOutEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = true;
        }
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            previousValue = default;
            newValue = default;
        }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            ChangeEvent<T> e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }

    public abstract class PanelChangedEventBase<T> : EventBase<T> where T : PanelChangedEventBase<T>, new()
    {
        public IPanel originPanel { get; protected set; }
        public IPanel destinationPanel { get; protected set; }

        public static T GetPooled(IPanel originPanel, IPanel destinationPanel)
        {
            T e = GetPooled();
            e.originPanel = originPanel;
            e.destinationPanel = destinationPanel;
            return e;
        }
    }

    public sealed class AttachToPanelEvent : PanelChangedEventBase<AttachToPanelEvent> { }
    public sealed class DetachFromPanelEvent : PanelChangedEventBase<DetachFromPanelEvent> { }

    public sealed class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public Rect oldRect { get; private set; }
        public Rect newRect { get; private set; }

        public static GeometryChangedEvent GetPooled(Rect oldRect, Rect newRect)
        {
            GeometryChangedEvent e = GetPooled();
            e.oldRect = oldRect;
            e.newRect = newRect;
            return e;
        }
    }

    /// <summary>
    /// Unlike Unity's version, this event carries no transitioned property names and no elapsed
    /// time.
    /// </summary>
    public sealed class TransitionEndEvent : EventBase<TransitionEndEvent>
    {

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
        }
    }
}
