// Stand-in for Unity's Object.Instantiate (Unity engine, not available outside the editor): deep clone of a GameObject tree by its serialized fields.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            switch (original)
            {
                case GameObject go:
                    return CloneTree(go, parent, worldSpace, position, rotation, out _);
                case Component c:
                    CloneTree(c.gameObject, parent, worldSpace, position, rotation, out Dictionary<Object, Object> map);
                    return map[c];
                case ScriptableObject so:
                    ScriptableObject soClone = (ScriptableObject)CloneAsset(so);
                    soClone.Wake();
                    return soClone;
                default:
                    return CloneAsset(original);
            }
        }

        private static Object CloneAsset(Object original)
        {
            Type type = original.GetType();
            ConstructorInfo copyCtor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { type }, null);
            Object clone;
            if (copyCtor != null)
            {
                clone = (Object)copyCtor.Invoke(new object[] { original });
            }
            else
            {
                clone = (Object)SerializedFields.CreateInstance(type);
                Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [original] = clone };
                SerializedFields.CopyFields(original, clone, SerializedFields.ForClone(type), map, 0);
            }
            clone.name = original.name + "(Clone)";
            return clone;
        }

        private static GameObject CloneTree(GameObject original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<(Component source, Component clone)> pairs = new List<(Component, Component)>();
            List<GameObject> created = new List<GameObject>();
            GameObject root = CreateObjects(original, map, pairs, created);
            root.name = original.name + "(Clone)";
            foreach ((Component source, Component clone) in pairs)
            {
                SerializedFields.CopyFields(source, clone, SerializedFields.ForClone(source.GetType()), map, 0);
                if (source is Behaviour b)
                {
                    ((Behaviour)clone).enabledFlag = b.enabledFlag;
                }
            }

            Transform t = root.transform;
            Transform o = original.transform;
            if (position.HasValue)
            {
                t.SetParentRaw(parent);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null)
            {
                t.SetParentRaw(parent);
                if (worldSpace)
                {
                    t.position = o.position;
                    t.rotation = o.rotation;
                }
            }
            else
            {
                t.localPosition = o.position;
                t.localRotation = o.rotation;
            }

            foreach (GameObject go in created)
            {
                foreach (Component c in go.components.ToArray())
                {
                    c.CallMagic("OnValidate");
                    c.AwakeAndEnable();
                }
            }
            return root;
        }

        private static GameObject CreateObjects(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs, List<GameObject> created)
        {
            GameObject go = new GameObject(source.name, false);
            created.Add(go);
            map[source] = go;
            go.layer = source.layer;
            go.tag = source.tag;
            go.activeSelfFlag = source.activeSelfFlag;

            Transform sourceTransform = source.transform;
            if (sourceTransform.GetType() != typeof(Transform))
            {
                go.SetTransformForClone((Transform)Component.Create(sourceTransform.GetType(), go));
            }
            Transform t = go.transform;
            t.localPosition = sourceTransform.localPosition;
            t.localRotation = sourceTransform.localRotation;
            t.localScale = sourceTransform.localScale;
            map[sourceTransform] = t;
            pairs.Add((sourceTransform, t));

            foreach (Component c in source.components)
            {
                if (c is Transform || c.isDestroyed)
                {
                    continue;
                }
                Component clone = Component.Create(c.GetType(), go);
                go.components.Add(clone);
                EngineHost.Register(clone);
                map[c] = clone;
                pairs.Add((c, clone));
            }

            foreach (Transform child in sourceTransform.children)
            {
                GameObject childClone = CreateObjects(child.gameObject, map, pairs, created);
                childClone.transform.SetParentRaw(t);
            }
            return go;
        }
    }
}
