/// <summary>
/// PRESS_START is 0, so an unset step reads as the start of a press.
/// </summary>
public enum EInputPressStep
{
    PRESS_START, // Only triggers once at the beginning of the press
    PRESS_HOLD, // Triggers until the end of the press
    PRESS_END // Only triggers once at the end of the press
}
