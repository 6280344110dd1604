/// <summary>
/// Two column length modes: the middle section only, or the full length.
/// </summary>
public enum EColumnLengthMode
{
    MIDDLE,
    FULL_LENGTH
}
