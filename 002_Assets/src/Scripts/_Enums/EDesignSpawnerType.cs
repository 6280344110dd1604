/// <summary>
/// Two kinds of design spawner: main segment, or origin anchor.
/// </summary>
public enum EDesignSpawnerType 
{
    MAIN_SEGMENT,
    ORIGIN_ANCHOR
}
