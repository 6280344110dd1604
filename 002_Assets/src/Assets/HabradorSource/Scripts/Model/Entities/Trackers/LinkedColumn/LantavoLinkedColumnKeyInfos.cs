using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The data that represents all the characteristics we need to create a LinkedColumn
/// </summary>
[System.Serializable]
public class ScpLinkedColumnKeyInfos : ScpEntityKeyInfos
{
    [SerializeField] protected int columnAEntityID;
    [SerializeField] protected int columnBEntityID;
    [SerializeField] protected int generationSeed;
    /// <summary>
    /// Holds four states in this order: column A point A, column A point B, column B point A,
    /// column B point B. This matches GetLinkedPointStates and SetLinkedPointStates.
    /// </summary>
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
        // The column entities referenced by ID must already exist when CreateEntityInstance runs,
        // or no linked column is created.
        return 12;
    }

    /// <summary>
    /// The static constructor for this entity key infos
    /// </summary>
    /// <param name="entityID"></param>
    /// <returns></returns>
    public static ScpLinkedColumnKeyInfos Create(int entityID, int columnAEntityID, int columnBEntityID, ELinkedColumnPointState[] columnPointStates, int generationSeed)
    {
        return new ScpLinkedColumnKeyInfos(entityID, columnAEntityID, columnBEntityID, columnPointStates, generationSeed);
    }

    /// <summary>
    /// Initializes a new instance of the ScpLinkedColumnKeyInfos class
    /// </summary>
    /// <param name="entityID"></param>
    public ScpLinkedColumnKeyInfos(int entityID, int columnAEntityID, int columnBEntityID, ELinkedColumnPointState[] columnPointStates, int generationSeed) : base(entityID, -1, false)
    {
        this.columnAEntityID = columnAEntityID;
        this.columnBEntityID = columnBEntityID;
        this.columnPointStates = columnPointStates;
        this.generationSeed = generationSeed;
    }

    /// <summary>
    /// Initializes the default instance of the ScpLinkedColumnKeyInfos class
    /// </summary>
    public ScpLinkedColumnKeyInfos() : base(-1, -1, true)
    {

    }

    public override List<int> GetAllEntityIDs()
    {
        List<int> entityIDs = new List<int>();

        // The column IDs come first, followed by the IDs the base class reports.
        entityIDs.Add(this.columnAEntityID);
        entityIDs.Add(this.columnBEntityID);

        entityIDs.AddRange(base.GetAllEntityIDs());

        return entityIDs;
    }

    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        // The column references are remapped together with this entity's own ID, so they keep
        // pointing at the matching columns.
        columnAEntityID = entityIDRedirectors.GetRedirectedID(columnAEntityID);
        columnBEntityID = entityIDRedirectors.GetRedirectedID(columnBEntityID);

        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }

    /// <summary>
    /// Creates the linked column with all its properties
    /// </summary>
    /// <returns></returns>
    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        this.FindExistingEntity<ScpLinkedColumn>(existingEntity as ScpLinkedColumn);

        ScpSimpleColumn columnA = ScpEntityManager.GetEntity(this.columnAEntityID) as ScpSimpleColumn;
        ScpSimpleColumn columnB = ScpEntityManager.GetEntity(this.columnBEntityID) as ScpSimpleColumn;

        // Returns null when either ID no longer resolves to a ScpSimpleColumn.
        if (columnA == null || columnB == null)
        {
            return null;
        }

        List<ScpEntityLinkPort> portsToLink = new List<ScpEntityLinkPort>();
        portsToLink.Add(columnA.GetEntityLinksPort("simple_column_port"));
        portsToLink.Add(columnB.GetEntityLinksPort("simple_column_port"));

        // TryCreating passes no existing instance, so this always builds a new linked column.
        ScpLinkedColumn linkedColumn = ScpLinkedColumn.TryCreating(portsToLink, EEntityLinkType.LINKED_COLUMN, new string[0], this.entityID, true);
        // A stored seed of -1 makes ChangeGenerationSeed draw a random seed in the range 0 to
        // 999999. Any other value is kept as it is.
        linkedColumn.ChangeGenerationSeed(this.generationSeed);
        return linkedColumn;
    }
}
