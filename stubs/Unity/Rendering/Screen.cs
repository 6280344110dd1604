// Stand-in for UnityEngine.Screen (Unity engine, not available outside the editor): a fixed 1920x1080 screen.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }
}
