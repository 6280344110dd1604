// Stand-in for UnityEngine.UIElements queries (Q, Query, UQueryBuilder; Unity engine, not available outside the editor).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    // Depth-first search from the element itself through its whole hierarchy, as Unity's UQuery.
    public static class UQueryExtensions
    {
        public static VisualElement Q(this VisualElement e, string name = null, params string[] classes) => e.Query<VisualElement>(name, classes).First();
        public static VisualElement Q(this VisualElement e, string name = null, string className = null) => e.Query<VisualElement>(name, className).First();
        public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement => e.Query<T>(name, classes).First();
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement => e.Query<T>(name, className).First();

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, params string[] classes) => e.Query<VisualElement>(name, classes);
        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null) => e.Query<VisualElement>(name, className);

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            return new UQueryBuilder<T>(e, name, classes ?? Array.Empty<string>());
        }

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            return e.Query<T>(name, className == null ? Array.Empty<string>() : new[] { className });
        }
    }

    /// <summary>
    /// Has no chaining methods such as Name, Class, Where or Children, unlike Unity's
    /// UQueryBuilder. Only the name and classes passed to Query filter the search, and a null or
    /// empty name matches any element.
    /// </summary>
    public struct UQueryBuilder<T> where T : VisualElement
    {
        readonly VisualElement m_Root;
        readonly string m_Name;
        readonly string[] m_Classes;

        internal UQueryBuilder(VisualElement root, string name, string[] classes)
        {
            m_Root = root;
            m_Name = name;
            m_Classes = classes;
        }

        internal IEnumerable<T> Matches()
        {
            Stack<VisualElement> stack = new Stack<VisualElement>();
            stack.Push(m_Root);
            while (stack.Count > 0)
            {
                VisualElement e = stack.Pop();
                if (e is T t && (string.IsNullOrEmpty(m_Name) || e.name == m_Name) && m_Classes.All(e.ClassListContains))
                {
                    yield return t;
                }
                for (int i = e.hierarchy.childCount - 1; i >= 0; i--)
                {
                    stack.Push(e.hierarchy[i]);
                }
            }
        }

        public T First() => Matches().FirstOrDefault();
        public T Last() => Matches().LastOrDefault();
        public T AtIndex(int index) => Matches().ElementAtOrDefault(index);
        public List<T> ToList() => Matches().ToList();
        public UQueryState<T> Build() => new UQueryState<T>(this);

        public void ForEach(Action<T> funcCall)
        {
            foreach (T t in ToList())
            {
                funcCall(t);
            }
        }
    }

    /// <summary>
    /// Has no RebuildOn, unlike Unity's UQueryState, so every call searches again from the root the
    /// builder was made on.
    /// </summary>
    public struct UQueryState<T> where T : VisualElement
    {
        readonly UQueryBuilder<T> m_Builder;

        internal UQueryState(UQueryBuilder<T> builder)
        {
            m_Builder = builder;
        }

        public T First() => m_Builder.First();
        public T Last() => m_Builder.Last();
        public T AtIndex(int index) => m_Builder.AtIndex(index);
        public List<T> ToList() => m_Builder.ToList();
        public void ForEach(Action<T> funcCall) => m_Builder.ForEach(funcCall);
    }
}
