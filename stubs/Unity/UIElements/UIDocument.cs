// Stand-in for UnityEngine.UIElements.UIDocument and RuntimePanelUtils (Unity engine, not available outside the editor).
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    // The document's root joins the shared panel when created; its visualTreeAsset is cloned into it.
    public sealed class UIDocument : MonoBehaviour
    {
        static readonly List<UIDocument> s_Live = new List<UIDocument>();

        VisualTreeAsset m_VisualTreeAsset;
        TemplateContainer m_Root;

        public VisualTreeAsset visualTreeAsset
        {
            get => m_VisualTreeAsset;
            set
            {
                m_VisualTreeAsset = value;
                if (m_Root != null)
                {
                    m_Root.Clear();
                    m_VisualTreeAsset?.CloneTree(m_Root);
                }
            }
        }

        /// <summary>
        /// Unity gives null here until the document is enabled with panel settings; this stub
        /// builds the root on first access, always in the default panel.
        /// </summary>
        public VisualElement rootVisualElement
        {
            get
            {
                EnsureRoot();
                return m_Root;
            }
        }

        void EnsureRoot()
        {
            if (m_Root != null)
            {
                return;
            }
            m_Root = new TemplateContainer(m_VisualTreeAsset != null ? m_VisualTreeAsset.name : null)
            {
                name = gameObject.name + "-container",
                pickingMode = PickingMode.Ignore,
                m_StretchToParent = true
            };
            m_VisualTreeAsset?.CloneTree(m_Root);
            Panel.Default.visualTree.hierarchy.Add(m_Root);
            if (!s_Live.Contains(this))
            {
                s_Live.Add(this);
            }
        }

        /// <summary>
        /// Unity rebuilds the tree from visualTreeAsset on each enable; this stub keeps the first
        /// root and only re-attaches it.
        /// </summary>
        void OnEnable()
        {
            EnsureRoot();
            if (m_Root.hierarchy.parent == null)
            {
                Panel.Default.visualTree.hierarchy.Add(m_Root);
            }
        }

        void OnDisable()
        {
            m_Root?.RemoveFromHierarchy();
        }

        void OnDestroy()
        {
            m_Root?.RemoveFromHierarchy();
            s_Live.Remove(this);
        }

        internal static IEnumerable<VisualElement> LiveRoots()
        {
            List<VisualElement> roots = new List<VisualElement>();
            foreach (UIDocument doc in s_Live.ToArray())
            {
                if (doc == null)
                {
                    s_Live.Remove(doc);
                    continue;
                }
                roots.Add(doc.m_Root);
            }
            return roots;
        }

        internal static void ResetRegistry()
        {
            s_Live.Clear();
        }
    }

    public static class RuntimePanelUtils
    {
        // The panel is the screen at scale 1; like Unity, the caller gives y from the top of the screen.
        public static Vector2 ScreenToPanel(IPanel panel, Vector2 screenPosition) => screenPosition;

        public static Vector2 CameraTransformWorldToPanel(IPanel panel, Vector3 worldPosition, Camera camera)
        {
            Vector3 screen = camera.WorldToScreenPoint(worldPosition);
            return ScreenToPanel(panel, new Vector2(screen.x, Screen.height - screen.y));
        }
    }
}
