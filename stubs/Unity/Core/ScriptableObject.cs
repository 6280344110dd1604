// Stand-in for UnityEngine.ScriptableObject (Unity engine, not available outside the editor).
using System;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.Wake();
            return so;
        }

        internal void Wake()
        {
            CallMagic("Awake");
            CallMagic("OnEnable");
        }

        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            CallMagic("OnDisable");
            isDestroyed = true;
            CallMagic("OnDestroy");
        }

        private void CallMagic(string name)
        {
            MethodInfo method = Component.FindMagic(GetType(), name);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
        }
    }
}
