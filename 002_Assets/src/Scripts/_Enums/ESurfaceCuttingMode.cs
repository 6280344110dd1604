/// <summary>
/// Two surface cutting modes: truncate, or intersection.
/// </summary>
public enum ESurfaceCuttingMode 
{
    TRUNCATE,
    INTERSECTION
}
