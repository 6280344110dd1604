// Stand-in for the UnityEditor namespace (Unity editor, not available outside it): imported under UNITY_EDITOR; asset database calls do nothing.
namespace UnityEditor
{
    public static class AssetDatabase
    {
        public static void Refresh()
        {
        }
    }

    public static class EditorUtility
    {
    }
}
