using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace BuildingEditorPlayer
{
    // The scene held the tool manager's tool params; here each is filled with plain values: the classes' own
    // field initializers, new instances for nested params, a plain material where one is asked.
    public static class ToolParams
    {
        public static void Fill(object owner)
        {
            FillFields(owner, 0);
        }

        private static void FillFields(object target, int depth)
        {
            for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                    if (serialized && field.GetValue(target) == null)
                    {
                        object value = Create(field.FieldType, field.Name, depth);
                        if (value != null)
                        {
                            field.SetValue(target, value);
                        }
                    }
                    if (field.Name == "handlesVisualParams" && field.GetValue(target) is ScpWorldPointVisualParams handles)
                    {
                        // handles are drawn bigger than the dots at segment ends, so a click on a corner grabs the handle
                        handles.pointVisualScale = 0.2f;
                    }
                }
            }
        }

        private static object Create(Type type, string name, int depth)
        {
            if (type == typeof(Material))
            {
                return new Material(Shader.Find("Standard")) { name = name };
            }
            if (depth > 6 || type.IsAbstract || type.IsInterface || typeof(UnityEngine.Object).IsAssignableFrom(type) || type == typeof(string))
            {
                return null;
            }
            if (type == typeof(System.Collections.Generic.List<Color>))
            {
                // a colour sequence (the roof tool's room colours)
                return new System.Collections.Generic.List<Color> { Color.red, Color.green, Color.blue, Color.yellow };
            }
            if (typeof(IList).IsAssignableFrom(type) && !type.IsArray)
            {
                return Activator.CreateInstance(type);
            }
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false))
            {
                // as Unity's deserialization: the parameterless constructor where there is one, else an uninitialized object
                object value = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                FillFields(value, depth + 1);
                return value;
            }
            return null;
        }
    }
}
