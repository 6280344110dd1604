// Stand-in for namespaces that the project imports from packages it never ships; nothing of them is used except where said.
// A namespace with no type leaves no trace in the Stubs assembly, so each holds an internal marker class for `using` to find.
using System.Collections.Generic;

// Unity's Visual Scripting package: imported by ScpLibraryFolder.cs, ScpCompositeDesignKeyInfos.cs, ScpDesignItem.cs,
// ScpEntityManager.cs, ScpPlaneConstraint.cs, ScpRayCastingPositionConstraint.cs and ScpUSDExporter.cs; only its
// AddRange extension on collections is used (ScpLibraryFolder.cs, ScpUSDExporter.cs: HashSet<T>.AddRange).
namespace Unity.VisualScripting
{
    public static class CollectionAddRangeExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }
    }
}

// Imported by ScpLinkPortUIDisplayer.cs, ScpCompositeSegmentGizmo.cs and ScpCompositeSegment.cs but nothing of it is used.
namespace Valnenex.Experience.Utils
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpProjectManagerUIDisplayer.cs but nothing of it is used.
namespace BRIBETOR_FindingLaserFlow
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpCompositeDesignEditor.cs but nothing of it is used.
namespace Bribetor
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpCompositeSegmentGizmo.cs but nothing of it is used.
namespace HUX.Handles
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpSurfaceOpeningTool.cs but nothing of it is used.
namespace NSpline
{
    internal static class ImportedOnly
    {
    }
}

// Imported by SurfaceFillingBrick.cs and ScpMultiSurfaceMeshFactory.cs but nothing of it is used.
namespace Patterns
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpRoom.cs but nothing of it is used.
namespace ColorPicker
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpTextureItem.cs but nothing of it is used.
namespace ShaderFaceCombiner
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpStairFactoryParams.cs and ScpStairGizmo.cs but nothing of it is used.
namespace StairTypes
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpStairFactoryParams.cs but nothing of it is used.
namespace WallTypes
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpStairVisualParams.cs but nothing of it is used.
namespace EntityVisualTypes
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpStairGizmo.cs but nothing of it is used.
namespace EntitySnappingSettings
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpStairFactoryParams.cs but nothing of it is used.
namespace EntityFactoryTypes
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpSimpleColumn.cs but nothing of it is used.
namespace ColumnElements
{
    internal static class ImportedOnly
    {
    }
}

// Imported by ScpSimpleColumnPresetPropertiesDisplayer.cs and ScpCompositeDesignColumnTool.cs but nothing of it is used
// (no class of that name exists in the project, so the namespace does not clash).
namespace ScpColumnDesignTool
{
    internal static class ImportedOnly
    {
    }
}
