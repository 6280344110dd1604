/// <summary>
/// Names five Unity lifecycle callbacks: the three update variants, Awake and Start.
/// </summary>
public enum EEventType
{
	UPDATE,
	FIXED_UPDATE,
	LATE_UPDATE,
	AWAKE,
	START
}
