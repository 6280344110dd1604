/// <summary>
/// Lists the design item library by returning it from GetLib.
/// </summary>
public class ScpDesignItemLibDisplayer : ScpLibDisplayer
{
    protected override ScpLib GetLib()
    {
        return ScpLibManager.GetLibOfType<ScpDesignItemLib>();
    }
}
