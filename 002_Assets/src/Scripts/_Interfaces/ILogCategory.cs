/*
 * Requires implementers to expose a read-only string Value that names a log category.
 */
using ByteCobra.Logging;

public interface ILogCategory 
{
	public string Value { get; }
}
