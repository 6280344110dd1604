using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The data that represents all the characteristics we need to create a LinkedColumn
/// </summary>
[System.Serializable]
public class LantavoLinkedColumnKeyInfos : LantavoEntityKeyInfos
{
    [SerializeField] protected int columnAEntityID;
    [SerializeField] protected int columnBEntityID;
    [SerializeField] protected int generationSeed;
    [SerializeField] protected ELinkedColumnPointState[] columnPointStates;

    /// <summary>
    /// Gets the EntityID of the first column that is used in the linked column generation
    /// </summary>
    /// <returns></returns>
    public int GetColumnAEntityID()
    {
        return columnAEntityID;
    }

    /// <summary>
    /// Gets the EntityID of the second column that is used in the linked column generation
    /// </summary>
    /// <returns></returns>
    public int GetColumnBEntityID()
    {
        return columnBEntityID;
    }

    /// <summary>
    /// Gets the generation seed of the linked column
    /// </summary>
    /// <returns></returns>
    public int GetGenerationSeed()
    {
        return generationSeed;
    }

    /// <summary>
    /// Gets the points states of the linked column
    /// </summary>
    /// <returns></returns>
    public ELinkedColumnPointState[] GetColumnPointStates()
    {
        return columnPointStates;
    }

    public override int GetInstanciatingPriority()
    {
        return 12;
    }

    /// <summary>
    /// The static constructor for this entity key infos
    /// </summary>
    /// <param name="entityID"></param>
    /// <returns></returns>
    public static LantavoLinkedColumnKeyInfos Create(int entityID, int columnAEntityID, int columnBEntityID, ELinkedColumnPointState[] columnPointStates, int generationSeed)
    {
        return new LantavoLinkedColumnKeyInfos(entityID, columnAEntityID, columnBEntityID, columnPointStates, generationSeed);
    }

    /// <summary>
    /// Initializes a new instance of the LantavoLinkedColumnKeyInfos class
    /// </summary>
    /// <param name="entityID"></param>
    public LantavoLinkedColumnKeyInfos(int entityID, int columnAEntityID, int columnBEntityID, ELinkedColumnPointState[] columnPointStates, int generationSeed) : base(entityID, -1, false)
    {
        this.columnAEntityID = columnAEntityID;
        this.columnBEntityID = columnBEntityID;
        this.columnPointStates = columnPointStates;
        this.generationSeed = generationSeed;
    }

    /// <summary>
    /// Initializes the default instance of the LantavoLinkedColumnKeyInfos class
    /// </summary>
    public LantavoLinkedColumnKeyInfos() : base(-1, -1, true)
    {

    }

    public override List<int> GetAllEntityIDs()
    {
        List<int> entityIDs = new List<int>();

        entityIDs.Add(this.columnAEntityID);
        entityIDs.Add(this.columnBEntityID);

        entityIDs.AddRange(base.GetAllEntityIDs());

        return entityIDs;
    }

    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        columnAEntityID = entityIDRedirectors.GetRedirectedID(columnAEntityID);
        columnBEntityID = entityIDRedirectors.GetRedirectedID(columnBEntityID);

        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }

    /// <summary>
    /// Creates the linked column with all its properties
    /// </summary>
    /// <returns></returns>
    public override ILantavoEntity CreateEntityInstance(ILantavoEntity existingEntity = null)
    {
        this.FindExistingEntity<LantavoLinkedColumn>(existingEntity as LantavoLinkedColumn);

        LantavoSimpleColumn columnA = LantavoEntityManager.GetEntity(this.columnAEntityID) as LantavoSimpleColumn;
        LantavoSimpleColumn columnB = LantavoEntityManager.GetEntity(this.columnBEntityID) as LantavoSimpleColumn;

        if (columnA == null || columnB == null)
        {
            return null;
        }

        List<LantavoEntityLinkPort> portsToLink = new List<LantavoEntityLinkPort>();
        portsToLink.Add(columnA.GetEntityLinksPort("simple_column_port"));
        portsToLink.Add(columnB.GetEntityLinksPort("simple_column_port"));

        return LantavoLinkedColumn.TryCreating(portsToLink, EEntityLinkType.LINKED_COLUMN, new string[0], this.entityID, true);
    }
}
