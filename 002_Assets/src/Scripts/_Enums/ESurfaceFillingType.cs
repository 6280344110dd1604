/// <summary>
/// Five surface filling types, from standard brick through to raw.
/// </summary>
public enum ESurfaceFillingType 
{
    STANDARD_BRICK,
    DRY_STONE,
    UNIFIED,
    ROW_BRICK,
    RAW
}
