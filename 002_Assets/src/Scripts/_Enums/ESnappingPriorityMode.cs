/// <summary>
/// Three ways to choose among snap candidates: first, closest, or furthest.
/// </summary>
public enum ESnappingPriorityMode 
{
    FIRST,
    CLOSEST,
    FURTHEST
}
