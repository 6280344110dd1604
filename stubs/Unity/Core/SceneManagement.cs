// Stand-in for UnityEngine.SceneManagement (Unity engine, not available outside the editor): imported by the project, one scene.

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name => "Main";

        public GameObject[] GetRootGameObjects()
        {
            return EngineHost.GetRootGameObjects().ToArray();
        }
    }

    public static class SceneManager
    {
    }
}
