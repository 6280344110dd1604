// Host side of the UI Toolkit stand-in (no Unity counterpart): the start program and the tests hover, click, type and choose through it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    // Stands in for the mouse and keyboard over the UI: there is no layout engine, so the host says which
    // element the pointer is over, and events carry that element's centre as their position.
    public static class UIHost
    {
        static VisualElement s_Hovered;

        public static VisualElement HoveredElement => s_Hovered;

        public static IEnumerable<VisualElement> AllPanels() => UIDocument.LiveRoots();

        // Moves the pointer over e (null: over no UI): Out/Leave for what it leaves, Over/Enter for what it enters,
        // then a move event.
        public static void Hover(VisualElement e)
        {
            if (e != null && e.panel == null)
            {
                e = null;
            }
            VisualElement old = s_Hovered;
            if (old != e)
            {
                List<VisualElement> oldChain = Chain(old);
                List<VisualElement> newChain = Chain(e);
                s_Hovered = e;
                if (old != null)
                {
                    SendPair<PointerOutEvent, MouseOutEvent>(old, old, -1, 0, 0);
                }
                foreach (VisualElement x in oldChain.Where(x => !newChain.Contains(x)))
                {
                    SendPair<PointerLeaveEvent, MouseLeaveEvent>(x, old, -1, 0, 0);
                }
                if (e != null)
                {
                    SendPair<PointerOverEvent, MouseOverEvent>(e, e, -1, 0, 0);
                }
                for (int i = newChain.Count - 1; i >= 0; i--)
                {
                    if (!oldChain.Contains(newChain[i]))
                    {
                        SendPair<PointerEnterEvent, MouseEnterEvent>(newChain[i], e, -1, 0, 0);
                    }
                }
            }
            VisualElement moveTarget = Captured() ?? e;
            if (moveTarget != null)
            {
                SendPair<PointerMoveEvent, MouseMoveEvent>(moveTarget, e, -1, 0, 0);
            }
        }

        // A left click on e: hover, pointer/mouse down (focus moves to the nearest focusable element), pointer/mouse up,
        // then ClickEvent. Buttons raise clicked on the mouse-up. Nothing happens on a disabled element.
        public static void Click(VisualElement e)
        {
            if (e == null || e.panel == null || !e.enabledInHierarchy)
            {
                return;
            }
            Hover(e);
            Press(e);
            Release(e);
            if (e.panel != null && e.enabledInHierarchy)
            {
                using (ClickEvent click = ClickEvent.Create(Center(e), 0, 0, 1, Modifiers()))
                {
                    click.target = e;
                    e.SendEvent(click);
                }
            }
        }

        // A left-button drag: hover from, pointer/mouse down on it, move over to (events go to whatever captured the
        // pointer), pointer/mouse up over to. No ClickEvent.
        public static void Drag(VisualElement from, VisualElement to)
        {
            if (from == null || from.panel == null || !from.enabledInHierarchy)
            {
                return;
            }
            Hover(from);
            Press(from);
            Hover(to);
            Release(to);
        }

        // Focuses the text field (or the first one inside the element given), sets its value from the text
        // (ChangeEvent when it differs; numbers read in invariant culture, bad text keeps the value), then leaves it.
        public static void Type(VisualElement field, string text)
        {
            VisualElement input = Find<IHostTextInput>(field);
            if (input == null)
            {
                Debug.LogWarning("UIHost.Type: no text field in " + field);
                return;
            }
            if (input.panel == null || !input.enabledInHierarchy)
            {
                return;
            }
            input.Focus();
            ((IHostTextInput)input).HostType(text);
            input.Blur();
        }

        // Picks a value in a dropdown (or the first one inside the element given); a toggle or foldout takes "true"/"false".
        public static void Choose(VisualElement dropdown, string value)
        {
            VisualElement target = dropdown is INotifyValueChanged<bool> ? dropdown : Find<DropdownField>(dropdown);
            if (target == null || target.panel == null || !target.enabledInHierarchy)
            {
                Debug.LogWarning("UIHost.Choose: no dropdown in " + dropdown);
                return;
            }
            Hover(target);
            if (target is DropdownField d)
            {
                if (!d.choices.Contains(value))
                {
                    Debug.LogWarning("UIHost.Choose: '" + value + "' is not a choice of " + d.name);
                    return;
                }
                d.value = value;
            }
            else if (target is INotifyValueChanged<bool> b && bool.TryParse(value, out bool on))
            {
                b.value = on;
            }
        }

        // A key pressed and released on the focused element (or the panel when nothing has focus).
        public static void Key(KeyCode key, char character = '\0')
        {
            VisualElement target = Panel.Default.focusController.focusedElement as VisualElement ?? Panel.Default.visualTree;
            using (KeyDownEvent down = KeyDownEvent.GetPooled(character, key, Modifiers()))
            {
                target.SendEvent(down);
            }
            using (KeyUpEvent up = KeyUpEvent.GetPooled(character, key, Modifiers()))
            {
                target.SendEvent(up);
            }
        }

        public static void Reset()
        {
            Panel.ResetDefault();
            s_Hovered = null;
            PointerCaptureHelper.s_Captured = null;
            UIDocument.ResetRegistry();
            UIFrame.Reset();
            EventDispatcher.Reset();
        }

        //-------------- HELPERS --------------

        internal static bool IsPointerOver(VisualElement element) => s_Hovered != null && (s_Hovered == element || element.Contains(s_Hovered));

        internal static void Forget(VisualElement element)
        {
            if (s_Hovered == element)
            {
                s_Hovered = null;
            }
            if (PointerCaptureHelper.s_Captured == element)
            {
                PointerCaptureHelper.s_Captured = null;
            }
        }

        static void Press(VisualElement at)
        {
            VisualElement target = Captured() ?? at;
            if (SendPointer<PointerDownEvent>(target, at, 0, 1, 1))
            {
                return;
            }
            FocusOnPress(at);
            SendMouse<MouseDownEvent>(Captured() ?? at, at, 0, 1, 1);
        }

        static void Release(VisualElement at)
        {
            VisualElement target = Captured() ?? at;
            if (target != null)
            {
                SendPair<PointerUpEvent, MouseUpEvent>(target, at, 0, 0, 1);
            }
            PointerCaptureHelper.s_Captured = null;
        }

        // Focus goes to the nearest element that can take it, or nowhere.
        static void FocusOnPress(VisualElement at)
        {
            FocusController controller = at.panel?.focusController;
            if (controller == null)
            {
                return;
            }
            VisualElement focusable = at;
            while (focusable != null && !focusable.canGrabFocus)
            {
                focusable = focusable.hierarchy.parent;
            }
            controller.SwitchFocus(focusable);
        }

        static VisualElement Captured()
        {
            VisualElement captured = PointerCaptureHelper.s_Captured as VisualElement;
            return captured != null && captured.panel != null ? captured : null;
        }

        static List<VisualElement> Chain(VisualElement e)
        {
            List<VisualElement> chain = new List<VisualElement>();
            for (; e != null; e = e.hierarchy.parent)
            {
                chain.Add(e);
            }
            return chain;
        }

        static VisualElement Find<T>(VisualElement e) where T : class
        {
            return e?.Query<VisualElement>().ToList().FirstOrDefault(x => x is T);
        }

        // The pointer's panel position: the centre of the element it is over, else the mouse position (y from the top).
        static Vector2 Center(VisualElement at)
        {
            if (at == null)
            {
                Vector3 mouse = Input.mousePosition;
                return new Vector2(mouse.x, Screen.height - mouse.y);
            }
            Rect r = at.worldBound;
            return new Vector2(r.x + r.width / 2f, r.y + r.height / 2f);
        }

        // Pointer event then, unless it was default-prevented, its compatibility mouse event.
        static void SendPair<TPointer, TMouse>(VisualElement target, VisualElement at, int button, int pressed, int clicks)
            where TPointer : PointerEventBase<TPointer>, new()
            where TMouse : MouseEventBase<TMouse>, new()
        {
            if (!SendPointer<TPointer>(target, at, button, pressed, clicks))
            {
                SendMouse<TMouse>(target, at, button, pressed, clicks);
            }
        }

        static bool SendPointer<T>(VisualElement target, VisualElement at, int button, int pressed, int clicks) where T : PointerEventBase<T>, new()
        {
            using (T evt = PointerEventBase<T>.Create(Center(at), button, pressed, clicks, Modifiers()))
            {
                evt.target = target;
                target.SendEvent(evt);
                return evt.isDefaultPrevented;
            }
        }

        static void SendMouse<T>(VisualElement target, VisualElement at, int button, int pressed, int clicks) where T : MouseEventBase<T>, new()
        {
            using (T evt = MouseEventBase<T>.Create(Center(at), button, pressed, clicks, Modifiers()))
            {
                evt.target = target;
                target.SendEvent(evt);
            }
        }

        static EventModifiers Modifiers()
        {
            EventModifiers m = EventModifiers.None;
            if (Held("LeftShift") || Held("RightShift"))
            {
                m |= EventModifiers.Shift;
            }
            if (Held("LeftControl") || Held("RightControl"))
            {
                m |= EventModifiers.Control;
            }
            if (Held("LeftAlt") || Held("RightAlt"))
            {
                m |= EventModifiers.Alt;
            }
            if (Held("LeftCommand") || Held("RightCommand"))
            {
                m |= EventModifiers.Command;
            }
            return m;
        }

        static bool Held(string key) => Enum.TryParse(key, out KeyCode k) && Input.GetKey(k);
    }
}
