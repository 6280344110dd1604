// Stand-in for UnityEngine.UIElements manipulators (Manipulator, MouseManipulator, PointerManipulator, Clickable, capture; Unity engine, not available outside the editor).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public abstract class Manipulator : IManipulator
    {
        VisualElement m_Target;

        protected abstract void RegisterCallbacksOnTarget();
        protected abstract void UnregisterCallbacksFromTarget();

        public VisualElement target
        {
            get => m_Target;
            set
            {
                if (m_Target != null)
                {
                    UnregisterCallbacksFromTarget();
                }
                m_Target = value;
                if (m_Target != null)
                {
                    RegisterCallbacksOnTarget();
                }
            }
        }
    }

    public static class VisualElementExtensions
    {
        public static void AddManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null)
            {
                manipulator.target = ele;
            }
        }

        public static void RemoveManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null)
            {
                manipulator.target = null;
            }
        }
    }

    public enum MouseButton { LeftMouse = 0, RightMouse = 1, MiddleMouse = 2 }

    public struct ManipulatorActivationFilter
    {
        public MouseButton button { get; set; }
        public EventModifiers modifiers { get; set; }
        public int clickCount { get; set; }

        public bool Matches(IMouseEvent e)
        {
            return e != null && (int)button == e.button && HasModifiers(e.altKey, e.ctrlKey, e.shiftKey, e.commandKey)
                && (clickCount == 0 || e.clickCount >= clickCount);
        }

        public bool Matches(IPointerEvent e)
        {
            return e != null && (int)button == e.button && HasModifiers(e.altKey, e.ctrlKey, e.shiftKey, e.commandKey)
                && (clickCount == 0 || e.clickCount >= clickCount);
        }

        // Every modifier must be held exactly as the filter asks (so a shift-click does not match a plain filter).
        bool HasModifiers(bool alt, bool ctrl, bool shift, bool command)
        {
            return ((modifiers & EventModifiers.Alt) != 0) == alt
                && ((modifiers & EventModifiers.Control) != 0) == ctrl
                && ((modifiers & EventModifiers.Shift) != 0) == shift
                && ((modifiers & EventModifiers.Command) != 0) == command;
        }
    }

    public abstract class MouseManipulator : Manipulator
    {
        ManipulatorActivationFilter m_CurrentActivator;

        public List<ManipulatorActivationFilter> activators { get; } = new List<ManipulatorActivationFilter>();

        protected bool CanStartManipulation(IMouseEvent e)
        {
            foreach (ManipulatorActivationFilter activator in activators)
            {
                if (activator.Matches(e))
                {
                    m_CurrentActivator = activator;
                    return true;
                }
            }
            return false;
        }

        protected bool CanStopManipulation(IMouseEvent e) => e != null && e.button == (int)m_CurrentActivator.button;

        internal bool CanStartPointer(IPointerEvent e)
        {
            foreach (ManipulatorActivationFilter activator in activators)
            {
                if (activator.Matches(e))
                {
                    m_CurrentActivator = activator;
                    return true;
                }
            }
            return false;
        }

        internal bool CanStopPointer(IPointerEvent e) => e != null && e.button == (int)m_CurrentActivator.button;
    }

    public abstract class PointerManipulator : MouseManipulator
    {
        protected bool CanStartManipulation(IPointerEvent e) => CanStartPointer(e);
        protected bool CanStopManipulation(IPointerEvent e) => CanStopPointer(e);
    }

    // Unity's Clickable for the mouse: it acts on the compatibility mouse events, stopping the pointer-down and
    // the mouse-down at once (later callbacks on the same element do not see them), captures the mouse, and on
    // mouse-up over its target raises clicked.
    public class Clickable : PointerManipulator
    {
        public event Action clicked;
        public event Action<EventBase> clickedWithEventInfo;

        protected bool active { get; set; }

        public Clickable(Action handler)
        {
            clicked = handler;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
        }

        public Clickable(Action<EventBase> handler)
        {
            clickedWithEventInfo = handler;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseDownEvent>(OnMouseDown);
            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
            target.RegisterCallback<PointerDownEvent>(OnPointerDown);
            target.RegisterCallback<PointerUpEvent>(OnPointerUp);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
            target.UnregisterCallback<PointerDownEvent>(OnPointerDown);
            target.UnregisterCallback<PointerUpEvent>(OnPointerUp);
            active = false;
        }

        protected void OnMouseDown(MouseDownEvent evt)
        {
            if (CanStartManipulation(evt))
            {
                active = true;
                target.CaptureMouse();
                evt.StopImmediatePropagation();
            }
        }

        protected void OnMouseUp(MouseUpEvent evt)
        {
            if (!active || !CanStopManipulation(evt))
            {
                return;
            }
            active = false;
            target.ReleaseMouse();
            if (UIHost.IsPointerOver(target))
            {
                Invoke(evt);
            }
            evt.StopPropagation();
        }

        void OnPointerDown(PointerDownEvent evt)
        {
            if (CanStartManipulation(evt))
            {
                evt.StopImmediatePropagation();
            }
        }

        void OnPointerUp(PointerUpEvent evt)
        {
            if (active && CanStopManipulation(evt))
            {
                evt.StopPropagation();
            }
        }

        protected void Invoke(EventBase evt)
        {
            clicked?.Invoke();
            clickedWithEventInfo?.Invoke(evt);
        }
    }

    // One pointer (the mouse): capturing sends its events to the capturing element until released.
    public static class PointerCaptureHelper
    {
        internal static IEventHandler s_Captured;

        /// <summary>
        /// The pointer id is ignored, so one slot holds the capture for every pointer, and no
        /// capture or capture-lost events are sent. Unity, unlike this stub, tracks capture per
        /// pointer id and dispatches those events.
        /// </summary>
        public static void CapturePointer(this IEventHandler handler, int pointerId)
        {
            s_Captured = handler;
        }

        public static void ReleasePointer(this IEventHandler handler, int pointerId)
        {
            if (s_Captured == handler)
            {
                s_Captured = null;
            }
        }
    }

    public static class MouseCaptureController
    {
        public static void CaptureMouse(this IEventHandler handler) => handler.CapturePointer(PointerId.mousePointerId);
        public static void ReleaseMouse(this IEventHandler handler) => handler.ReleasePointer(PointerId.mousePointerId);
    }
}
