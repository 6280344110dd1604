/// <summary>
/// Input subscription priorities of a tool's contexts (int, lower = served first).
/// </summary>
public static class EInputContext
{
    public const int ANY = 1;
    public const int CREATION = 5;
    public const int TOOL = 6;
    public const int TOOL_MULTI_SELECTION = 7;
}
