/// <summary>
/// Two column alignment options: centered, or against a side.
/// </summary>
public enum EColumnAlignementMode 
{
    CENTER,
    SIDE
}
