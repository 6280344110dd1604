/// <summary>
/// Three ways chained columns can be spread: fixed count, fixed spacing, or fill by width.
/// </summary>
public enum EChainedColumnSpreadingMode 
{
    FIXED_NB,
    FIXED_SPACE,
    FILL_BY_WIDTH
}
