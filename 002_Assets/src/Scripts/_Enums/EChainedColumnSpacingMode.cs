/// <summary>
/// Two ways to space chained columns: space around each, or space between.
/// </summary>
public enum EChainedColumnSpacingMode 
{
    SPACE_AROUND,
    SPACE_BETWEEN
}
