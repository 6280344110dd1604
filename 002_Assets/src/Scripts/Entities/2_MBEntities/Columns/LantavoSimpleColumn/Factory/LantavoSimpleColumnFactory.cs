using UnityEngine;

public class LantavoSimpleColumnFactory<TSimpleColumnType, TSimpleColumnFactoryParamsType, TSimpleColumnKeyInfosType>
    : LantavoMBEntityFactory<TSimpleColumnType, TSimpleColumnFactoryParamsType, TSimpleColumnKeyInfosType>
        where TSimpleColumnType : LantavoSimpleColumn
        where TSimpleColumnFactoryParamsType : LantavoSimpleColumnFactoryParams<TSimpleColumnType, TSimpleColumnKeyInfosType>
        where TSimpleColumnKeyInfosType : LantavoSimpleColumnKeyInfos
{
    public LantavoSimpleColumnFactory(TSimpleColumnFactoryParamsType factoryParams) : base(factoryParams)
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
