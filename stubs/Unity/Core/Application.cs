// Stand-in for UnityEngine.Application (Unity engine, not available outside the editor): paths under EngineHost.ProjectFolder.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string dataPath => Path.Combine(EngineHost.ProjectFolder, "Assets");

        public static string persistentDataPath => Path.Combine(EngineHost.ProjectFolder, "PersistentData");

        public static bool isEditor => true;

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }
    }
}
