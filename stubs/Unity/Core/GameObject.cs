// Stand-in for UnityEngine.GameObject (Unity engine, not available outside the editor): components, activation, layer, tag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool isAsset;
        private Transform transformComponent;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            transformComponent = (Transform)Component.Create(typeof(Transform), this);
            components.Add(transformComponent);
            if (!asset)
            {
                EngineHost.Register(this);
            }
        }

        public Transform transform => transformComponent;

        public GameObject gameObject => this;

        /// <summary>
        /// Any int is stored, unlike Unity, which accepts only layers 0 to 31 and reports an error
        /// for other values.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted as a tag, unlike Unity, which throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// A plain string comparison in this stub, unlike Unity, which reports an error when the
        /// tag asked for is not defined.
        /// </summary>
        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed || !activeSelfFlag)
                {
                    return false;
                }
                Transform parent = transformComponent.parentTransform;
                return parent == null ? !isAsset : parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }
            ChangeHierarchy(this, () => activeSelfFlag = value);
        }

        // Runs a change that may alter activeInHierarchy below root, then calls OnEnable/OnDisable (and a first Awake) as Unity does.
        internal static void ChangeHierarchy(GameObject root, Action change)
        {
            List<GameObject> tree = new List<GameObject>();
            root.CollectTree(tree);
            bool[] before = new bool[tree.Count];
            for (int i = 0; i < tree.Count; i++)
            {
                before[i] = tree[i].activeInHierarchy;
            }
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                GameObject go = tree[i];
                if (go.isDestroyed || go.activeInHierarchy == before[i])
                {
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (before[i])
                    {
                        c.DisableIfEnabled();
                        if (c is MonoBehaviour mb)
                        {
                            mb.StopAllCoroutines();
                        }
                    }
                    else
                    {
                        c.AwakeAndEnable();
                    }
                }
            }
        }

        internal void CollectTree(List<GameObject> tree)
        {
            tree.Add(this);
            foreach (Transform child in transformComponent.children)
            {
                child.gameObject.CollectTree(tree);
            }
        }

        //-------------- COMPONENTS --------------

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType != transformComponent.GetType())
                {
                    ReplaceTransform(componentType);
                }
                return transformComponent;
            }
            // RequireComponent attributes on the type are not followed here, unlike Unity, which
            // also adds the required components to the GameObject.
            Component c = Component.Create(componentType, this);
            components.Add(c);
            if (!isAsset)
            {
                EngineHost.Register(c);
            }
            // OnValidate first, as when the Editor loads a scene: serialized values it sets are in place for Awake.
            c.CallMagic("OnValidate");
            c.AwakeAndEnable();
            return c;
        }

        // A Transform subclass (RectTransform) takes the place of the plain Transform, keeping its place and children.
        private void ReplaceTransform(Type type)
        {
            Transform old = transformComponent;
            Transform t = (Transform)Component.Create(type, this);
            t.CopyPlacementFrom(old);
            transformComponent = t;
            components[components.IndexOf(old)] = t;
            old.isDestroyed = true;
        }

        internal void SetTransformForClone(Transform t)
        {
            components[components.IndexOf(transformComponent)] = t;
            transformComponent.isDestroyed = true;
            transformComponent = t;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.isDestroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.isDestroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            AddOwn(result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            AddOwn(results);
        }

        private void AddOwn<T>(List<T> result)
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.isDestroyed)
                {
                    result.Add(t);
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        // Searching children, a prefab asset counts as active, as in Unity (where prefab.GetComponentInChildren finds its parts).
        private bool activeForSearch => !isDestroyed && activeSelfFlag && (transformComponent.parentTransform == null || transformComponent.parentTransform.gameObject.activeForSearch);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeForSearch)
            {
                return default;
            }
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in transformComponent.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            AddInChildren(result, includeInactive);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            AddInChildren(results, includeInactive);
        }

        private void AddInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeForSearch)
            {
                return;
            }
            AddOwn(result);
            foreach (Transform child in transformComponent.children)
            {
                child.gameObject.AddInChildren(result, includeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transformComponent; t != null; t = t.parentTransform)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInParent<T>()
        {
            return GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            for (Transform t = transformComponent; t != null; t = t.parentTransform)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    t.gameObject.AddOwn(result);
                }
            }
            return result.ToArray();
        }

        //-------------- DESTROY --------------

        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            List<GameObject> tree = new List<GameObject>();
            CollectTree(tree);
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components.ToArray())
                {
                    c.DisableIfEnabled();
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components.ToArray())
                {
                    c.DestroyComponentState();
                }
                go.isDestroyed = true;
            }
            transformComponent.SetParentRaw(null);
            EngineHost.MarkDirty();
        }
    }
}
