// Stand-in for Michsky's Modern UI Pack (Michsky.UI.ModernUIPack), an outside Unity asset not available here.
// Imported by ScpSurfaceFillingParamLibEditor.cs, ScpSurfaceFillingParamLib.cs and ScpMultiSurfaceMeshFactory.cs but nothing of it is used;
// the internal marker class lets `using` find the namespace in the Stubs assembly.
namespace Michsky.UI.ModernUIPack
{
    internal static class ImportedOnly
    {
    }
}
