/// <summary>
/// Manual geometry creation phases: none, point placing, and polygon creation.
/// </summary>
public enum EManualGeometryCreationPhase
{
    NONE,
    POINT_PLACING,
    POLYGONS_CREATION
}
