/// <summary>
/// Three hierarchy scopes: everything, the level, or the composite editor.
/// </summary>
public enum EHierarchyType
{
    ALL,
    LEVEL,
    COMPOSITE_EDITOR
}
