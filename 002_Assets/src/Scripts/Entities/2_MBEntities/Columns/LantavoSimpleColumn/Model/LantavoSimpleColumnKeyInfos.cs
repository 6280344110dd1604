/*
 * Serializable saved description of a simple column: the main segment's key infos, the column
 * preset ID and the instance params. It reports and remaps the entity IDs it refers to, covering
 * both its own and those inside the segment key infos. It can rebuild the column entity, reusing
 * an existing instance when one is found. Rebuilding goes through ScpSimpleColumnFactoryParams,
 * whose constructor resolves the preset and segment, and then through ScpSimpleColumnFactory,
 * which creates and sets up the entity.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScpSimpleColumnKeyInfos : ScpEntityKeyInfos
{
    #region  Properties

    [SerializeField]
    protected Scp3DSegmentKeyInfos mainSegmentKeyInfos;
    public Scp3DSegmentKeyInfos GetMainSegmentKeyInfos()
    {
        return mainSegmentKeyInfos;
    } public void SetMainSegmentKeyInfos(Scp3DSegmentKeyInfos mainSegmentKeyInfos)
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
    protected ScpSimpleColumnInstanceParams instanceParams;
    public ScpSimpleColumnInstanceParams GetInstanceParams()
    {
        return instanceParams;
    }

    public void SetInstanceParams(ScpSimpleColumnInstanceParams instanceParams)
    {
        this.instanceParams = instanceParams;
    }

    #endregion

    public ScpSimpleColumnKeyInfos(int entityID, Scp3DSegmentKeyInfos mainSegmentKeyInfos, int columnPresetID, int parentEntityID, ScpSimpleColumnInstanceParams instanceParams)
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

        // The segment's IDs come first, followed by the base's. No duplicates are removed, so an
        // ID referenced in both places appears twice.
        result.AddRange(mainSegmentKeyInfos.GetAllEntityIDs());
        result.AddRange(base.GetAllEntityIDs());

        return result;
    }

    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        // The segment key infos are remapped together with the base IDs, so the column and its
        // segment keep pointing at each other after redirection.
        mainSegmentKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }
    #endregion

    #region Factory Methods

    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        // An existing entity that is not a ScpSimpleColumn becomes null through the `as` cast
        // before the lookup.
        ScpSimpleColumn existingSimpleColumn = FindExistingEntity<ScpSimpleColumn>(existingEntity as ScpSimpleColumn);

        ScpSimpleColumnFactoryParams<ScpSimpleColumn, ScpSimpleColumnKeyInfos > simpleColumnFactoryParams = 
            new ScpSimpleColumnFactoryParams<ScpSimpleColumn, ScpSimpleColumnKeyInfos >(this, existingSimpleColumn);

        return new ScpSimpleColumnFactory<ScpSimpleColumn, ScpSimpleColumnFactoryParams<ScpSimpleColumn, ScpSimpleColumnKeyInfos >, ScpSimpleColumnKeyInfos >
            (simpleColumnFactoryParams).CreateEntity();
    }

    #endregion
}
