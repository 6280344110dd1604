// Stand-in for UnityEngine.Debug (Unity engine, not available outside the editor): logs to standard output, draws nothing.
using System;
using System.Text;

namespace UnityEngine
{
    public static class Debug
    {
        private static readonly object writeLock = new object();

        /// <summary>
        /// Always true in this stub, unlike Unity, where it is true in the Editor and development
        /// builds but false in a release player.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message)
        {
            Write("", message);
        }

        /// <summary>
        /// The context object is ignored by every overload here, unlike Unity, which links the
        /// console message to it so it can be selected.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write("", message);
        }

        public static void LogWarning(object message)
        {
            Write("[Warning] ", message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write("[Warning] ", message);
        }

        public static void LogError(object message)
        {
            Write("[Error] ", message);
        }

        public static void LogError(object message, Object context)
        {
            Write("[Error] ", message);
        }

        public static void LogException(Exception exception)
        {
            Write("[Error] ", Describe(exception));
        }

        public static void LogException(Exception exception, Object context)
        {
            Write("[Error] ", Describe(exception));
        }

        // "Type: message" and the stack, without the reflection frames of the stand-in's message calls.
        private static string Describe(Exception exception)
        {
            StringBuilder text = new StringBuilder();
            foreach (string line in exception.ToString().Split('\n'))
            {
                string trimmed = line.TrimEnd('\r');
                if (trimmed.Contains("System.Reflection.") || trimmed.Contains("InvokeStub_") || trimmed.Contains("UnityEngine.Component.CallMagic"))
                {
                    continue;
                }
                if (text.Length > 0)
                {
                    text.Append('\n');
                }
                text.Append(trimmed);
            }
            return text.ToString();
        }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write("[Error] ", "Assertion failed");
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write("[Error] ", message);
            }
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which pauses the Editor.
        /// </summary>
        public static void Break()
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest)
        {
        }

        private static void Write(string prefix, object message)
        {
            lock (writeLock)
            {
                Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
            }
        }
    }
}
