/// <summary>
/// Ten inspector element kinds: containers, typed fields, a simple button, and a drop zone.
/// </summary>
public enum EInspectorComponentType 
{
    GROUP,
    ROW,
    FRAME,
    FLOAT_FIELD,
    INT_FIELD,
    STRING_FIELD,
    BOOL_FIELD,
    DROPDOWN_FIELD,
    SIMPLE_BUTTON,
    DROP_ZONE
}
