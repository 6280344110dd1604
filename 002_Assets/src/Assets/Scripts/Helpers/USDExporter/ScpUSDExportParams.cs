using System.IO;

/// <summary>
/// What the ScpUSDExporter writes and where: the exportable root, the folder of the export and the name of the .usda file in it.
/// </summary>
public class ScpUSDExportParams
{
    public enum EExportTargetPlatform
    {
        UNITY
    }

    private string fileFolder;
    private string fileName;
    private IExportable exportable;
    private EExportTargetPlatform targetPlatform;

    public ScpUSDExportParams(string fileFolder, string fileName, IExportable exportable, EExportTargetPlatform targetPlatform)
    {
        this.fileFolder = fileFolder;
        this.fileName = fileName;
        this.exportable = exportable;
        this.targetPlatform = targetPlatform;
    }

    public string GetFileFolder()
    {
        return fileFolder;
    }

    public string GetFilePath()
    {
        return Path.Combine(fileFolder, fileName);
    }

    public IExportable GetExportable()
    {
        return exportable;
    }
}
