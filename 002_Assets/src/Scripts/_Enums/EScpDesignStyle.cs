/// <summary>
/// Design styles, with NONE as the zero default, followed by low-poly and realistic.
/// </summary>
public enum EScpDesignStyle 
{
    NONE,
    LOWPOLY,
    REALISTIC
}
