using System;

[Serializable]
public class LantavoSimpleColumnFactoryParams<TSimpleColumnType, TSimpleColumnKeyInfosType> : LantavoMBEntityFactoryParams<TSimpleColumnType, TSimpleColumnKeyInfosType>
    where TSimpleColumnType : LantavoSimpleColumn
    where TSimpleColumnKeyInfosType : LantavoSimpleColumnKeyInfos
{
    #region Properties

    public LantavoSimpleColumnPreset columnPreset { private get; set; }
    public virtual LantavoSimpleColumnPreset GetColumnPreset()
    {
        return columnPreset;
    }

    public LantavoOptional3DSegment mainSegment { private get; set; } = new LantavoOptional3DSegment();
    public virtual Lantavo3DSegment GetMainSegment()
    {
        return mainSegment.segment;
    }

    public LantavoSimpleColumnInstanceParams instanceParams { private get; set; } = new LantavoSimpleColumnInstanceParams();
    public virtual LantavoSimpleColumnInstanceParams GetInstanceParams()
    {
        return instanceParams;
    }

    #endregion

    #region  Constructors && Destructors

    public LantavoSimpleColumnFactoryParams() : base()
    {
    }

    public LantavoSimpleColumnFactoryParams(TSimpleColumnKeyInfosType keyInfos, TSimpleColumnType existingSimpleColumn)
        : base(keyInfos, existingSimpleColumn)
    {
        LantavoSimpleColumnPresetLib simpleColumnPresetLib = LantavoLibManager.GetLibOfType<LantavoSimpleColumnPresetLib>();
        columnPreset = simpleColumnPresetLib.GetLibElementByID(keyInfos.GetColumnPresetID()) as LantavoSimpleColumnPreset;

        Lantavo3DSegment existingSegment = existingSimpleColumn != null ? existingSimpleColumn.GetMainSegment() : null;
        mainSegment = new LantavoOptional3DSegment(keyInfos.GetMainSegmentKeyInfos(), existingSegment);

        instanceParams = keyInfos.GetInstanceParams();
    }

    #endregion

    public override void AssertCompareToEntity(TSimpleColumnType entity)
    {
        base.AssertCompareToEntity(entity);
    }
}
