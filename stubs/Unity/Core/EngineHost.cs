// Stand-in for the Unity player loop (Unity engine, not available outside the editor): the object registry and one frame at a time, driven by the host.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal struct PendingDestroy
        {
            public Object target;
            public float time;
        }

        private static readonly string[] frameMethods = { "Start", "FixedUpdate", "Update", "LateUpdate" };
        private static readonly Dictionary<Type, bool> runsInFrames = new Dictionary<Type, bool>();
        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<Component> frameComponents = new List<Component>();
        internal static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();
        internal static bool inFrame;
        private static bool dirty;
        private static string projectFolder;

        public static string ProjectFolder
        {
            get => projectFolder ?? Directory.GetCurrentDirectory();
            set => projectFolder = value;
        }

        public static event Action FrameStarted;

        // Raised at the end of Reset, for the other stand-ins to drop their own state.
        public static event Action Resetting;

        //-------------- REGISTRY --------------

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static void Register(Component c)
        {
            Type type = c.GetType();
            if (!runsInFrames.TryGetValue(type, out bool runs))
            {
                runs = false;
                foreach (string method in frameMethods)
                {
                    runs |= Component.FindMagic(type, method) != null;
                }
                runsInFrames[type] = runs;
            }
            if (runs)
            {
                frameComponents.Add(c);
            }
        }

        internal static void MarkDirty()
        {
            dirty = true;
        }

        public static List<GameObject> GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in gameObjects)
            {
                if (!go.isDestroyed && go.transform.parentTransform == null)
                {
                    roots.Add(go);
                }
            }
            return roots;
        }

        // Live scene objects of a type (GameObjects or components), on active objects unless includeInactive, in creation order.
        internal static List<Object> FindObjects(Type type, bool includeInactive, bool firstOnly)
        {
            List<Object> found = new List<Object>();
            for (int i = 0; i < gameObjects.Count; i++)
            {
                GameObject go = gameObjects[i];
                if (go.isDestroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component c in go.components)
                {
                    if (!c.isDestroyed && type.IsInstanceOfType(c))
                    {
                        found.Add(c);
                    }
                }
                if (firstOnly && found.Count > 0)
                {
                    break;
                }
            }
            return found;
        }

        //-------------- FRAME --------------

        public static void RunFrame()
        {
            Time.BeginFrame();
            inFrame = true;
            try
            {
                try
                {
                    FrameStarted?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                Component[] components = frameComponents.ToArray();
                foreach (Component c in components)
                {
                    if (!c.started && c.IsRunning)
                    {
                        c.started = true;
                        c.CallMagic("Start");
                    }
                }
                // FixedUpdate runs exactly once per frame here, after Start and before Update,
                // unlike Unity, which runs it zero or more times per frame on its fixed timestep.
                RunPhase(components, "FixedUpdate");
                RunPhase(components, "Update");
                Coroutine.StepAfterUpdate();
                RunPhase(components, "LateUpdate");
                Coroutine.StepEndOfFrame();
                ProcessDestroys();
            }
            finally
            {
                inFrame = false;
            }
            Time.EndFrame();
            Input.EndFrame();
            Compact();
        }

        private static void RunPhase(Component[] components, string method)
        {
            foreach (Component c in components)
            {
                if (c.started && c.IsRunning)
                {
                    c.CallMagic(method);
                }
            }
        }

        private static void ProcessDestroys()
        {
            while (true)
            {
                List<PendingDestroy> ready = pendingDestroys.FindAll(p => p.time <= Time.time);
                if (ready.Count == 0)
                {
                    return;
                }
                pendingDestroys.RemoveAll(p => p.time <= Time.time);
                foreach (PendingDestroy pending in ready)
                {
                    pending.target.DestroyNow();
                }
            }
        }

        private static void Compact()
        {
            if (!dirty)
            {
                return;
            }
            dirty = false;
            gameObjects.RemoveAll(go => go.isDestroyed);
            frameComponents.RemoveAll(c => c.isDestroyed);
        }

        //-------------- RESET --------------

        public static void Reset()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                List<GameObject> roots = GetRootGameObjects();
                if (roots.Count == 0)
                {
                    break;
                }
                foreach (GameObject go in roots)
                {
                    go.DestroyNow();
                }
            }
            foreach (GameObject go in gameObjects)
            {
                go.isDestroyed = true;
            }
            gameObjects.Clear();
            frameComponents.Clear();
            pendingDestroys.Clear();
            Coroutine.Clear();
            Resources.Clear();
            PlayerPrefs.Forget();
            Time.Reset();
            Input.Reset();
            dirty = false;
            Resetting?.Invoke();
        }
    }
}
