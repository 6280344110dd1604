using Cobra.Logging;

public interface ILogCategory 
{
	public string Value { get; }
}
