/*
 * Tool parameters for the design item spawner tool; they pass everything to the base and report
 * DESIGN_ITEM_SPAWNER, the same tool name that ScpDesignItemSpawner returns.
 */
using System;
using UnityEngine;

[Serializable]
public class ScpDesignItemSpawnerToolParams : ScpDesignSpawnerToolParams
{
    public ScpDesignItemSpawnerToolParams(ScpDesignSpawnerVisualParams designSpawnerVisualParams,
        ScpMBEntity parentEntity,
        bool shouldRegisterSpawners) : base(designSpawnerVisualParams, parentEntity, shouldRegisterSpawners)
    {
    }

    public override EToolName GetToolName()
    {
        return EToolName.DESIGN_ITEM_SPAWNER;
    }
}
