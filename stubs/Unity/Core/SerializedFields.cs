// Stand-in for Unity's serializer rules (Unity engine, not available outside the editor): which fields Instantiate copies and JsonUtility writes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Collects by reflection the fields that Instantiate copies and JsonUtility writes, keeping
    /// one list per type. Values are copied through these fields, with records and lists copied by
    /// value and object references remapped. Unity does all of this inside its native serializer,
    /// which has no public class to match.
    /// </summary>
    internal static class SerializedFields
    {
        internal const int MaxDepth = 10;

        private static readonly Dictionary<Type, List<FieldInfo>> unityFields = new Dictionary<Type, List<FieldInfo>>();
        private static readonly Dictionary<Type, List<FieldInfo>> cloneFields = new Dictionary<Type, List<FieldInfo>>();
        private static readonly Assembly engineAssembly = typeof(Object).Assembly;

        // Fields Unity serializes (public or [SerializeField], of a serializable type), base classes first.
        internal static List<FieldInfo> Unity(Type type)
        {
            lock (unityFields)
            {
                if (!unityFields.TryGetValue(type, out List<FieldInfo> fields))
                {
                    fields = Collect(type, false);
                    unityFields[type] = fields;
                }
                return fields;
            }
        }

        // Fields Instantiate copies: Unity's rule for the project's classes, every plain field for the engine's own stand-ins.
        internal static List<FieldInfo> ForClone(Type type)
        {
            lock (cloneFields)
            {
                if (!cloneFields.TryGetValue(type, out List<FieldInfo> fields))
                {
                    fields = Collect(type, true);
                    cloneFields[type] = fields;
                }
                return fields;
            }
        }

        private static List<FieldInfo> Collect(Type type, bool forClone)
        {
            List<Type> levels = new List<Type>();
            for (Type t = type; t != null && !IsEngineBase(t) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                levels.Insert(0, t);
            }
            List<FieldInfo> result = new List<FieldInfo>();
            HashSet<string> names = new HashSet<string>();
            foreach (Type level in levels)
            {
                bool engineLevel = forClone && level.Assembly == engineAssembly;
                foreach (FieldInfo f in level.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || names.Contains(f.Name))
                    {
                        continue;
                    }
                    bool keep = engineLevel
                        ? IsCopyableEngineField(f.FieldType)
                        : (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType);
                    if (keep)
                    {
                        names.Add(f.Name);
                        result.Add(f);
                    }
                }
            }
            return result;
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject) || t == typeof(Transform);
        }

        private static bool IsCopyableEngineField(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            return t.IsValueType || IsSerializable(t);
        }

        //-------------- TYPES --------------

        internal static bool IsUnityObject(Type t)
        {
            return typeof(Object).IsAssignableFrom(t);
        }

        // Structs of the engine stand-in (Vector3, Color, Rect, Bounds, Matrix4x4, float3...), serialized by value.
        internal static bool IsEngineStruct(Type t)
        {
            return t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Assembly == engineAssembly
                && t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("Unity.Mathematics"));
        }

        internal static Type ListElement(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return t.GetGenericArguments()[0];
            }
            return null;
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || IsUnityObject(t) || IsEngineStruct(t))
            {
                return true;
            }
            Type element = ListElement(t);
            if (element != null)
            {
                return ListElement(element) == null && IsSerializable(element);
            }
            return IsSerializableRecord(t);
        }

        // A [Serializable] class or struct of the project (or of a package stand-in).
        internal static bool IsSerializableRecord(Type t)
        {
            // A field of interface or abstract type is never kept here, but Unity serializes such
            // a field by reference when it carries [SerializeReference].
            if (t.IsInterface || t.IsAbstract || t.IsPointer || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System"))
            {
                return false;
            }
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        internal static object CreateInstance(Type t)
        {
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        //-------------- COPY --------------

        // Copies a value of a serialized field as Unity does: records and lists by value, UnityEngine.Object references remapped.
        internal static object CopyValue(Type t, object value, Dictionary<Object, Object> map, int depth)
        {
            if (IsUnityObject(t))
            {
                Object o = value as Object;
                return o is not null && map.TryGetValue(o, out Object mapped) ? mapped : value;
            }
            if (t.IsValueType && (IsEngineStruct(t) || !IsSerializableRecord(t)))
            {
                return value;
            }
            if (t == typeof(string))
            {
                return value;
            }
            Type element = ListElement(t);
            if (element != null)
            {
                IList source = value as IList;
                int count = source?.Count ?? 0;
                if (t.IsArray)
                {
                    Array array = Array.CreateInstance(element, count);
                    for (int i = 0; i < count; i++)
                    {
                        array.SetValue(CopyValue(element, source[i], map, depth + 1), i);
                    }
                    return array;
                }
                IList list = (IList)Activator.CreateInstance(t);
                for (int i = 0; i < count; i++)
                {
                    list.Add(CopyValue(element, source[i], map, depth + 1));
                }
                return list;
            }
            if (depth > MaxDepth)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            object copy = CreateInstance(t);
            if (value != null)
            {
                CopyFields(value, copy, ForClone(t), map, depth + 1);
            }
            return copy;
        }

        internal static void CopyFields(object source, object target, List<FieldInfo> fields, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in fields)
            {
                f.SetValue(target, CopyValue(f.FieldType, f.GetValue(source), map, depth));
            }
        }
    }
}
