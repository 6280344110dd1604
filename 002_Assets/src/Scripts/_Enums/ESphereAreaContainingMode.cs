/// <summary>
/// Two containment directions between a sphere and a shape for area tests.
/// </summary>
public enum ESphereAreaContainingMode 
{
    CONTAINS_SHAPE,
    CONTAINED_IN_SHAPE
}
