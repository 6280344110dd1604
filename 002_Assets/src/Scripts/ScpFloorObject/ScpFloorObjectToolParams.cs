/*
 * Serializable settings for the floor tool: the floor visual parameters and a flag for registering
 * created floors. GetToolName reports FLOOR.
 */
using System;
using UnityEngine;

[Serializable]
public class ScpFloorObjectToolParams : ScpToolParams
{
    public ScpFloorObjectVisualParams floorObjectVisualParams;
    public bool shouldRegisterFloorObjects = true;

    // Constructor

    public ScpFloorObjectToolParams(ScpFloorObjectVisualParams floorObjectVisualParams, bool shouldRegisterFloorObjects)
    {
        this.floorObjectVisualParams = floorObjectVisualParams;
        this.shouldRegisterFloorObjects = shouldRegisterFloorObjects;
    }

    /// <summary>
    /// This constructor leaves the visual parameters null and the flag true.
    /// </summary>
    public ScpFloorObjectToolParams() {}

    // Override

    public override EToolName GetToolName()
    {
        return EToolName.FLOOR;
    }
}
