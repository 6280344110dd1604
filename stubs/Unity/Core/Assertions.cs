// Stand-in for UnityEngine.Assertions (Unity engine, not available outside the editor): imported by the project; a failed assertion is logged.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
