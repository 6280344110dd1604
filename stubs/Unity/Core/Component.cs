// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine, not available outside the editor): lifecycle called as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [ThreadStatic] private static GameObject constructingFor;
        private static readonly Dictionary<(Type, string), MethodInfo> magicMethods = new Dictionary<(Type, string), MethodInfo>();

        internal GameObject owner;
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;

        public Component()
        {
            owner = constructingFor;
        }

        internal static Component Create(Type type, GameObject go)
        {
            GameObject previous = constructingFor;
            constructingFor = go;
            try
            {
                return (Component)Activator.CreateInstance(type, true);
            }
            finally
            {
                constructingFor = previous;
            }
        }

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        public string tag
        {
            get => owner?.tag;
            set => owner.tag = value;
        }

        public bool CompareTag(string tag)
        {
            return owner != null && owner.CompareTag(tag);
        }

        internal override string GetObjectName()
        {
            return owner != null ? owner.name : base.GetObjectName();
        }

        internal override void SetObjectName(string value)
        {
            if (owner != null)
            {
                owner.name = value;
            }
            else
            {
                base.SetObjectName(value);
            }
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => owner.GetComponents(results);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => owner.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>() => owner.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => owner.GetComponentsInParent<T>(includeInactive);

        //-------------- LIFECYCLE --------------

        internal virtual bool IsEnabledFlag => true;

        internal bool IsRunning => !isDestroyed && awoken && enableCalled && owner != null && owner.activeInHierarchy;

        internal void AwakeAndEnable()
        {
            if (isDestroyed || owner == null || !owner.activeInHierarchy)
            {
                return;
            }
            if (!awoken)
            {
                awoken = true;
                CallMagic("Awake");
                if (isDestroyed || !owner.activeInHierarchy)
                {
                    return;
                }
            }
            if (IsEnabledFlag && !enableCalled)
            {
                enableCalled = true;
                CallMagic("OnEnable");
            }
        }

        internal void DisableIfEnabled()
        {
            if (enableCalled)
            {
                enableCalled = false;
                CallMagic("OnDisable");
            }
        }

        internal void DestroyComponentState()
        {
            if (isDestroyed)
            {
                return;
            }
            if (this is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
            }
            isDestroyed = true;
            if (awoken)
            {
                CallMagic("OnDestroy");
            }
            EngineHost.MarkDirty();
        }

        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            DisableIfEnabled();
            DestroyComponentState();
            owner?.components.Remove(this);
        }

        // Calls a Unity message (Awake, Update, ...) declared with any visibility on the runtime type or a base; exceptions are logged.
        internal void CallMagic(string name)
        {
            MethodInfo method = FindMagic(GetType(), name);
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (result is IEnumerator routine && this is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
        }

        internal static MethodInfo FindMagic(Type type, string name)
        {
            if (magicMethods.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null)
                {
                    break;
                }
            }
            magicMethods[(type, name)] = found;
            return found;
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(ScriptableObject) || t == typeof(Object);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                if (value)
                {
                    AwakeAndEnable();
                }
                else
                {
                    DisableIfEnabled();
                }
            }
        }

        public bool isActiveAndEnabled => enabledFlag && !isDestroyed && owner != null && owner.activeInHierarchy;

        internal override bool IsEnabledFlag => enabledFlag;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // A null routine returns null here without error, whereas Unity's StartCoroutine
            // throws a NullReferenceException for a null routine.
            if (routine == null)
            {
                return null;
            }
            if (isDestroyed || owner == null || !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.Stop();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Coroutine.running.ToArray())
            {
                if (c.owner == this && c.routine == routine)
                {
                    c.Stop();
                }
            }
        }

        public void StopAllCoroutines()
        {
            Coroutine.StopAll(this);
        }
    }
}
