/// <summary>
/// Four measurement modes: the plain value, a sum, an average, or a count.
/// </summary>
public enum EMeasurementMode
{
    NORMAL,
    SUM,
    AVERAGE,
    COUNT
}
