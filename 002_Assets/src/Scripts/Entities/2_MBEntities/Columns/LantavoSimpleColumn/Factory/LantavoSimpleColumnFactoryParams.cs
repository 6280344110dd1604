/*
 * Carries the data needed to build or rebuild a simple column: a preset, an optional 3D segment
 * and per-instance params. Values are set through the public setters and read back only through
 * the virtual Get methods, which subclasses can override. The keyed constructor fills all three
 * values from saved key infos. It reuses the existing column's segment when one is supplied.
 */
using System;

[Serializable]
public class ScpSimpleColumnFactoryParams<TSimpleColumnType, TSimpleColumnKeyInfosType> : ScpMBEntityFactoryParams<TSimpleColumnType, TSimpleColumnKeyInfosType>
    where TSimpleColumnType : ScpSimpleColumn
    where TSimpleColumnKeyInfosType : ScpSimpleColumnKeyInfos
{
    #region Properties

    public ScpSimpleColumnPreset columnPreset { private get; set; }
    public virtual ScpSimpleColumnPreset GetColumnPreset()
    {
        return columnPreset;
    }

    /// <summary>
    /// The parameterless constructor leaves columnPreset null, while the segment and instance
    /// params start as new default objects.
    /// </summary>
    public ScpOptional3DSegment mainSegment { private get; set; } = new ScpOptional3DSegment();
    public virtual Scp3DSegment GetMainSegment()
    {
        return mainSegment.segment;
    }

    public ScpSimpleColumnInstanceParams instanceParams { private get; set; } = new ScpSimpleColumnInstanceParams();
    public virtual ScpSimpleColumnInstanceParams GetInstanceParams()
    {
        return instanceParams;
    }

    #endregion

    #region  Constructors && Destructors

    public ScpSimpleColumnFactoryParams() : base()
    {
    }

    public ScpSimpleColumnFactoryParams(TSimpleColumnKeyInfosType keyInfos, TSimpleColumnType existingSimpleColumn)
        : base(keyInfos, existingSimpleColumn)
    {
        ScpSimpleColumnPresetLib simpleColumnPresetLib = ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>();
        // The preset is looked up by ID in the preset library. The `as` cast gives null when the
        // element found is not a ScpSimpleColumnPreset.
        columnPreset = simpleColumnPresetLib.GetLibElementByID(keyInfos.GetColumnPresetID()) as ScpSimpleColumnPreset;

        // With no existing column, the optional segment is built from the key infos alone.
        Scp3DSegment existingSegment = existingSimpleColumn != null ? existingSimpleColumn.GetMainSegment() : null;
        mainSegment = new ScpOptional3DSegment(keyInfos.GetMainSegmentKeyInfos(), existingSegment);

        // The same instance params object as the key infos is stored here, not a copy, so later
        // edits to either one show in both.
        instanceParams = keyInfos.GetInstanceParams();
    }

    #endregion

    public override void AssertCompareToEntity(TSimpleColumnType entity)
    {
        base.AssertCompareToEntity(entity);
    }
}
