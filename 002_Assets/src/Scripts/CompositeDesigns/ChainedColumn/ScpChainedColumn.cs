/*
 * Fills the span between two simple columns, A and B, with a row of sub-columns whose ends sit at
 * matching distances along A's and B's main segments. Create or SetProperties store the layout
 * settings and start an empty sub-column list. Initialize and both modification callbacks then run
 * UpdateSubColumns, which computes the count and spacing, grows or shrinks the list, places each
 * sub-column's two end points and resets their seeds. Sub-columns belong to this entity: they are
 * deleted when trimmed and when it is deleted.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScpChainedColumn : ScpLinkedColumn
{
    #region VARIABLES

    /// <summary>
    /// Sub-columns in order along the columns; index i matches index i of both distance lists.
    /// SetProperties replaces it with an empty list, so it is null before that call.
    /// </summary>
    protected List<ScpSimpleColumn> subColumns;


    [SerializeField]
    protected ScpSimpleColumnPreset subColumnsPreset;
    [SerializeField]
    protected EChainedColumnSpreadingMode spreadingMode;
    [SerializeField]
    protected EChainedColumnSpacingMode spacingMode;
    /// <summary>
    /// Its meaning depends on spreadingMode: the sub-column count (truncated to an int) for
    /// FIXED_NB, the distance between sub-columns for FIXED_SPACE. FILL_BY_WIDTH ignores it.
    /// </summary>
    [SerializeField]
    protected float spacingValue;
    /// <summary>
    /// When true, positions are stretched so the last sub-column lands on the end of A, or one
    /// spacing before it in SPACE_AROUND.
    /// </summary>
    [SerializeField]
    protected bool shouldAdaptSpace;
    [SerializeField]
    protected ScpSimpleColumnInstanceParams subColumnInstanceParams;
    

    // computed properties
    private List<float> subColumnsPosAlongColumnA;
    /// <summary>
    /// Both lists hold distances from the start of each column's main segment. They are computed
    /// from A's length only and filled with identical values.
    /// </summary>
    private List<float> subColumnsPosAlongColumnB;

    #endregion




    #region GET/SET


    public ScpSimpleColumnPreset GetSubColumnsPreset()
    {
        return subColumnsPreset;
    }
    /// <summary>
    /// Pushes the new preset into every existing sub-column at once; sub-columns created later
    /// receive it in CreateSubColumn.
    /// </summary>
    public void SetSubColumnsPreset(ScpSimpleColumnPreset subColumnsPreset)
    {
        this.subColumnsPreset = subColumnsPreset;

        foreach (ScpSimpleColumn subColumn in this.subColumns)
        {
            subColumn.SetColumnPreset(this.subColumnsPreset);
        }
        this.InstantModify();
    }

    public EChainedColumnSpreadingMode GetSpreadingMode()
    {
        return spreadingMode;
    }
    /// <summary>
    /// Like the setters below, it only stores the value and leaves the relayout to the inherited
    /// InstantModify.
    /// </summary>
    public void SetSpreadingMode(EChainedColumnSpreadingMode spreadingMode)
    {
        this.spreadingMode = spreadingMode;
        this.InstantModify();
    }

    public EChainedColumnSpacingMode GetSpacingMode()
    {
        return spacingMode;
    }
    public void SetSpacingMode(EChainedColumnSpacingMode spacingMode)
    {
        this.spacingMode = spacingMode;
        this.InstantModify();
    }

    public float GetSpacingValue()
    {
        return spacingValue;
    }
    public void SetSpacingValue(float spacingValue)
    {
        this.spacingValue = spacingValue;
        this.InstantModify();
    }

    public bool ShouldAdaptSpace()
    {
        return shouldAdaptSpace;
    }
    public void SetShouldAdaptSpace(bool shouldAdaptSpace)
    {
        this.shouldAdaptSpace = shouldAdaptSpace;
        this.InstantModify();
    }

    public ScpSimpleColumnInstanceParams GetSubColumnInstanceParams()
    {
        return subColumnInstanceParams;
    }
    public void SetSubColumnInstanceParams(ScpSimpleColumnInstanceParams subColumnInstanceParams)
    {
        this.subColumnInstanceParams = subColumnInstanceParams;
        this.InstantModify();
    }




    /// <summary>
    /// Returns the live list; adding or removing entries breaks its index alignment with the
    /// distance lists.
    /// </summary>
    public List<ScpSimpleColumn> GetSubColumns()
    {
        return subColumns;
    }

    public List<float> GetSubColumnsPosAlongColumnA()
    {
        return subColumnsPosAlongColumnA;
    }

    public List<float> GetSubColumnsPosAlongColumnB()
    {
        return subColumnsPosAlongColumnB;
    }


    #endregion




    #region BASIC



    // tool type
    public override EToolName GetToolName()
    {
        return EToolName.CHAINED_COLUMN;
    }



    // create

    public static ScpChainedColumn CreateEmpty(IScpEntity columnsParentEntity, ScpMBEntity worldPointOriginTransformEntity)
    {
        ScpSimpleColumn newColumnA = ScpSimpleColumn.CreateEmpty(columnsParentEntity, worldPointOriginTransformEntity);
        ScpSimpleColumn newColumnB = ScpSimpleColumn.CreateEmpty(columnsParentEntity, worldPointOriginTransformEntity);
        // FIXED_NB with spacingValue 1.0 gives one sub-column, and SPACE_AROUND places it at half
        // of A's length (spacing L/2, start L/2).
        return ScpChainedColumn.Create(null, newColumnA, newColumnB, null, EChainedColumnSpreadingMode.FIXED_NB, EChainedColumnSpacingMode.SPACE_AROUND, 1.0f, false, -1, null);
    }

    public static ScpChainedColumn Create(ScpChainedColumn existingChainedColumn, ScpSimpleColumn columnA, ScpSimpleColumn columnB, ScpSimpleColumnPreset subColumnsPreset, EChainedColumnSpreadingMode spreadingMode, EChainedColumnSpacingMode spacingMode, float spacingValue, bool shouldAdaptSpace, int generationSeed, ScpSimpleColumnInstanceParams subColumnInstanceParams, int newEntityID = -1, bool shouldRegisterEntity = true, ELinkedColumnPointState[] pointStates = null)
    {
        // A passed instance is reconfigured in place; SetProperties gives it a fresh empty
        // sub-column list before Initialize rebuilds.
        if (existingChainedColumn == null)
            existingChainedColumn = new ScpChainedColumn();

        // The ID is set before SetProperties so that the default name, which embeds the ID, uses
        // the new value.
        existingChainedColumn.SetEntityID(newEntityID);
        existingChainedColumn.SetShouldRegisterEntity(shouldRegisterEntity);
        existingChainedColumn.SetProperties(columnA, columnB, pointStates, subColumnsPreset, spreadingMode, spacingMode, spacingValue, shouldAdaptSpace, generationSeed, subColumnInstanceParams);

        // Must follow SetProperties, because UpdateSubColumns reads the columns and layout
        // settings stored there.
        existingChainedColumn.Initialize();

        return existingChainedColumn;
    }




    // set params

    public void SetProperties(ScpSimpleColumn columnA, ScpSimpleColumn columnB, ELinkedColumnPointState[] pointStates, ScpSimpleColumnPreset subColumnsPreset, EChainedColumnSpreadingMode spreadingMode, EChainedColumnSpacingMode spacingMode, float spacingValue, bool shouldAdaptSpace, int generationSeed, ScpSimpleColumnInstanceParams subColumnInstanceParams, string newEntityName = "")
    {
        if (newEntityName == "")
            newEntityName = this.GetDefaultEntityName();

        // Links this entity to each column's COLUMN_PORT port as a LINKED_COLUMN link.
        SetProperties(new List<ScpEntityLinkPort> { columnA.GetEntityLinksPort(ScpSimpleColumn.COLUMN_PORT), columnB.GetEntityLinksPort(ScpSimpleColumn.COLUMN_PORT) }, EEntityLinkType.LINKED_COLUMN, new string[0], newEntityName);
        // Without point states, the link keeps whatever states SetProperties gave it.
        if (pointStates != null)
            SetLinkedPointStates(pointStates);
        this.generationSeed = generationSeed;
        this.subColumnsPreset = subColumnsPreset;
        this.spreadingMode = spreadingMode;
        this.spacingMode = spacingMode;
        this.spacingValue = spacingValue;
        this.shouldAdaptSpace = shouldAdaptSpace;
        this.subColumnInstanceParams = subColumnInstanceParams;

        this.subColumns = new List<ScpSimpleColumn>();
    }

    // initialize current selection information
    public override void Initialize()
    {
        base.Initialize();

        // Runs after the base setup so the layout can read A's main segment.
        UpdateSubColumns();
    }



    /// <summary>
    /// Sub-columns are deleted before the base entity; null entries are skipped.
    /// </summary>
    public override void Delete()
    {
        // delete columns
        foreach (ScpSimpleColumn subColumn in this.subColumns)
            subColumn?.Delete();

        base.Delete();
    }




    // bounds handling

    public void UpdateSubColumns()
    {
        // Order matters: the distance step also resizes the sub-column list, positioning indexes
        // into both, and seeds are reset last on the final set.
        UpdatePosAlongColumnsList();
        UpdateSubColumnsPositions();
        UpdateColumnsGenerationSeed();
    }

    private void UpdatePosAlongColumnsList()
    {
        // sub column count
        int subColumnCount = GetSubColumnCount();
        // Resizing here keeps subColumns.Count equal to the number of distances built below.
        UpdateSubColumnNb(subColumnCount);

        // sub column spacing
        float subColumnSpacing = GetSubColumnSpacing();

        // first distance
        float startPos = GetStartDistance(subColumnSpacing);


        // local positions along column a and column b
        this.subColumnsPosAlongColumnA = new List<float>();
        this.subColumnsPosAlongColumnB = new List<float>();

        // build pos along new spaced columns list
        for (int i = 0; i < subColumnCount; i++)
        {
            // pos
            float subColumnPosAlongColumnA = startPos + i * subColumnSpacing;
            // B reuses A's distance, so sub-columns stop where A's length ends even if B is
            // longer.
            float subColumnPosAlongColumnB = startPos + i * subColumnSpacing;


            // add to list
            this.subColumnsPosAlongColumnA.Add(subColumnPosAlongColumnA);
            this.subColumnsPosAlongColumnB.Add(subColumnPosAlongColumnB);
        }

        // Stretching only applies after all base positions exist, since it is driven by the last
        // one.
        if (this.shouldAdaptSpace)
            AdaptSpaceInPosAlongColumnsList(subColumnSpacing);
    }


    /// <summary>
    /// FIXED_SPACE returns spacingValue directly. With length 10 and 4 sub-columns, SPACE_AROUND
    /// gives 10/5 = 2 and SPACE_BETWEEN gives 10/3. The Max keeps a single sub-column from dividing
    /// by zero (spacing 10, one position at 0). Any other spacing mode yields 0.
    /// </summary>
    private float GetSubColumnSpacing()
    {
        // direct sub column spacing
        if (this.spreadingMode == EChainedColumnSpreadingMode.FIXED_SPACE)
            return this.spacingValue;


        float totalLength = this._columnA.GetMainSegment().GetLength();
        int subColumnCount = GetSubColumnCount();

        // space in between and around
        float subColumnSpacing = 0;

        if (this.spacingMode == EChainedColumnSpacingMode.SPACE_AROUND)
        {
            subColumnSpacing = totalLength / (subColumnCount + 1);
        }
        else if (this.spacingMode == EChainedColumnSpacingMode.SPACE_BETWEEN)
        {
            subColumnSpacing = totalLength / Mathf.Max(subColumnCount - 1, 1);
        }

        return subColumnSpacing;
    }

    // first distance
    private float GetStartDistance(float subColumnSpacing)
    {
        // SPACE_AROUND leaves one spacing before the first sub-column: 2, 4, 6, 8 for length 10.
        // SPACE_BETWEEN starts at 0.
        if (this.spacingMode == EChainedColumnSpacingMode.SPACE_AROUND)
        {
            return subColumnSpacing;
        }

        return 0.0f;
    }


    /// <summary>
    /// With length 10 and spacingValue 3 in FIXED_SPACE, floor(3.33) = 3 becomes 2 for SPACE_AROUND
    /// (positions 3, 6) and 4 for SPACE_BETWEEN (0, 3, 6, 9). FILL_BY_WIDTH with a largest preset
    /// dimension of 2.5 gives 4. An unmatched mode returns 0.
    /// </summary>
    private int GetSubColumnCount()
    {
        // get total length
        float totalLength = this._columnA.GetMainSegment().GetLength();
        int subColumnCount = 0;

        // fixed number of columns
        if (this.spreadingMode == EChainedColumnSpreadingMode.FIXED_NB)
        {
            subColumnCount = (int)spacingValue;
        }

        // fixed space between columns
        else if (this.spreadingMode == EChainedColumnSpreadingMode.FIXED_SPACE)
        {
            subColumnCount = Mathf.FloorToInt(totalLength / spacingValue);

            // decrement if SPACE_AROUND
            subColumnCount += this.spacingMode == EChainedColumnSpacingMode.SPACE_AROUND ? -1 : +1;
        }

        // fill in case of fixed width
        else if (this.spreadingMode == EChainedColumnSpreadingMode.FILL_BY_WIDTH)
        {
            // compute new possible column length
            Vector2 max = this.subColumnsPreset.GetMaxDimensions();
            float maxDim = Mathf.Max(max.x, max.y);

            // get sub column count
            subColumnCount = Mathf.FloorToInt(totalLength / maxDim);
        }

        return subColumnCount;
    }


    /// <summary>
    /// Scales every position by total / (last position, plus spacing in SPACE_AROUND). FIXED_SPACE
    /// with length 10, spacing 3 and SPACE_BETWEEN gives 0, 3, 6, 9; the leftover 1 gives ratio
    /// 10/9, so the positions become 0, 3.33, 6.67, 10. With SPACE_AROUND, 3 and 6 leave 10-6-3 =
    /// 1, which gives 3.33 and 6.67 with a matching trailing gap.
    /// </summary>
    private void AdaptSpaceInPosAlongColumnsList(float subColumnSpacing)
    {
        // With no sub-columns there is no last position to measure from.
        if (subColumnsPosAlongColumnA.Count == 0)
            return;


        // total length
        float totalColumnLength = this._columnA.GetMainSegment().GetLength();

        // searched lentgh
        float searchedLength = totalColumnLength - this.subColumnsPosAlongColumnA[this.subColumnsPosAlongColumnA.Count - 1];

        // decrement if not space between
        if (this.spacingMode == EChainedColumnSpacingMode.SPACE_AROUND)
            searchedLength -= subColumnSpacing;


        // cancel if null
        if (searchedLength <= 0)
            return;

        // else adapt space
        float newToOldSpacingRatio = totalColumnLength / (totalColumnLength - searchedLength);

        for (int i = 0; i < subColumnsPosAlongColumnA.Count; i++)
        {
            this.subColumnsPosAlongColumnA[i] *= newToOldSpacingRatio;
            this.subColumnsPosAlongColumnB[i] *= newToOldSpacingRatio;
        }
    }

    /// <summary>
    /// Trims from the end, deleting each removed sub-column, then creates new ones until the count
    /// matches. A negative target empties the list, and the guard stops the trimming there.
    /// </summary>
    private void UpdateSubColumnNb(int desiredSubColumnNb)
    {
        while (this.subColumns.Count > desiredSubColumnNb)
        {
            if (this.subColumns.Count <= 0)
                break;

            ScpSimpleColumn toDelete = this.subColumns[this.subColumns.Count - 1];
            this.subColumns.RemoveAt(this.subColumns.Count - 1);
            toDelete?.Delete();
        }

        while (this.subColumns.Count < desiredSubColumnNb)
        {
            CreateSubColumn();
        }
    }



    // generation

    private void CreateSubColumn()
    {
        // create column delimitation points from A and B columns
        ScpWorldPoint columnDelAPoint = ScpWorldPoint.CreateWorld(null, Vector3.zero, this._columnA, this, -1, false);
        // Both end points start at the origin, attached to A and B; UpdateSubColumnsPositions
        // moves them once the count update finishes.
        ScpWorldPoint columnDelBPoint = ScpWorldPoint.CreateWorld(null, Vector3.zero, this._columnB, this, -1, false);

        // create dummy segment
        Scp3DSegment dummyColumnSegment = Scp3DSegment.Create(null, columnDelAPoint, columnDelBPoint, null, true, -1, false);


        // create column
        ScpSimpleColumn newColumn = ScpSimpleColumn.Create(null, this._columnA, this.subColumnsPreset, dummyColumnSegment, this.subColumnInstanceParams, -1, false);

        // add to list
        this.subColumns.Add(newColumn);

        // add to event tree
        if (this.GetModificationEventTree() != null)
        {
            // Registers the new sub-column in the modification tree with its own priority, so it
            // takes part in later modification passes.
            ScpModificationEventNode newColumnModifNode = ScpModificationEventNode.Create(null, newColumn, this.GetModificationEventTree(), -1, newColumn.GetModificationTreePriority(), null, true);
            this.GetModificationEventTree().AddChild(newColumnModifNode);
        }
    }


    /// <summary>
    /// Runs the base seed update first; subColumns is null if this runs before SetProperties has
    /// created the list.
    /// </summary>
    protected override void UpdateColumnsGenerationSeed()
    {
        base.UpdateColumnsGenerationSeed();

        if (subColumns == null)
            return;

        // set seed for initialized columns
        foreach (ScpSimpleColumn column in this.subColumns)
            column.SetGenerationSeed(-1);
    }

    /// <summary>
    /// Relies on the distance lists having one entry per sub-column, which
    /// UpdatePosAlongColumnsList guarantees by resizing with the same count. Each end is converted
    /// from a distance along A's or B's segment into a world position.
    /// </summary>
    private void UpdateSubColumnsPositions()
    {
        // set positions along columns
        for (int i = 0; i < subColumns.Count; i++)
        {
            // edit positions
            Scp3DSegment subColumnSegment = subColumns[i].GetMainSegment();

            Scp3DSegment columnASegment = this._columnA.GetMainSegment();
            float distAlongColumnA = subColumnsPosAlongColumnA[i];
            subColumnSegment.EditPointA(columnASegment.GetWorldPosAlongSegment(distAlongColumnA), true);


            Scp3DSegment columnBSegment = this._columnB.GetMainSegment();
            float distAlongColumnB = subColumnsPosAlongColumnB[i];
            subColumnSegment.EditPointB(columnBSegment.GetWorldPosAlongSegment(distAlongColumnB), true);
        }
    }

    /// <summary>
    /// Only plans an element update on each sub-column; it does not change count or positions.
    /// </summary>
    public void RegenerateSubColumns()
    {
        foreach (ScpSimpleColumn subColumn in this.subColumns)
        {
            subColumn.PlanColumnElementsUpdate();
        }
    }





    // gizmos

    public ScpChainedColumnGizmo InitializeGizmo(ScpTool toolOwner, Transform parentTransform, ScpChainedColumnVisualParams chainedColumnVisualParams, EGizmoMode gizmoMode)
    {
        // An existing gizmo is reused only when it is an ScpChainedColumnGizmo; otherwise the cast
        // gives null and a new one is created.
        ScpChainedColumnGizmo newChainedColumnGizmo = ScpChainedColumnGizmo.CreateChained(this.GetGizmo() as ScpChainedColumnGizmo, toolOwner, parentTransform, this, gizmoMode, chainedColumnVisualParams);

        this.SetGizmo(newChainedColumnGizmo);

        return newChainedColumnGizmo;
    }



    // key infos

    public override ScpEntityKeyInfos GetKeyInfos()
    {
        // Sub-columns are not stored; the preset is saved as its element ID, or -1 without a
        // preset.
        return ScpChainedColumnKeyInfos.Create(this.GetEntityID(), this._columnA.GetEntityID(), this._columnB.GetEntityID(), this.GetLinkedPointStates(), subColumnsPreset?.GetElementID() ?? -1, spreadingMode, spacingMode, spacingValue, shouldAdaptSpace, generationSeed, subColumnInstanceParams);
    }


    // create defaults

    public override string GetDefaultEntityName()
    {
        return "Chained Column " + this.GetEntityID().ToString();
    }






    #endregion




    #region MODIFICATION

    // dependence

    public override List<IScpEntity> GetModificationDependantEntities()
    {
        // Adds the sub-columns to the base dependants, so they are treated as depending on this
        // entity during modification.
        List<IScpEntity> dependantEntities = base.GetModificationDependantEntities();

        if (this.GetSubColumns() != null)
            dependantEntities.AddRange(this.GetSubColumns());

        return dependantEntities;
    }

    // modification event
    public override void OnUpdateModification(IScpEntity sourceEntity)
    {
        // Each modification of the linked columns recomputes the layout from their current
        // lengths.
        base.OnUpdateModification(sourceEntity);

        UpdateSubColumns();
    }

    public override void OnInstantModification(IScpEntity sourceEntity)
    {
        // Instant modification follows the same path, so the layout setters and changes to column
        // geometry both rebuild the sub-columns.
        base.OnInstantModification(sourceEntity);

        UpdateSubColumns();
    }

    #endregion

}
