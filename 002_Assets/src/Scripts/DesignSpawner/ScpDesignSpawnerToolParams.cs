/*
 * Serializable settings for design spawner tools: gizmo visuals, the parent entity that new
 * spawners and anchors are created under, and a registration flag. The empty constructor keeps the
 * flag's default of true.
 */
using System;

[Serializable]
public class ScpDesignSpawnerToolParams : ScpToolParams
{
    public ScpDesignSpawnerVisualParams designSpawnerVisualParams;
    public ScpMBEntity parentEntity;
    public bool shouldRegisterSpawners = true;

    public ScpDesignSpawnerToolParams(ScpDesignSpawnerVisualParams designSpawnerVisualParams, ScpMBEntity parentEntity, bool shouldRegisterSpawners)
    {
        this.designSpawnerVisualParams = designSpawnerVisualParams;
        this.parentEntity = parentEntity;
        this.shouldRegisterSpawners = shouldRegisterSpawners;
    }

    public ScpDesignSpawnerToolParams() { }
}
