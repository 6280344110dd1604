// Stand-in for UnityEngine.UIElements.VisualElement (UI Toolkit element tree; Unity engine, not available outside the editor).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class VisualElement : Focusable
    {
        readonly List<string> m_Classes = new List<string>();
        internal readonly List<VisualElement> m_Children = new List<VisualElement>();
        internal VisualElement m_PhysicalParent;
        internal VisualElement m_LogicalParent;
        internal Panel m_Panel;
        internal bool m_StretchToParent;
        readonly InlineStyle m_Style = new InlineStyle();
        ResolvedStyle m_ResolvedStyle;
        bool m_EnabledSelf = true;

        public VisualElement()
        {
            focusable = false;
            pickingMode = PickingMode.Position;
        }

        public string name { get; set; }
        public PickingMode pickingMode { get; set; }
        public string tooltip { get; set; }
        public string viewDataKey { get; set; }
        public IStyle style => m_Style;
        public IResolvedStyle resolvedStyle => m_ResolvedStyle ??= new ResolvedStyle(this);
        public IPanel panel => m_Panel;
        public override FocusController focusController => m_Panel?.focusController;
        public IVisualElementScheduler schedule => new VisualElementScheduler(this);

        //-------------- HIERARCHY --------------

        public VisualElement parent => m_LogicalParent;
        public Hierarchy hierarchy => new Hierarchy(this);
        public virtual VisualElement contentContainer => this;

        public int childCount => contentContainer == this ? m_Children.Count : contentContainer?.childCount ?? 0;

        public VisualElement this[int key] => contentContainer == this ? m_Children[key] : contentContainer[key];

        public IEnumerable<VisualElement> Children()
        {
            return contentContainer == this ? m_Children.ToArray() : contentContainer?.Children() ?? Array.Empty<VisualElement>();
        }

        public VisualElement ElementAt(int index) => this[index];

        public int IndexOf(VisualElement element) => contentContainer == this ? m_Children.IndexOf(element) : contentContainer?.IndexOf(element) ?? -1;

        public void Add(VisualElement child)
        {
            if (child == null)
            {
                return;
            }
            VisualElement container = contentContainer;
            if (container == null)
            {
                throw new InvalidOperationException("You can't add directly to this VisualElement. Use hierarchy.Add() if you know what you're doing.");
            }
            if (container == this)
            {
                hierarchy.Add(child);
            }
            else
            {
                container.Add(child);
            }
            child.m_LogicalParent = this;
        }

        public void Insert(int index, VisualElement element)
        {
            if (element == null)
            {
                return;
            }
            if (contentContainer == this)
            {
                hierarchy.Insert(index, element);
            }
            else
            {
                contentContainer?.Insert(index, element);
            }
            element.m_LogicalParent = this;
        }

        public void Remove(VisualElement element)
        {
            if (contentContainer == this)
            {
                hierarchy.Remove(element);
            }
            else
            {
                contentContainer?.Remove(element);
            }
        }

        public void RemoveAt(int index)
        {
            if (contentContainer == this)
            {
                hierarchy.RemoveAt(index);
            }
            else
            {
                contentContainer?.RemoveAt(index);
            }
        }

        public void Clear()
        {
            if (contentContainer == this)
            {
                hierarchy.Clear();
            }
            else
            {
                contentContainer?.Clear();
            }
        }

        public void RemoveFromHierarchy()
        {
            m_PhysicalParent?.hierarchy.Remove(this);
        }

        // True when child is below this element (Unity: this element is an ancestor of child).
        public bool Contains(VisualElement child)
        {
            for (VisualElement p = child?.m_PhysicalParent; p != null; p = p.m_PhysicalParent)
            {
                if (p == this)
                {
                    return true;
                }
            }
            return false;
        }

        public struct Hierarchy
        {
            readonly VisualElement m_Owner;

            internal Hierarchy(VisualElement owner)
            {
                m_Owner = owner;
            }

            public VisualElement parent => m_Owner.m_PhysicalParent;
            public int childCount => m_Owner.m_Children.Count;
            public VisualElement this[int key] => m_Owner.m_Children[key];

            public void Add(VisualElement child) => Insert(childCount, child);

            public void Insert(int index, VisualElement child)
            {
                if (child == null)
                {
                    throw new ArgumentException("Cannot insert null child");
                }
                if (index < 0 || index > childCount)
                {
                    throw new ArgumentOutOfRangeException(nameof(index), "Index out of range: " + index);
                }
                if (child == m_Owner)
                {
                    throw new ArgumentException("Cannot insert element as its own child");
                }
                child.RemoveFromHierarchy();
                m_Owner.m_Children.Insert(Math.Min(index, childCount), child);
                child.m_PhysicalParent = m_Owner;
                child.m_LogicalParent = m_Owner;
                child.SetPanel(m_Owner.m_Panel);
            }

            public void Remove(VisualElement child)
            {
                if (child == null)
                {
                    throw new ArgumentException("Cannot remove null child");
                }
                if (child.m_PhysicalParent != m_Owner)
                {
                    throw new ArgumentException("This VisualElement is not my child");
                }
                RemoveAt(m_Owner.m_Children.IndexOf(child));
            }

            public void RemoveAt(int index)
            {
                if (index < 0 || index >= childCount)
                {
                    throw new ArgumentOutOfRangeException(nameof(index), "Index out of range: " + index);
                }
                VisualElement child = m_Owner.m_Children[index];
                child.SetPanel(null);
                m_Owner.m_Children.RemoveAt(index);
                child.m_PhysicalParent = null;
                child.m_LogicalParent = null;
            }

            public void Clear()
            {
                while (childCount > 0)
                {
                    RemoveAt(childCount - 1);
                }
            }

            public int IndexOf(VisualElement element) => m_Owner.m_Children.IndexOf(element);
            public VisualElement ElementAt(int index) => this[index];
            public IEnumerable<VisualElement> Children() => m_Owner.m_Children.ToArray();
        }

        //-------------- PANEL --------------

        internal void SetPanel(Panel p)
        {
            if (m_Panel == p)
            {
                return;
            }
            Panel old = m_Panel;
            if (old != null)
            {
                using (DetachFromPanelEvent e = DetachFromPanelEvent.GetPooled(old, p))
                {
                    e.target = this;
                    EventDispatcher.Dispatch(e, true);
                }
                old.focusController.Forget(this);
                UIHost.Forget(this);
            }
            m_Panel = p;
            if (p != null)
            {
                using (AttachToPanelEvent e = AttachToPanelEvent.GetPooled(old, p))
                {
                    e.target = this;
                    EventDispatcher.Dispatch(e, true);
                }
                UIFrame.QueueGeometryChanged(this);
            }
            foreach (VisualElement child in m_Children.ToArray())
            {
                child.SetPanel(p);
            }
        }

        public override void SendEvent(EventBase e)
        {
            if (e == null || m_Panel == null)
            {
                return;
            }
            e.target ??= this;
            EventDispatcher.Dispatch(e, false);
        }

        //-------------- CLASSES --------------

        public void AddToClassList(string className)
        {
            if (!string.IsNullOrEmpty(className) && !m_Classes.Contains(className))
            {
                m_Classes.Add(className);
            }
        }

        public void RemoveFromClassList(string className) => m_Classes.Remove(className);
        public bool ClassListContains(string cls) => m_Classes.Contains(cls);
        public void ClearClassList() => m_Classes.Clear();
        public IEnumerable<string> GetClasses() => m_Classes.ToArray();
        public bool enabledInHierarchy => m_EnabledSelf && (m_PhysicalParent == null || m_PhysicalParent.enabledInHierarchy);

        /// <summary>
        /// Unity also sets the disabled pseudo-state on this element and its children, which
        /// restyles them; this stub only stores the flag that enabledInHierarchy reads.
        /// </summary>
        public void SetEnabled(bool value)
        {
            m_EnabledSelf = value;
        }

        public bool visible
        {
            get => resolvedStyle.visibility == Visibility.Visible;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        public override bool canGrabFocus => m_Panel != null && focusable && enabledInHierarchy && visible && IsDisplayedInHierarchy();

        internal bool IsDisplayedInHierarchy()
        {
            for (VisualElement e = this; e != null; e = e.m_PhysicalParent)
            {
                if (e.resolvedStyle.display == DisplayStyle.None)
                {
                    return false;
                }
            }
            return true;
        }

        //-------------- GEOMETRY --------------
        // No layout engine: a rect comes from the inline left/top/right/bottom/width/height (pixels, or percent
        // of the parent); unset sizes are zero, except the panel (the screen) and document roots (their parent).

        public Rect layout => ComputeLayout();
        /// <summary>
        /// Unity's contentRect excludes padding and border; here it is the whole layout size,
        /// placed at the origin.
        /// </summary>
        public Rect contentRect => new Rect(0f, 0f, layout.width, layout.height);

        /// <summary>
        /// Unity's worldBound applies each ancestor's transform, such as scale and rotation; here
        /// it only adds the parents' layout positions, so a child at left 10 inside a parent at
        /// left 50 lands at x 60.
        /// </summary>
        public Rect worldBound
        {
            get
            {
                Rect l = layout;
                Vector2 origin = m_PhysicalParent != null ? m_PhysicalParent.worldBound.position : Vector2.zero;
                return new Rect(l.x + origin.x, l.y + origin.y, l.width, l.height);
            }
        }

        /// <summary>
        /// Margins, padding, min and max sizes, flex settings and the position setting neither move
        /// nor size anything here, and an auto length counts as unset, so it gives zero rather than
        /// Unity's size from content; for example, with a parent 200 wide, left 10% and right 20
        /// give x 20 and width 160.
        /// </summary>
        internal virtual Rect ComputeLayout()
        {
            Rect p = m_PhysicalParent != null ? m_PhysicalParent.layout : new Rect(0f, 0f, 0f, 0f);
            bool hasLeft = TryResolve(m_Style.left, p.width, out float left);
            bool hasRight = TryResolve(m_Style.right, p.width, out float right);
            bool hasTop = TryResolve(m_Style.top, p.height, out float top);
            bool hasBottom = TryResolve(m_Style.bottom, p.height, out float bottom);
            if (!TryResolve(m_Style.width, p.width, out float w))
            {
                w = m_StretchToParent ? p.width : (hasLeft && hasRight ? p.width - left - right : 0f);
            }
            if (!TryResolve(m_Style.height, p.height, out float h))
            {
                h = m_StretchToParent ? p.height : (hasTop && hasBottom ? p.height - top - bottom : 0f);
            }
            float x = hasLeft ? left : (hasRight ? p.width - right - w : 0f);
            float y = hasTop ? top : (hasBottom ? p.height - bottom - h : 0f);
            return new Rect(x, y, w, h);
        }

        static bool TryResolve(StyleLength s, float parentSize, out float value)
        {
            value = 0f;
            if (s.keyword != StyleKeyword.Undefined)
            {
                return false;
            }
            value = s.value.unit == LengthUnit.Percent ? parentSize * s.value.value / 100f : s.value.value;
            return true;
        }

        public Vector2 WorldToLocal(Vector2 p) => p - worldBound.position;
        public virtual bool ContainsPoint(Vector2 localPoint) => contentRect.Contains(localPoint);

        //-------------- UXML --------------

        // Sets a UXML attribute that is not one every element has; controls override it for theirs.
        internal virtual void SetUxmlAttribute(string attribute, string value)
        {
        }

        public override string ToString() => GetType().Name + " " + name;
    }

    public class BindableElement : VisualElement
    {
    }

    public class TemplateContainer : BindableElement
    {
        public TemplateContainer() : this(null)
        {
        }

        public TemplateContainer(string templateId)
        {
            this.templateId = templateId;
        }

        public string templateId { get; private set; }
    }
}
