/// <summary>
/// Two column placement contexts: a free composite design, or a vertical wall.
/// </summary>
public enum EColumnPlacementMode
{
    FREE_COMPOSITE_DESIGN,
    VERTICAL_WALL
}
