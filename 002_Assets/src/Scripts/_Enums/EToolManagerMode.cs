/// <summary>
/// Two tool manager contexts: the main level, or the composite editor.
/// </summary>
public enum EToolManagerMode 
{
    MAIN_LEVEL,
    COMPOSITE_EDITOR
}
