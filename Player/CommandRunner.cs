/*
 * Drives the running editor from a host script, one text command per line: it advances frames
 * through EngineHost, sets the pointer, keys and mouse buttons on the legacy Input host and the
 * PlayerInput actions, and clicks, types or chooses on UI elements. Elements are found by name as
 * UI Toolkit elements through UIHost, or as uGUI objects through LegacyUI, and each kind is driven
 * through its own host. Execute skips blank lines and lines starting with "#", lowercases the
 * command and dispatches it. Format, argument and index errors are written to the output as "!
 * line: message" and the run goes on; only "quit" returns false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace BuildingEditorPlayer
{
    // Runs the host's commands (frame, pointer, press, click, screen...) against the running editor.
    public class CommandRunner
    {
        /// <summary>
        /// Receives the error lines and the screen printouts.
        /// </summary>
        private readonly TextWriter output;

        public CommandRunner(TextWriter output)
        {
            this.output = output;
        }

        // Runs one command line; returns false on quit.
        public bool Execute(string line)
        {
            // Splitting removes empty entries, so runs of spaces between words do not matter.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and "#" comment lines are accepted as no-ops.
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return true;
            }
            try
            {
                // Only the command is lowercased; arguments keep their case, which matters because
                // EInputAction names parse case-sensitively while key names do not. The trimmed
                // line is passed along so text arguments keep their inner spaces.
                return Run(words[0].ToLowerInvariant(), words.Skip(1).ToArray(), line.Trim());
            }
            catch (Exception exception) when (exception is FormatException || exception is ArgumentException || exception is IndexOutOfRangeException)
            {
                // Only these three exception kinds are reported here; others propagate to the
                // caller.
                output.WriteLine($"! {line.Trim()}: {exception.Message}");
                return true;
            }
        }

        private bool Run(string command, string[] args, string line)
        {
            switch (command)
            {
                case "frame":
                    // "frame" with no count runs one frame.
                    Frames(args.Length > 0 ? int.Parse(args[0]) : 1);
                    break;
                case "pointer":
                    // Screen coordinates x and y, with depth 0.
                    MovePointer(new Vector3(Number(args[0]), Number(args[1]), 0f));
                    break;
                case "point":
                    // Projects a world point through the main camera and keeps only its screen x
                    // and y.
                    Vector3 screenPoint = Camera.main.WorldToScreenPoint(new Vector3(Number(args[0]), Number(args[1]), Number(args[2])));
                    MovePointer(new Vector3(screenPoint.x, screenPoint.y, 0f));
                    break;
                case "press":
                    Action(args[0], true);
                    break;
                case "release":
                    Action(args[0], false);
                    break;
                case "tap":
                    // Press and release fall on separate frames, so the game sees the button down
                    // on one frame and up on the next.
                    Action(args[0], true);
                    Frames(1);
                    Action(args[0], false);
                    Frames(1);
                    break;
                case "keydown":
                    // Sets only the legacy key state; no input action is triggered.
                    Input.HostSetKey(Key(args[0]), true);
                    break;
                case "keyup":
                    Input.HostSetKey(Key(args[0]), false);
                    break;
                // "key K NAME" sends the key to the first visible element named NAME, or to the
                // TextField inside it; a bare "key K" falls through to the next case.
                case "key" when args.Length > 1:
                    VisualElement field = FindElement(args[1], 1);
                    field = field.Q<TextField>() ?? field;
                    field.Focus();
                    UIHost.Key(Key(args[0]));
                    field.Blur();
                    break;
                case "key":
                    Input.HostSetKey(Key(args[0]), true);
                    Frames(1);
                    Input.HostSetKey(Key(args[0]), false);
                    Frames(1);
                    break;
                case "click":
                    // The optional second word picks the N-th match (default 1); a GameObject goes
                    // to LegacyUI, anything else is clicked as a UI Toolkit element.
                    object clicked = Find(args[0], args.Length > 1 ? int.Parse(args[1]) : 1);
                    if (clicked is GameObject button)
                    {
                        LegacyUI.Click(button);
                    }
                    else
                    {
                        UIHost.Click((VisualElement)clicked);
                    }
                    break;
                case "drag":
                    // "drag FROM N TO [M]": the source index is required, the target index
                    // defaults to 1, and both must be UI Toolkit elements.
                    UIHost.Drag(FindElement(args[0], int.Parse(args[1])), FindElement(args[2], args.Length > 3 ? int.Parse(args[3]) : 1));
                    break;
                case "type":
                    // "type NAME TEXT [N]": the text keeps its spaces, and a trailing number picks
                    // the match.
                    string text = TextAndNumber(line, args, out int typedNth);
                    object typed = Find(args[0], typedNth);
                    if (typed is GameObject input)
                    {
                        LegacyUI.Type(input, text);
                    }
                    else
                    {
                        UIHost.Type((VisualElement)typed, text);
                    }
                    break;
                case "choose":
                    string choice = TextAndNumber(line, args, out int nth);
                    object chosen = Find(args[0], nth);
                    if (chosen is GameObject dropdown)
                    {
                        LegacyUI.Choose(dropdown, choice);
                    }
                    else
                    {
                        UIHost.Choose((VisualElement)chosen, choice);
                    }
                    break;
                case "file":
                    // Queues the rest of the line, spaces kept, as an answer for the file browser.
                    SFB.StandaloneFileBrowser.HostQueueAnswer(TextAfter(line, 1));
                    break;
                case "screen":
                    // Writes the printout of the screen to the output.
                    ScreenPrinter.Print(output);
                    break;
                case "quit":
                    return false;
                default:
                    // Unknown commands are reported and the run continues.
                    output.WriteLine($"! unknown command: {command}");
                    break;
            }
            return true;
        }

        /// <summary>
        /// A count of zero or less runs no frame.
        /// </summary>
        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineHost.RunFrame();
            }
        }

        private static float Number(string text)
        {
            // Invariant culture, so "1.5" parses the same on any system locale.
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Drops the first wordCount words and keeps the rest, inner spaces included; for example,
        /// TextAfter("file  my plan.json", 1) gives "my plan.json". A line with too few words gives
        /// "".
        /// </summary>
        private static string TextAfter(string line, int wordCount)
        {
            string rest = line;
            for (int i = 0; i < wordCount; i++)
            {
                rest = rest.TrimStart();
                int space = rest.IndexOf(' ');
                rest = space < 0 ? "" : rest.Substring(space + 1);
            }
            return rest.Trim();
        }

        // The text after NAME, and N when it ends it after at least one word of text (1 otherwise).
        private static string TextAndNumber(string line, string[] args, out int nth)
        {
            // Example: "type nameField My wall 2" gives TextAfter "My wall 2"; its four args end
            // in 2, so the text is "My wall" and nth is 2. "type nameField 42" has only two args,
            // so "42" stays the text and nth is 1.
            string text = TextAfter(line, 2);
            if (args.Length > 2 && int.TryParse(args[args.Length - 1], out nth))
            {
                // Cuts the text at its last space, which drops the trailing number.
                return text.Substring(0, text.LastIndexOf(' ')).TrimEnd();
            }
            nth = 1;
            return text;
        }

        private static void MovePointer(Vector3 position)
        {
            // Clears the hovered element, then gives the legacy mouse position and the "Point"
            // action the same screen position.
            UIHost.Hover(null);
            Input.HostSetMousePosition(position);
            PlayerInput.HostSetActionValue("Point", new Vector2(position.x, position.y));
        }

        // An input action, and the legacy Input button or key that the same press moves.
        private static void Action(string name, bool pressed)
        {
            // The name must match an EInputAction member exactly; an unknown name throws an
            // ArgumentException, which Execute reports.
            EInputAction action = (EInputAction)Enum.Parse(typeof(EInputAction), name);
            PlayerInput.HostTriggerAction(action.ToString(), pressed);
            // The same press is then mirrored on the legacy Input: mouse buttons first, then
            // mapped keys, and otherwise a one-letter action name as the key of that letter.
            if (LegacyButtons.TryGetValue(action, out int button))
            {
                Input.HostSetMouseButton(button, pressed);
            }
            else if (LegacyKeys.TryGetValue(action, out KeyCode key))
            {
                Input.HostSetKey(key, pressed);
            }
            else if (name.Length == 1)
            {
                Input.HostSetKey(Key(name), pressed);
            }
        }

        /// <summary>
        /// Legacy mouse button numbers: 0 left, 1 right, 2 middle.
        /// </summary>
        private static readonly Dictionary<EInputAction, int> LegacyButtons = new Dictionary<EInputAction, int>
        {
            { EInputAction.LEFT_CLICK, 0 }, { EInputAction.RIGHT_CLICK, 1 }, { EInputAction.MIDDLE_CLICK, 2 },
        };

        private static readonly Dictionary<EInputAction, KeyCode> LegacyKeys = new Dictionary<EInputAction, KeyCode>
        {
            { EInputAction.SHIFT, KeyCode.LeftShift }, { EInputAction.CTRL, KeyCode.LeftControl }, { EInputAction.ALT, KeyCode.LeftAlt },
            { EInputAction.ESCAPE, KeyCode.Escape }, { EInputAction.SPACE, KeyCode.Space }, { EInputAction.ENTER, KeyCode.Return },
            { EInputAction.DELETE, KeyCode.Delete },
        };

        /// <summary>
        /// Case-insensitive, so "escape" and "Escape" both give KeyCode.Escape; an unknown name
        /// throws an ArgumentException.
        /// </summary>
        private static KeyCode Key(string name)
        {
            return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }

        private static VisualElement FindElement(string name, int index)
        {
            // Commands that need a UI Toolkit element reject a uGUI match with an
            // ArgumentException.
            return Find(name, index) as VisualElement ?? throw new ArgumentException($"'{name}' is a uGUI object");
        }

        // The N-th visible element with that name, or for ".CLASS" the button holding an element of that class; after the
        // UI Toolkit elements come the active uGUI objects of that GameObject name.
        private static object Find(string name, int index)
        {
            // Numbering is 1-based across UI Toolkit matches first, then uGUI ones: with two
            // visible elements named "ok" and one uGUI object named "ok", index 3 is the uGUI
            // object.
            List<object> found = new List<object>();
            foreach (VisualElement root in UIHost.AllPanels())
            {
                Collect(root, name, found);
            }
            found.AddRange(LegacyUI.Objects().Where(gameObject => LegacyUI.IsNamed(gameObject, name)));
            // An index out of range reports how many matches were found.
            if (index < 1 || index > found.Count)
            {
                throw new ArgumentException($"no visible element '{name}' number {index} ({found.Count} found)");
            }
            return found[index - 1];
        }

        private static void Collect(VisualElement element, string name, List<object> found)
        {
            // A hidden element skips its whole subtree, children included.
            if (!ScreenPrinter.IsShown(element))
            {
                return;
            }
            // A ".CLASS" match walks up to the nearest Button ancestor, or keeps the element
            // itself when there is none; two matching elements inside one button add that button
            // twice.
            if (name.StartsWith("."))
            {
                if (element.ClassListContains(name.Substring(1)))
                {
                    VisualElement button = element;
                    while (button != null && !(button is Button))
                    {
                        button = button.parent;
                    }
                    found.Add(button ?? element);
                }
            }
            else if (element.name == name)
            {
                found.Add(element);
            }
            // Depth-first, parents before children, so indexes follow the order of the tree.
            foreach (VisualElement child in element.Children())
            {
                Collect(child, name, found);
            }
        }
    }
}
