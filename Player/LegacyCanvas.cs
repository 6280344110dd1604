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
            typeof(ScpSimpleColumnPresetEditor), typeof(TextureImporter),
        };

        // The parts a window finds with GetComponentInChildren, each on its own object under the window's "window".
        private static readonly Dictionary<Type, Type[]> Parts = new Dictionary<Type, Type[]>
        {
            { typeof(ScpDesignImporter), new[] { typeof(ScpDesignItemLibDisplayer) } },
            { typeof(ScpCompositeDesignEditor_old), new[] { typeof(ScpDesignItemLibDisplayer), typeof(ScpCompositeDesignLibDisplayer), typeof(ScpCompositeDesignPropertiesDisplayer) } },
            { typeof(TextureImporter), new[] { typeof(MegaTextureExplorer), typeof(TextureImporterDisplayer) } },
        };

        // Fields shown inside another field's object (a properties window), as the scene nested them.
        private static readonly Dictionary<string, string> Nested = new Dictionary<string, string>
        {
            { "categoryNameInputField", "categoryPropertiesWindow" }, { "categoryColorBtn", "categoryPropertiesWindow" },
            { "deleteBtn", "categoryPropertiesWindow" }, { "idText", "categoryPropertiesWindow" },
            { "designIDText", "designPropertiesEditWindow" }, { "designNameInput", "designPropertiesEditWindow" },
            { "designDescriptionInput", "designPropertiesEditWindow" }, { "designCategorySelector", "designPropertiesEditWindow" },
            { "designDeleteBtn", "designPropertiesEditWindow" }, { "toImportListParent", "toImportWindow" },
            { "addColumnElementBtn", "columnElementDisplayersContainer" }, { "maxDimensionVectorDisplayer", "maxDimensionRow" },
            { "rotationStepInputField", "rotationStepRow" }, { "rotationDeltaInputField", "rotationDeltaRow" },
        };

        // A list whose first child the code takes as its item template (inactive, with that component).
        private static readonly Dictionary<string, Type> FirstChild = new Dictionary<string, Type>
        {
            { "columnElementDisplayersContainer", typeof(ScpColumElementDisplayer) },
        };

        // Dropdowns whose options the scene listed (an enum's names); the others are filled by their code.
        private static readonly Dictionary<string, Type> Options = new Dictionary<string, Type>
        {
            { "widthModeDropdown", typeof(EColumnDimensionsMode) }, { "rotationModeDropdown", typeof(ERotationMode) },
            { "elementTypeDropdown", typeof(EColumnElementType) },
        };

        // The scene's own components beside a field's object (the 3D parents are entities: their code asks GetComponent<ScpMBEntity>).
        private static readonly Dictionary<string, Type> Beside = new Dictionary<string, Type>
        {
            { "parent3D", typeof(ScpMBEntity) }, { "design3DParent", typeof(ScpMBEntity) },
        };

        // Calls the scene (or a prefab) set in the inspector on a control's event: "Type.field" -> method of that component.
        private static readonly Dictionary<string, string> SceneCalls = new Dictionary<string, string>
        {
            { "TextureImporterDisplayer.textureShapeDropdown", "OnTextureItemShapeDropdownValueChanged" },
            { "TextureImporterDisplayer.textureNameInputField", "OnTextureItemNameChanged" },
            { "TextureImporterDisplayer.zoomSlider", "OnZoomSliderValueChanged" },
            { "TextureImporterDisplayer.textureCornerSnappingToggle", "OnTextureCornerSnappingToggleChanged" },
            { "TextureImporterDisplayer.textureCornerSnappingInputField", "OnTextureCornerSnappingInputFieldChanged" },
            { "MegaTextureElement.", "OpenBtnPressed" }, { "TextureCorner.", "OnClicked" },
        };

        // Buttons only the scene held (no field), each calling a method of the window's part: type -> (name, method).
        private static readonly Dictionary<Type, string[]> SceneButtons = new Dictionary<Type, string[]>
        {
            { typeof(TextureImporterDisplayer), new[] { "CreateTextureItem", "OnSaveBtnClicked" } },
        };

        // Objects the scene placed on the (screen-space) canvas, in pixels: the texture image's corners (a 512 px image).
        private static readonly Dictionary<string, Vector3> Placed = new Dictionary<string, Vector3>
        {
            { "imageBottomLeftCorner", new Vector3(400, 200, 0) }, { "imageTopRightCorner", new Vector3(912, 712, 0) },
        };

        // Prefab templates holding a component beside their Button (a texture corner: a 20 px square the pointer can click).
        private static readonly Dictionary<string, Type> TemplateParts = new Dictionary<string, Type>
        {
            { "corner", typeof(TextureCorner) },
        };

        public static void Build()
        {
            GameObject canvas = new GameObject("Canvas");
            canvas.SetActive(false);
            canvas.AddComponent<RectTransform>();
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<LegacyPointer>();
            ScpOpenableSwitcher switcher = Add<ScpOpenableSwitcher>(canvas.transform, "ScpOpenableSwitcher");
            List<ScpOpenable> windows = new List<ScpOpenable>();
            foreach (Type windowType in WindowTypes)
            {
                ScpOpenable window = (ScpOpenable)Add(canvas.transform, windowType.Name, windowType);
                if (windowType != typeof(ScpDesignCategoryImporter) && windowType != typeof(ScpDesignImporter))
                {
                    // opened from the switcher, once the level is open and the window's parts are awake: opening the composite
                    // editor makes tools that read the current level, the texture importer asks its displayer's explorer,
                    // the column-preset editor resets the entity manager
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
            GameObject gameObject = Plain(name, parent).gameObject;
            if (typeof(UnityEngine.UI.Selectable).IsAssignableFrom(type) && !typeof(TMP_InputField).IsAssignableFrom(type) && !typeof(TMP_Dropdown).IsAssignableFrom(type))
            {
                gameObject.AddComponent<Image>();
            }
            if (type == typeof(VectorDisplayer))
            {
                Add<TMP_InputField>(gameObject.transform, name + "_X");
                Add<TMP_InputField>(gameObject.transform, name + "_Y");
            }
            Component component = gameObject.AddComponent(type);
            if (component is TMP_Dropdown dropdown && Options.TryGetValue(name, out Type options))
            {
                dropdown.AddOptions(new List<string>(Enum.GetNames(options)));
            }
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
                Transform parent = content;
                if (Nested.TryGetValue(field.Name, out string outer))
                {
                    // a row the scene held around the field (no field of its own): a plain object
                    parent = made.TryGetValue(outer, out Transform nest) ? nest : outer.EndsWith("Row") ? (made[outer] = Plain(outer, content)) : content;
                }
                object value = Create(field, parent);
                if (value == null)
                {
                    continue;
                }
                field.SetValue(component, value);
                if (value is Component part)
                {
                    made[field.Name] = part.transform;
                    if (SceneCalls.TryGetValue(component.GetType().Name + "." + field.Name, out string method))
                    {
                        LegacyListener.Add(part.gameObject, component, method);
                    }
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
                        if (SceneButtons.TryGetValue(component.GetType(), out string[] methods))
                        {
                            foreach (string method in methods)
                            {
                                LegacyListener.Add(Add<Button>(content, method + "Btn").gameObject, component, method);
                            }
                        }
                    }
                }
            }
            ToolParams.Fill(component); // the serialized lists and params, never null once Unity has loaded them
        }

        private static Transform Plain(string name, Transform parent)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent, false);
            return gameObject.transform;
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
                return Plain(field.Name, parent).gameObject;
            }
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                Transform transform = Plain(field.Name, parent);
                if (FirstChild.TryGetValue(field.Name, out Type itemType))
                {
                    Add(transform, itemType.Name, itemType).gameObject.SetActive(false);
                }
                if (Beside.TryGetValue(field.Name, out Type besideType))
                {
                    transform.gameObject.AddComponent(besideType);
                }
                if (Placed.TryGetValue(field.Name, out Vector3 position))
                {
                    transform.position = position;
                }
                return transform;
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
                Plain("Text", template.transform).gameObject.AddComponent<TextMeshProUGUI>();
                Type partType = type != typeof(GameObject) ? type : TemplateParts.TryGetValue(name, out Type named) ? named : null;
                if (partType != null)
                {
                    if (partType == typeof(TextureCorner))
                    {
                        template.AddComponent<RectTransform>();
                        template.AddComponent<LegacyRect>().size = new Vector2(20, 20);
                    }
                    Component part = template.AddComponent(partType);
                    Wire(part);
                    if (SceneCalls.TryGetValue(partType.Name + ".", out string method))
                    {
                        LegacyListener.Add(template, part, method);
                    }
                }
            }
            return type == typeof(GameObject) ? template : template.GetComponent(type);
        }
    }
}
