/// <summary>
/// Three column element kinds: hybrid, middle piece, or end piece.
/// </summary>
public enum EColumnElementType
{
    HYBRID,
    MIDDLE,
    END
}
