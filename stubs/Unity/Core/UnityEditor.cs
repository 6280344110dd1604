// Stand-in for the UnityEditor namespace (Unity editor, not available outside it): imported under UNITY_EDITOR; Refresh does
// nothing, CreateAsset writes a material file (path relative to the project folder) and makes the instance the one Resources.Load returns for it.
using System.IO;
using UnityEngine;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        /// <summary>
        /// Takes only a Material, while Unity's CreateAsset takes any Object.
        /// </summary>
        public static void CreateAsset(Material asset, string path)
        {
            string filePath = Path.Combine(EngineHost.ProjectFolder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            Material.HostSave(asset, filePath);
            Resources.HostAdd(asset, filePath);
        }

        public static void Refresh()
        {
        }
    }

    public static class EditorUtility
    {
    }
}
