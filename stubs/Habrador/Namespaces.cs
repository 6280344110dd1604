// Stand-in for the other Habrador geometry namespaces (outside code not available here): imported by the project, nothing of them used.
// A namespace with no type leaves no trace in the Stubs assembly, so each holds an internal marker class for `using` to find.

// Imported by ScpStairTool.cs, ScpSurfaceFillingParam.cs, ScpOptionalWorldPoint.cs and ScpOptional3DSegment.cs; nothing of it is used.
namespace Habrador_Geometry
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpWall.cs, ScpSurfaceFillingParams.cs and ScpMultiSurfaceMesh.cs; nothing of it is used.
namespace HabradorGeometry
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpPropsTool.cs and ScpRoofCreationParams.cs; nothing of it is used.
namespace HabradorGeometry.WallOpening
{
    internal static class ImportedOnly
    {
    }
}

// Imported by TextureImporter.cs and TextureImporterDisplayer.cs; nothing of it is used.
namespace HabradorGeometry.Algorithms.Polygons
{
    internal static class ImportedOnly
    {
    }
}

// Imported by props_instance.cs and props_instance_gizmo.cs; nothing of it is used.
namespace HG.Geometry
{
    internal static class ImportedOnly
    {
    }
}
