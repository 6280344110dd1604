// Stand-in for the ByteCobra logging package (ByteCobra.Logging.Log, LogSettings), an outside Unity asset not available here.
using System;
using System.Runtime.CompilerServices;

namespace ByteCobra.Logging
{
    // One line per message on standard output, prefixed by its level.
    public static class Log
    {
        public static void Debug(string message, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            Write("Debug", message);
        }

        public static void Info(string message, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            Write("Info", message);
        }

        public static void Warning(string message, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            Write("Warning", message);
        }

        // The flag is passed as true by the project's serious errors; the stand-in logs the same line either way.
        public static void Error(string message, bool important = false, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            Write("Error", message);
        }

        private static void Write(string level, string message)
        {
            Console.Out.WriteLine("[" + level + "] " + message);
        }
    }
}

namespace ByteCobra.Logging.Settings
{
    public static class LogSettings
    {
        public static bool CaptureStackTrace { get; set; }
    }
}

// Imported by ScpColumnPreset{Editor,Inspector,LibraryUIDisplayer,UIElement}.cs and ScpDesignItemInspector.cs; nothing of it is used
// (ConvertToChildList, called elsewhere too without this import, is the project's own).
namespace ByteCobra.ExtensionMethods
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpWall.cs, ScpColumnPresetEditor.cs and ScpDesignItemEditor.cs; nothing of it is used.
namespace ByteCobra.Miscellaneous
{
    internal static class ImportedOnly
    {
    }
}
