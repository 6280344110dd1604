/*
 * Serializable settings for the surface tool: the surface visual params, a parent entity and
 * whether created surface objects are registered. GetToolName reports SURFACE. The parameterless
 * constructor leaves registration at its default of true.
 */
using System;

/// <summary>
/// Parameters for <see cref="ScpSurfaceTool"/>.
/// </summary>
[Serializable]
public class ScpSurfaceObjectToolParams : ScpToolParams
{
    public ScpSurfaceObjectVisualParams surfaceObjectVisualParams;
    public ScpMBEntity parentEntity;
    /// <summary>
    /// Whether created objects should be registered
    /// </summary>
    public bool shouldRegisterSurfaceObjects = true;

    public ScpSurfaceObjectToolParams(ScpSurfaceObjectVisualParams surfaceObjectVisualParams, ScpMBEntity parentEntity, bool shouldRegisterSurfaceObjects)
    {
        this.surfaceObjectVisualParams = surfaceObjectVisualParams;
        this.parentEntity = parentEntity;
        this.shouldRegisterSurfaceObjects = shouldRegisterSurfaceObjects;
    }

    public ScpSurfaceObjectToolParams() { }

    public override EToolName GetToolName()
    {
        return EToolName.SURFACE;
    }
}
