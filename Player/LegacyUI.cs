/*
 * Gives the Player a way to act on the uGUI canvas without drawing it. Objects lists every active
 * object under each Canvas, and both LegacyPointer's hit test and Print walk that list; callers
 * pick a target from it with IsNamed. Click, Type and Choose act on a control as a user would.
 * They run each handler through Send, so an exception is logged and the command still finishes.
 * Print writes the same list as an indented tree, with each control's current value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BuildingEditorPlayer
{
    // The Player's hand on the uGUI canvas (nothing is drawn): the active objects under each Canvas, found by GameObject name,
    // pressed, typed into and chosen in as a user would, and printed for the screen.
    public static class LegacyUI
    {
        // The active uGUI objects, canvas by canvas, depth first.
        public static List<GameObject> Objects()
        {
            List<GameObject> objects = new List<GameObject>();
            foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
            {
                // Parents come before their children, and siblings come in hierarchy order, which
                // is the order uGUI draws within one canvas; LegacyPointer relies on this when it
                // keeps the last hit as the topmost.
                Collect(canvas.transform, objects);
            }
            return objects;
        }

        private static void Collect(Transform transform, List<GameObject> objects)
        {
            // An inactive object ends its whole branch, because none of its descendants is active
            // in the hierarchy either.
            if (!transform.gameObject.activeInHierarchy)
            {
                return;
            }
            objects.Add(transform.gameObject);
            foreach (Transform child in transform)
            {
                Collect(child, objects);
            }
        }

        // NAME, or PARENT/NAME for one under a parent of that name (two selectors both hold a "searchInput").
        public static bool IsNamed(GameObject gameObject, string name)
        {
            // Only the last slash splits the name: "A/searchInput" matches an object named
            // searchInput whose direct parent is named A, and "A/B/c" needs a parent named "A/B",
            // not a grandparent A.
            int slash = name.LastIndexOf('/');
            Transform parent = gameObject.transform.parent;
            return slash < 0 ? gameObject.name == name
                : gameObject.name == name.Substring(slash + 1) && parent != null && parent.name == name.Substring(0, slash);
        }

        // A Button is pressed (when interactable), a Toggle switched.
        public static void Click(GameObject target)
        {
            UnityEngine.UI.Selectable selectable = target.GetComponent<UnityEngine.UI.Selectable>();
            // Anything that is not a Selectable, or not interactable, is ignored without an error;
            // a Slider, input field or dropdown passes this check but matches neither branch
            // below, so nothing happens.
            if (selectable == null || !selectable.interactable)
            {
                return;
            }
            if (selectable is Button button)
            {
                Send(button.onClick.Invoke);
            }
            else if (selectable is Toggle toggle)
            {
                // Flipping isOn lets the Toggle raise its own onValueChanged, which reaches the
                // listeners.
                Send(() => toggle.isOn = !toggle.isOn);
            }
        }

        // A handler's exception is logged and the next event goes on, as Unity's event system does.
        private static void Send(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        // An input field gets the text, then ends its edit; a colour picker takes the colour as #RRGGBB.
        public static void Type(GameObject target, string text)
        {
            TMP_InputField field = target.GetComponent<TMP_InputField>();
            FlexibleColorPicker picker = target.GetComponent<FlexibleColorPicker>();
            if (field != null)
            {
                // Two separate sends: setting the text raises onValueChanged first, and if that
                // throws, the edit is still ended. onEndEdit gets field.text read back after the
                // set, which is what the field kept, not necessarily the given text.
                Send(() => field.text = text);
                Send(() => field.onEndEdit.Invoke(field.text));
            }
            else if (picker != null)
            {
                string hex = text.TrimStart('#');
                // For "#FF8000", hex is "FF8000" and the channels are 255/255 = 1, 128/255 ≈ 0.502
                // and 0; with six digits alpha stays 1. Fewer than six digits, or a non-hex pair,
                // throws here, outside Send.
                float Channel(int i) => int.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber) / 255f;
                Color color = new Color(Channel(0), Channel(1), Channel(2), hex.Length >= 8 ? Channel(3) : 1f);
                Send(() => picker.color = color);
            }
            else
            {
                throw new ArgumentException($"'{target.name}' takes no text");
            }
        }

        public static void Choose(GameObject target, string value)
        {
            TMP_Dropdown dropdown = target.GetComponent<TMP_Dropdown>() ?? throw new ArgumentException($"'{target.name}' is no dropdown");
            // The first option whose text equals value exactly is chosen; -1 means no match.
            int index = dropdown.options.FindIndex(option => option.text == value);
            if (index < 0)
            {
                throw new ArgumentException($"no option '{value}' in '{target.name}'");
            }
            Send(() => dropdown.value = index);
        }

        public static void Print(TextWriter output)
        {
            output.WriteLine("== uGUI");
            foreach (GameObject gameObject in Objects())
            {
                if (!HoldsUI(gameObject))
                {
                    continue; // an entity shown under a window (a preview), printed with the scene
                }
                // The depth counts every ancestor up to the scene root. A root canvas is at depth
                // 0 and its children are indented two spaces.
                int depth = 0;
                for (Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent)
                {
                    depth++;
                }
                output.WriteLine($"{new string(' ', depth * 2)}{Describe(gameObject)}");
            }
        }

        private static bool HoldsUI(GameObject gameObject)
        {
            // GetComponentInChildren also looks at the object itself, so an object is printed if
            // it or an active descendant carries UI. A Canvas or ScpOpenableSwitcher is printed
            // even when nothing below it does.
            return gameObject.GetComponentInChildren<UIBehaviour>() != null || gameObject.GetComponentInChildren<FlexibleColorPicker>() != null
                || gameObject.GetComponent<Canvas>() != null || gameObject.GetComponent<ScpOpenableSwitcher>() != null;
        }

        private static string Describe(GameObject gameObject)
        {
            // The first matching check decides the line, so an object with both a TMP_Text and a
            // Toggle prints as Text.
            string name = gameObject.name;
            if (gameObject.GetComponent<TMP_InputField>() is TMP_InputField field)
            {
                return $"TMP_InputField {name} \"{field.text}\"";
            }
            if (gameObject.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
            {
                // A value past the options, such as 0 on an empty dropdown, prints as "".
                string shown = dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : "";
                return $"TMP_Dropdown {name} \"{shown}\"";
            }
            if (gameObject.GetComponent<TMP_Text>() is TMP_Text text)
            {
                return $"Text {name} \"{text.text}\"";
            }
            if (gameObject.GetComponent<Toggle>() is Toggle toggle)
            {
                return $"Toggle {name} {toggle.isOn}";
            }
            if (gameObject.GetComponent<Slider>() is Slider slider)
            {
                // Invariant culture, so 0.5 always prints as "0.5", never "0,5".
                return $"Slider {name} {slider.value.ToString(CultureInfo.InvariantCulture)}";
            }
            if (gameObject.GetComponent<FlexibleColorPicker>() is FlexibleColorPicker picker)
            {
                return $"ColorPicker {name} {Hex(picker.color)}";
            }
            if (gameObject.GetComponent<Button>() is Button button)
            {
                Image image = gameObject.GetComponent<Image>();
                string disabled = button.interactable ? "" : " (disabled)";
                Vector3 at = gameObject.transform.position;
                // A position appears only for controls the pointer can hit; "0.#" keeps at most
                // one decimal, so 12.34 gives "12.3" and 5 gives "5".
                string place = gameObject.GetComponent<LegacyRect>() != null ? $" at ({at.x:0.#}, {at.y:0.#})" : "";
                return $"Button {name} {Hex(image != null ? image.color : Color.white)}{place}{disabled}";
            }
            return name;
        }

        private static string Hex(Color color)
        {
            // Math.Round rounds halves to even: 0.5 gives 127.5, which becomes 128 (80). Values
            // above 1 are clamped to FF. Alpha is not printed.
            int Byte(float channel) => (int)Math.Round(Math.Clamp(channel, 0f, 1f) * 255f);
            return $"#{Byte(color.r):X2}{Byte(color.g):X2}{Byte(color.b):X2}";
        }
    }
}
