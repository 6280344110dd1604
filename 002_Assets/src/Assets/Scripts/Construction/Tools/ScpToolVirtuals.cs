using System.Collections.Generic;

public partial class ScpTool
{
    //-------------- VIRTUALS --------------

    /// <summary>
    /// The params of this tool. Tools holding typed params return them; the base returns those registered
    /// in the tool manager for this tool name.
    /// </summary>
    public virtual ScpToolParams GetToolParams()
    {
        ScpToolParams toolParams = ScpToolManager.GetRef()?.GetToolParams(GetToolName());
        return toolParams ?? new ScpToolParams();
    }

    /// <summary>
    /// The kinds of library assets this tool uses (shown in the library while it is active).
    /// </summary>
    public virtual List<ELibraryAssetType> GetLibraryAssetTypes()
    {
        return new List<ELibraryAssetType>();
    }

    /// <summary>
    /// Builds the gizmo of an entity owned by this tool in the given mode. Tools whose entities have gizmos override it.
    /// </summary>
    public virtual void InitializeGizmoOfEntity(IScpEntity entity, EGizmoMode gizmoMode)
    {
    }
}
