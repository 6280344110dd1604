/// <summary>
/// Input subscription priorities named after what they block (int, lower = served first).
/// </summary>
public static class InputBlockMode
{
    public const int MULTIPLE_STEPS = 1;
    public const int ALL = 5;
    public const int ALL_EXCEPT_ENTITIES = 6;
    public const int ALL_EXCEPT_SELECTED_ENTITIES = 7;
}
