/// <summary>
/// Configuration passed to ScpWallTool through SetProperties; it carries the visual params for wall
/// gizmos and reports the WALL tool name.
/// </summary>
[System.Serializable]
public class ScpWallToolParams : ScpToolParams
{
    public ScpWallVisualParams wallVisualParams;

    public ScpWallToolParams(ScpWallVisualParams wallVisualParams)
    {
        this.wallVisualParams = wallVisualParams;
    }
    public ScpWallToolParams()
    {
    }
    public override EToolName GetToolName()
    {
        return EToolName.WALL;
    }
}
