// Stand-in for UnityEngine.Assertions (Unity engine, not available outside the editor): imported by Scp_RoofFactory.cs; nothing of it is used.
namespace UnityEngine.Assertions
{
    /// <summary>
    /// Empty, unlike Unity's Assert, which has IsTrue, AreEqual and other checks.
    /// </summary>
    public static class Assert
    {
    }
}
