// Stand-in for UnityEngine.Input, the legacy input manager (Unity engine, not available outside the editor): fed by the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();
        private static Vector3 mouse = Vector3.zero;
        private static Vector2 scroll = Vector2.zero;

        public static Vector3 mousePosition => mouse;

        /// <summary>
        /// Always zero in this stub, because only EndFrame and Reset assign it; in Unity it reports
        /// how far the mouse wheel moved this frame.
        /// </summary>
        public static Vector2 mouseScrollDelta => scroll;

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return pressed.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return pressed.Contains(MouseKey(button));
        }

        private static KeyCode MouseKey(int button)
        {
            return KeyCode.Mouse0 + button;
        }

        //-------------- HOST --------------

        public static void HostSetMousePosition(Vector3 p)
        {
            mouse = p;
        }

        public static void HostSetKey(KeyCode k, bool down)
        {
            if (down && held.Add(k))
            {
                pressed.Add(k);
            }
            else if (!down && held.Remove(k))
            {
                released.Add(k);
            }
        }

        public static void HostSetMouseButton(int button, bool down)
        {
            HostSetKey(MouseKey(button), down);
        }

        // End of a frame: the "this frame" flags and the scroll delta are spent.
        internal static void EndFrame()
        {
            pressed.Clear();
            released.Clear();
            scroll = Vector2.zero;
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
            mouse = Vector3.zero;
        }
    }
}
