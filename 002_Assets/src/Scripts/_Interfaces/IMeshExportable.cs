using UnityEngine;

/// <summary>
/// For gameobject that can be exported as object.
/// The exports is done in the IExporter class.
/// This interface is used so that IExporter know
/// what methods to call to export a gameObject
/// </summary>
public interface IMeshExportable : IExportable 
{
    /// <summary>
    /// This adds mesh access on top of IExportable, so an implementer must also supply every
    /// IExportable member.
    /// </summary>
    Mesh GetMesh();
    MeshRenderer GetMeshRenderer();
}
