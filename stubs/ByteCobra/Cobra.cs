// Stand-in for the Cobra namespaces of the ByteCobra packages (Cobra.Logging, Cobra.Serialization, Cobra.Runtime, Cobra.Maths), not available here.
using System.Runtime.CompilerServices;

namespace Cobra.Logging
{
    // Named by `using Log = Cobra.Logging.Log;` (LantavoFloorObject.cs): forwards to ByteCobra.Logging.Log.
    public static class Log
    {
        public static void Debug(string message, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            ByteCobra.Logging.Log.Debug(message, file, line);
        }

        public static void Info(string message, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            ByteCobra.Logging.Log.Info(message, file, line);
        }

        public static void Warning(string message, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            ByteCobra.Logging.Log.Warning(message, file, line);
        }

        public static void Error(string message, bool important = false, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            ByteCobra.Logging.Log.Error(message, important, file, line);
        }
    }
}

// Imported by ScpPosition.cs and ScpCompositeSegment.cs; nothing of it is used.
namespace Cobra.Serialization
{
    internal static class ImportedOnly
    {
    }
}

// Imported by props_instance.cs; nothing of it is used.
namespace Cobra.Runtime
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpCompositeSegmentGizmo.cs; nothing of it is used.
namespace Cobra.Maths
{
    internal static class ImportedOnly
    {
    }
}
