// Stand-in for UnityEngine.GraphicsBuffer (Unity engine, not available outside the editor): only imported with `using static`, nothing of it is used.
namespace UnityEngine
{
    public sealed class GraphicsBuffer
    {
    }
}
