/// <summary>
/// Tool states with explicit values, so NONE is the zero default value.
/// </summary>
public enum EToolState
{
    NONE = 0,
    ACTIVE = 1,
    MULTI_SELECTION = 2,
    INACTIVE = 3
}
