/// <summary>
/// Three column dimension modes: free, fixed, or bounded by a minimum and maximum.
/// </summary>
public enum EColumnDimensionsMode
{
    FREE,
    FIXED,
    MIN_MAX
}
