/*
 * Builds a simple column entity on top of the generic MB entity factory. It copies the main
 * segment, column preset and instance params from the factory params onto the entity being
 * created. The segment is set first and the preset and instance params afterwards, with the base
 * setup in between.
 */
using UnityEngine;

public class ScpSimpleColumnFactory<TSimpleColumnType, TSimpleColumnFactoryParamsType, TSimpleColumnKeyInfosType>
    : ScpMBEntityFactory<TSimpleColumnType, TSimpleColumnFactoryParamsType, TSimpleColumnKeyInfosType>
        where TSimpleColumnType : ScpSimpleColumn
        where TSimpleColumnFactoryParamsType : ScpSimpleColumnFactoryParams<TSimpleColumnType, TSimpleColumnKeyInfosType>
        where TSimpleColumnKeyInfosType : ScpSimpleColumnKeyInfos
{
    public ScpSimpleColumnFactory(TSimpleColumnFactoryParamsType factoryParams) : base(factoryParams)
    {
    }

    #region Private Methods

    protected override bool AreFactoryParamsValid()
    {
        if (!base.AreFactoryParamsValid()) 
            return false;

        return true;
    }

    protected override void SetupEntityProperties()
    {
        // The segment goes onto the entity before the base setup runs, so that setup already sees
        // the column's main segment.
        createdEntity.SetMainSegment(factoryParams.GetMainSegment());
        base.SetupEntityProperties();

        createdEntity.SetColumnPreset(factoryParams.GetColumnPreset());
        createdEntity.SetInstanceParams(factoryParams.GetInstanceParams());
    }

    protected override void CleanExistingEntity()
    {
        base.CleanExistingEntity();
    }

    #endregion

}
