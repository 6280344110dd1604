/// <summary>
/// Kinds of events; the live event bus is ScpEventHelpers with EEventType.
/// </summary>
public class ScpEvent
{
    public enum EventType
    {
        NONE
    }
}
