using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LantavoSimpleColumnKeyInfos : LantavoEntityKeyInfos
{
    #region  Properties

    [SerializeField]
    protected Lantavo3DSegmentKeyInfos mainSegmentKeyInfos;
    public Lantavo3DSegmentKeyInfos GetMainSegmentKeyInfos()
    {
        return mainSegmentKeyInfos;
    } public void SetMainSegmentKeyInfos(Lantavo3DSegmentKeyInfos mainSegmentKeyInfos)
    {
        this.mainSegmentKeyInfos = mainSegmentKeyInfos;
    }

    [SerializeField]
    protected int columnPresetID;
    public int GetColumnPresetID()
    {
        return columnPresetID;
    }
    public void SetColumnPresetID(int columnPresetID)
    {
        this.columnPresetID = columnPresetID;
    }

    [SerializeField]
    protected LantavoSimpleColumnInstanceParams instanceParams;
    public LantavoSimpleColumnInstanceParams GetInstanceParams()
    {
        return instanceParams;
    }

    public void SetInstanceParams(LantavoSimpleColumnInstanceParams instanceParams)
    {
        this.instanceParams = instanceParams;
    }

    #endregion

    public LantavoSimpleColumnKeyInfos(int entityID, Lantavo3DSegmentKeyInfos mainSegmentKeyInfos, int columnPresetID, int parentEntityID, LantavoSimpleColumnInstanceParams instanceParams)
        : base(entityID, parentEntityID)
    {
        this.mainSegmentKeyInfos = mainSegmentKeyInfos;
        this.columnPresetID = columnPresetID;
        this.instanceParams = instanceParams;
    }

    #region Key Infos Methods

    public override List<int> GetAllEntityIDs()
    {
        List<int> result = new();

        result.AddRange(mainSegmentKeyInfos.GetAllEntityIDs());
        result.AddRange(base.GetAllEntityIDs());

        return result;
    }

    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        mainSegmentKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }
    #endregion

    #region Factory Methods

    public override ILantavoEntity CreateEntityInstance(ILantavoEntity existingEntity = null)
    {
        LantavoSimpleColumn existingSimpleColumn = FindExistingEntity<LantavoSimpleColumn>(existingEntity as LantavoSimpleColumn);

        LantavoSimpleColumnFactoryParams<LantavoSimpleColumn, LantavoSimpleColumnKeyInfos > simpleColumnFactoryParams = 
            new LantavoSimpleColumnFactoryParams<LantavoSimpleColumn, LantavoSimpleColumnKeyInfos >(this, existingSimpleColumn);

        ILantavoEntity result = new LantavoSimpleColumnFactory<LantavoSimpleColumn, LantavoSimpleColumnFactoryParams<LantavoSimpleColumn, LantavoSimpleColumnKeyInfos >, LantavoSimpleColumnKeyInfos >
            (simpleColumnFactoryParams).CreateEntity();
        return result;
    }

    #endregion
}
