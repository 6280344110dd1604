/*
 * Serializable snapshot of a free column: ID, main segment, preset ID, parent ID and instance
 * params. CreateEntityInstance finds a column to reuse and passes itself to ScpFreeColumnFactory
 * to rebuild the entity.
 */
using System;
using UnityEngine;

[Serializable]
public class ScpFreeColumnKeyInfos : ScpSimpleColumnKeyInfos
{
    public ScpFreeColumnKeyInfos(int entityID, 
        Scp3DSegmentKeyInfos mainSegmentKeyInfos,
        int columnPresetID, int parentEntityID, ScpSimpleColumnInstanceParams instanceParams)
        : base(entityID, mainSegmentKeyInfos, columnPresetID, parentEntityID, instanceParams)
    {
    }

    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        // The given entity is offered for reuse only if it is a free column; any other type
        // becomes null.
        ScpFreeColumn existingColumn = FindExistingEntity(existingEntity as ScpFreeColumn);

        ScpFreeColumnFactoryParams factoryParams = new ScpFreeColumnFactoryParams(this, existingColumn);
        ScpFreeColumnFactory factory = new ScpFreeColumnFactory(factoryParams);

        return factory.CreateEntity();
    }
}
