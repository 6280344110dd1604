/*
 * A serializable snapshot of a chained column that keeps the preset, both columns and the entity
 * itself as IDs instead of references. GetKeyInfos on the entity fills it through Create.
 * CreateEntityInstance resolves the IDs through the entity manager and the simple-column preset
 * library, then hands everything to ScpChainedColumn.Create, reusing an existing chained column
 * when one is found.
 */
using UnityEngine;

[System.Serializable]
public class ScpChainedColumnKeyInfos : ScpLinkedColumnKeyInfos
{
    [SerializeField]
    protected int subColumnsPresetID;
    [SerializeField]
    protected EChainedColumnSpreadingMode spreadingMode;
    [SerializeField]
    protected EChainedColumnSpacingMode spacingMode;
    [SerializeField]
    protected float spacingValue;
    [SerializeField]
    protected bool shouldAdaptSpace;
    [SerializeField]
    protected ScpSimpleColumnInstanceParams subColumnInstanceParams;



    public int GetSubColumnsPresetID()
    {
        return subColumnsPresetID;
    }

    public EChainedColumnSpreadingMode GetSpreadingMode()
    {
        return spreadingMode;
    }

    public EChainedColumnSpacingMode GetSpacingMode()
    {
        return spacingMode;
    }

    public float GetSpacingValue()
    {
        return spacingValue;
    }

    public bool ShouldAdaptSpace()
    {
        return shouldAdaptSpace;
    }

    public ScpSimpleColumnInstanceParams GetSubColumnInstanceParams()
    {
        return subColumnInstanceParams;
    }




    // create

    public static ScpChainedColumnKeyInfos Create(int entityID, int columnAEntityID, int columnBEntityID, ELinkedColumnPointState[] columnPointStates,
        int subColumnsPresetID, EChainedColumnSpreadingMode spreadingMode, EChainedColumnSpacingMode spacingMode, float spacingValue, bool shouldAdaptSpace, int generationSeed, ScpSimpleColumnInstanceParams subColumnInstanceParams)
    {
        return new ScpChainedColumnKeyInfos(entityID, columnAEntityID, columnBEntityID, columnPointStates, subColumnsPresetID, spreadingMode, spacingMode, spacingValue, shouldAdaptSpace, generationSeed, subColumnInstanceParams);
    }

    /// <summary>
    /// The entity ID, column IDs, point states and seed go to the base constructor; only the
    /// chained settings are stored here.
    /// </summary>
    public ScpChainedColumnKeyInfos(int entityID, int columnAEntityID, int columnBEntityID, ELinkedColumnPointState[] columnPointStates,
        int subColumnsPresetID, EChainedColumnSpreadingMode spreadingMode, EChainedColumnSpacingMode spacingMode, float spacingValue, bool shouldAdaptSpace, int generationSeed, ScpSimpleColumnInstanceParams subColumnInstanceParams) : base(entityID, columnAEntityID, columnBEntityID, columnPointStates, generationSeed)
    {
        this.subColumnsPresetID = subColumnsPresetID;
        this.spreadingMode = spreadingMode;
        this.spacingMode = spacingMode;
        this.spacingValue = spacingValue;
        this.shouldAdaptSpace = shouldAdaptSpace;
        this.subColumnInstanceParams = subColumnInstanceParams;
    }

    /// <summary>
    /// Leaves every field here at its type default.
    /// </summary>
    public ScpChainedColumnKeyInfos()
    {

    }


    /// <summary>
    /// The rebuilt entity keeps the stored entity ID and is registered. A column stored under an
    /// entity of another type comes back null from the as-cast. A missing preset library gives a
    /// null preset through the ?. operator.
    /// </summary>
    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        // get chained column
        ScpChainedColumn existingColumn = null;
        // Picks the entity to rebuild: the given one if it is a chained column, otherwise the
        // entity registered under the stored ID unless that ID is -1. Both lookups are skipped
        // when isKeyInfoNull is set, so Create makes a new instance.
        if (!this.isKeyInfoNull && existingEntity != null && existingEntity is ScpChainedColumn)
        {
            existingColumn = existingEntity as ScpChainedColumn;
        }
        else if(!this.isKeyInfoNull && this.entityID != -1)
        {
            existingColumn = ScpEntityManager.GetEntity(this.entityID) as ScpChainedColumn;
        }


        // get column A
        ScpSimpleColumn columnA = ScpEntityManager.GetEntity(columnAEntityID) as ScpSimpleColumn;

        // get column B
        ScpSimpleColumn columnB = ScpEntityManager.GetEntity(columnBEntityID) as ScpSimpleColumn;


        // get preset
        ScpSimpleColumnPreset columnsPreset = ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>()?.GetLibElementByID(subColumnsPresetID) as ScpSimpleColumnPreset;


        // create chained column
        return ScpChainedColumn.Create(existingColumn, columnA, columnB, columnsPreset, this.spreadingMode, this.spacingMode, this.spacingValue, this.shouldAdaptSpace, this.generationSeed, this.subColumnInstanceParams, this.GetEntityID(), true, this.columnPointStates);
    }
}
