/// <summary>
/// Two selection kinds: all, or normal.
/// </summary>
public enum ESelectionType 
{
    ALL,
    NORMAL
}
