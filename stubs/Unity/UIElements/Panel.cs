// Stand-in for UnityEngine.UIElements panels and focus (IPanel, Focusable, FocusController; Unity engine, not available outside the editor).
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Declares only three members, while Unity's IPanel has more, such as PickAll and contextType.
    /// </summary>
    public interface IPanel
    {
        VisualElement visualTree { get; }
        FocusController focusController { get; }
        VisualElement Pick(Vector2 point);
    }

    public abstract class Focusable : CallbackEventHandler
    {
        protected Focusable()
        {
            focusable = true;
        }

        public abstract FocusController focusController { get; }
        public virtual bool focusable { get; set; }
        public int tabIndex { get; set; }
        public virtual bool canGrabFocus => focusable;

        public virtual void Focus()
        {
            if (focusController != null && canGrabFocus)
            {
                focusController.SwitchFocus(this);
            }
        }

        public virtual void Blur()
        {
            focusController?.BlurElement(this);
        }
    }

    public class FocusController
    {
        /// <summary>
        /// Takes no arguments, unlike Unity's public FocusController constructor, which takes an
        /// IFocusRing.
        /// </summary>
        internal FocusController()
        {
        }

        public Focusable focusedElement { get; private set; }

        // Unity's order: FocusOut to the old element, FocusIn to the new one, then Blur, then Focus.
        internal void SwitchFocus(Focusable element)
        {
            Focusable old = focusedElement;
            if (old == element)
            {
                return;
            }
            focusedElement = element;
            if (old != null)
            {
                old.SendEvent(FocusOutEvent.Create(old, element, this));
            }
            if (element != null)
            {
                element.SendEvent(FocusInEvent.Create(element, old, this));
            }
            if (old != null)
            {
                old.SendEvent(BlurEvent.Create(old, element, this));
            }
            if (element != null)
            {
                element.SendEvent(FocusEvent.Create(element, old, this));
            }
        }

        internal void BlurElement(Focusable element)
        {
            if (focusedElement == element)
            {
                SwitchFocus(null);
            }
        }

        internal void Forget(VisualElement element)
        {
            if (focusedElement is VisualElement f && (f == element || element.Contains(f)))
            {
                focusedElement = null;
            }
        }
    }

    // The one runtime panel every UIDocument shares (as documents sharing one PanelSettings do).
    internal sealed class Panel : IPanel
    {
        static Panel s_Default;

        readonly PanelRoot m_Root;

        Panel()
        {
            focusController = new FocusController();
            m_Root = new PanelRoot { name = "PanelRoot", pickingMode = PickingMode.Ignore };
            m_Root.SetPanel(this);
        }

        internal static Panel Default => s_Default ??= new Panel();

        public VisualElement visualTree => m_Root;
        public FocusController focusController { get; }

        // No layout engine: the element under the pointer is the one the host hovers
        // (or its nearest ancestor that can be picked).
        public VisualElement Pick(Vector2 point)
        {
            // The point argument is never read, unlike Unity, which hit-tests the tree at that
            // position. A hovered element that is not displayed, or that belongs to another panel,
            // gives null.
            VisualElement e = UIHost.HoveredElement;
            if (e == null || e.panel != this || !e.IsDisplayedInHierarchy())
            {
                return null;
            }
            while (e != null && e.pickingMode == PickingMode.Ignore)
            {
                e = e.hierarchy.parent;
            }
            return e;
        }

        internal static void ResetDefault()
        {
            if (s_Default == null)
            {
                return;
            }
            Panel old = s_Default;
            s_Default = null;
            foreach (VisualElement child in new List<VisualElement>(old.m_Root.hierarchy.Children()))
            {
                child.RemoveFromHierarchy();
            }
        }

        sealed class PanelRoot : VisualElement
        {
            internal override Rect ComputeLayout() => new Rect(0f, 0f, Screen.width, Screen.height);
        }
    }
}
