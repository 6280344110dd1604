using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BuildingEditorPlayer
{
    // The first commit's uGUI windows (ScpOpenables) as a scene held them: one Canvas with an ScpOpenableSwitcher and a button
    // per window ("Open_<window type>"). Each serialized uGUI/TextMeshPro field is set to a plain object named after the field
    // (under the window's "window" object, or under the object named in Nested); a list-item prefab field is a plain template
    // (a prefab asset "UI/Legacy/<field without Prefab>") with a Button, an Image and a TextMeshProUGUI child.
    public static class LegacyCanvas
    {
        private static readonly Type[] WindowTypes =
        {
            typeof(ScpDesignCategoryImporter), typeof(ScpDesignImporter), typeof(ScpCompositeDesignEditor_old),
        };

        // The parts a window finds with GetComponentInChildren, each on its own object under the window's "window".
        private static readonly Dictionary<Type, Type[]> Parts = new Dictionary<Type, Type[]>
        {
            { typeof(ScpDesignImporter), new[] { typeof(ScpDesignItemLibDisplayer) } },
            { typeof(ScpCompositeDesignEditor_old), new[] { typeof(ScpDesignItemLibDisplayer), typeof(ScpCompositeDesignLibDisplayer), typeof(ScpCompositeDesignPropertiesDisplayer) } },
        };

        // Fields shown inside another field's object (a properties window), as the scene nested them.
        private static readonly Dictionary<string, string> Nested = new Dictionary<string, string>
        {
            { "categoryNameInputField", "categoryPropertiesWindow" }, { "categoryColorBtn", "categoryPropertiesWindow" },
            { "deleteBtn", "categoryPropertiesWindow" }, { "idText", "categoryPropertiesWindow" },
            { "designIDText", "designPropertiesEditWindow" }, { "designNameInput", "designPropertiesEditWindow" },
            { "designDescriptionInput", "designPropertiesEditWindow" }, { "designCategorySelector", "designPropertiesEditWindow" },
            { "designDeleteBtn", "designPropertiesEditWindow" }, { "toImportListParent", "toImportWindow" },
        };

        // Objects the code asks for another component than the field's (the design importer's 3D parent is an entity).
        private static readonly Dictionary<string, Type> Holding = new Dictionary<string, Type>
        {
            { "design3DParent", typeof(ScpMBEntity) },
        };

        public static void Build()
        {
            GameObject canvas = new GameObject("Canvas");
            canvas.SetActive(false);
            canvas.AddComponent<Canvas>();
            ScpOpenableSwitcher switcher = Add<ScpOpenableSwitcher>(canvas.transform, "ScpOpenableSwitcher");
            List<ScpOpenable> windows = new List<ScpOpenable>();
            foreach (Type windowType in WindowTypes)
            {
                ScpOpenable window = (ScpOpenable)Add(canvas.transform, windowType.Name, windowType);
                if (windowType == typeof(ScpCompositeDesignEditor_old))
                {
                    // opened from the switcher once a level is open: opening it makes its tools, which read the current level
                    EditorScene.SetField(window, "shouldOpenOnStart", false);
                }
                windows.Add(window);
            }
            SetSwitcher(switcher, windows);
            canvas.SetActive(true);
        }

        private static void SetSwitcher(ScpOpenableSwitcher switcher, List<ScpOpenable> openables)
        {
            List<Button> buttons = new List<Button>();
            foreach (ScpOpenable openable in openables)
            {
                buttons.Add(Add<Button>(switcher.transform, "Open_" + openable.GetType().Name));
            }
            EditorScene.SetField(switcher, "openables", openables);
            EditorScene.SetField(switcher, "openableButtons", buttons);
        }

        private static T Add<T>(Transform parent, string name) where T : Component
        {
            return (T)Add(parent, name, typeof(T));
        }

        // A child object holding the component (an Image beside a Button or Toggle, as their code colours it), wired in turn.
        private static Component Add(Transform parent, string name, Type type)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent, false);
            if (typeof(UnityEngine.UI.Selectable).IsAssignableFrom(type) && !typeof(TMP_InputField).IsAssignableFrom(type) && !typeof(TMP_Dropdown).IsAssignableFrom(type))
            {
                gameObject.AddComponent<Image>();
            }
            Component component = gameObject.AddComponent(type);
            Wire(component);
            return component;
        }

        private static void Wire(Component component)
        {
            Transform content = component.transform;
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                fields.InsertRange(0, type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            }
            Dictionary<string, Transform> made = new Dictionary<string, Transform>();
            foreach (FieldInfo field in fields)
            {
                bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                if (!serialized || field.Name == "hiddenWindow" || field.IsDefined(typeof(HideInInspector), false) || !IsUnset(field.GetValue(component)))
                {
                    continue;
                }
                Transform parent = Nested.TryGetValue(field.Name, out string outer) && made.TryGetValue(outer, out Transform nest) ? nest : content;
                object value = Create(field, parent);
                if (value == null)
                {
                    continue;
                }
                field.SetValue(component, value);
                if (value is Component part)
                {
                    made[field.Name] = part.transform;
                }
                else if (value is GameObject gameObject)
                {
                    made[field.Name] = gameObject.transform;
                    if (field.Name == "window")
                    {
                        content = gameObject.transform;
                        if (Parts.TryGetValue(component.GetType(), out Type[] partTypes))
                        {
                            foreach (Type partType in partTypes)
                            {
                                Add(content, partType.Name, partType);
                            }
                        }
                    }
                }
            }
            ToolParams.Fill(component);
        }

        private static bool IsUnset(object value)
        {
            return value == null || (value is UnityEngine.Object unityObject && unityObject == null) || (value is IList list && list.Count == 0 && !(value is Array));
        }

        private static object Create(FieldInfo field, Transform parent)
        {
            Type type = field.FieldType;
            if (field.Name.EndsWith("Prefab") && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
            {
                return Template(field.Name.Substring(0, field.Name.Length - "Prefab".Length), type);
            }
            if (type == typeof(GameObject))
            {
                GameObject gameObject = new GameObject(field.Name);
                gameObject.transform.SetParent(parent, false);
                return gameObject;
            }
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                GameObject gameObject = new GameObject(field.Name);
                gameObject.transform.SetParent(parent, false);
                if (Holding.TryGetValue(field.Name, out Type held))
                {
                    gameObject.AddComponent(held);
                }
                return gameObject.transform;
            }
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                return Add(parent, field.Name, type);
            }
            return null;
        }

        // A list item: a prefab asset (outside the scene, so not active) with a Button, an Image and a TextMeshProUGUI child.
        private static object Template(string name, Type type)
        {
            GameObject template = Resources.Load<GameObject>("UI/Legacy/" + name);
            if (template.GetComponent<Button>() == null)
            {
                template.AddComponent<Image>();
                template.AddComponent<Button>();
                GameObject text = new GameObject("Text");
                text.transform.SetParent(template.transform, false);
                text.AddComponent<TextMeshProUGUI>();
            }
            return type == typeof(GameObject) ? template : template.GetComponent(type) ?? template.AddComponent(type);
        }
    }
}
