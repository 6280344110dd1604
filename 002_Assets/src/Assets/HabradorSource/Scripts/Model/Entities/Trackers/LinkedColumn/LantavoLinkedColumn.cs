using System.Collections.Generic;
using UnityEngine;
using static UnityExtensions;
using static ScpGizmoHandle;
using static SnappingUtils;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// This entity represents two columns that are connected together. It is used to
/// represent the entrance on a finished building.
/// </summary>
public class ScpLinkedColumn : ScpEntityLink2
{
    protected ScpSimpleColumn _columnA = null, _columnB = null;   // The simple columns that are represented by this entity
    private ScpLinkedColumnState columnAState, columnBState;
    protected int generationSeed = -1;

    /// <summary>
    /// Gets the columns that are represented by this entity
    /// </summary>
    /// <returns></returns>
    public List<ScpSimpleColumn> GetColumns()
    {
        List<ScpSimpleColumn> columns = new List<ScpSimpleColumn>();

        columns.Add(_columnA);
        columns.Add(_columnB);

        return columns;
    }

    /// <summary>
    /// Gets the A column that is represented by this entity
    /// </summary>
    /// <returns></returns>
    public ScpSimpleColumn GetColumnA()
    {
        return _columnA;
    }

    /// <summary>
    /// Gets the B column that is represented by this entity
    /// </summary>
    /// <returns></returns>
    public ScpSimpleColumn GetColumnB()
    {
        return _columnB;
    }

    /// <summary>
    /// Gets the main segments of the columns that are represented by this entity
    /// </summary>
    /// <returns></returns>
    public List<Scp3DSegment> GetMainSegments()
    {
        List<Scp3DSegment> segments = new List<Scp3DSegment>();

        segments.Add(_columnA.GetMainSegment());
        segments.Add(_columnB.GetMainSegment());

        return segments;
    }

    /// <summary>
    /// Gets the linked status of a column point
    /// </summary>
    /// <returns></returns>
    private ELinkedColumnPointState GetPointState(ScpSimpleColumn column, bool isPointA)
    {
        ScpLinkedColumnState columnState = (column == _columnA) ? columnAState : columnBState;

        return columnState.GetPointState(isPointA);
    }

    public ELinkedColumnPointState[] GetLinkedPointStates()
    {
        return new ELinkedColumnPointState[]
        {
            GetPointState(_columnA, true),
            GetPointState(_columnA, false),
            GetPointState(_columnB, true),
            GetPointState(_columnB, false),
        };
    }

    public void SetLinkedPointStates(ELinkedColumnPointState[] pointStates)
    {
        SetPointState(_columnA, true, pointStates[0]);
        SetPointState(_columnA, false, pointStates[1]);
        SetPointState(_columnB, true, pointStates[2]);
        SetPointState(_columnB, false, pointStates[3]);
    }

    /// <summary>
    /// Sets the linked status of a column point
    /// </summary>
    /// <returns></returns>
    private void SetPointState(ScpSimpleColumn column, bool isPointA, ELinkedColumnPointState newState)
    {
        if (columnAState == null || columnBState == null)
        {
            SetupColumnsStates();
        }

        ScpLinkedColumnState columnState = (column == _columnA) ? columnAState : columnBState;

        columnState.SetPointState(isPointA, newState);

        //If we set it at free or grabbed, it means we want to remove all links from this point
        if (newState != ELinkedColumnPointState.LINKED)
        {
            ScpWorldPoint pointToClear = isPointA ? column.GetMainSegment().GetPointA() : column.GetMainSegment().GetPointB();

            pointToClear.RemoveAllNewLinksAsPort();
        }
    }

    public int GetGenerationSeed()
    {
        return generationSeed;
    }

    public void SetGenerationSeed(int generationSeed)
    {
        this.generationSeed = generationSeed;

        InstantModify();
    }

    public void ChangeGenerationSeed(int newSeed = -1)
    {
        generationSeed = (newSeed == -1) ? Random.Range(0, 1000000) : newSeed;

        UpdateColumnsGenerationSeed();

        InstantModify();
    }

    public override void SetToolOwner(ScpTool newToolOwner)
    {
        base.SetToolOwner(newToolOwner);

        foreach (var item in GetColumns())
        {
            item.SetToolOwner(newToolOwner);
        }
    }

    /// <summary>
    /// Gets the tool name that is associated with this entity
    /// </summary>
    /// <returns></returns>
    public override EToolName GetToolName()
    {
        return EToolName.LINKED_COLUMN;
    }

    /// <summary>
    /// Gets the hierarchy entity icon type.
    /// </summary>
    /// <returns></returns>
    public override string GetHierarchyIconClassName()
    {
        return "Icon_Column";
    }

    /// <summary>
    /// Gets the inspector descriptor
    /// </summary>
    /// <returns></returns>
    public override ScpInspectorDescriptor GetInspectorDescriptor()
    {
        return new ScpLinkedColumnInspectorDescriptor(this);
    }

    /// <summary>
    /// Tries to create a linked column with the given arguments
    /// </summary>
    /// <param name="portsToLink"></param>
    /// <param name="creationArgs"></param>
    /// <param name="entityID"></param>
    /// <param name="shouldRegisterEntity"></param>
    /// <returns></returns>
    public static ScpLinkedColumn TryCreating(List<ScpEntityLinkPort> portsToLink, EEntityLinkType entityLinkType, string[] creationArgs, int entityID, bool shouldRegisterEntity)
    {
        return ScpLinkedColumn.Create(null, portsToLink, entityLinkType, creationArgs, entityID, shouldRegisterEntity);
    }

    /// <summary>
    /// Creates an empty linked column with two new empty columns
    /// </summary>
    /// <param name="parentEntity"></param>
    /// <param name="worldPointOriginTransformEntity"></param>
    /// <returns></returns>
    public static ScpLinkedColumn CreateEmpty(IScpEntity parentEntity, ScpMBEntity worldPointOriginTransformEntity)
    {
        ScpSimpleColumn columnA = ScpSimpleColumn.CreateEmpty(parentEntity, worldPointOriginTransformEntity);
        columnA.CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());

        ScpSimpleColumn columnB = ScpSimpleColumn.CreateEmpty(parentEntity, worldPointOriginTransformEntity);
        columnB.CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());

        List<ScpEntityLinkPort> portsToLink = new List<ScpEntityLinkPort>();
        portsToLink.Add(columnA.GetEntityLinksPort("simple_column_port"));
        portsToLink.Add(columnB.GetEntityLinksPort("simple_column_port"));

        return ScpLinkedColumn.Create(null, portsToLink, EEntityLinkType.LINKED_COLUMN, new string[0], -1, true);
    }

    /// <summary>
    /// Creates a new linked column with the given properties
    /// </summary>
    /// <param name="existingLinkedColumn">The existing linked column component on the GameObject</param>
    /// <param name="columnA">The first column that is linked by this entity</param>
    /// <param name="columnB">The second column that is linked by this entity</param>
    /// <param name="entityID">The entity ID of this lantavo entity</param>
    /// <returns></returns>
    public static ScpLinkedColumn Create(ScpLinkedColumn existingLinkedColumn, ScpSimpleColumn columnA, ScpSimpleColumn columnB, int entityID = -1)
    {
        List<ScpEntityLinkPort> portsToLink = new List<ScpEntityLinkPort>();

        portsToLink.Add(columnA.GetEntityLinksPort("simple_column_port"));
        portsToLink.Add(columnB.GetEntityLinksPort("simple_column_port"));

        return ScpLinkedColumn.Create(existingLinkedColumn, portsToLink, EEntityLinkType.LINKED_COLUMN, new string[0], entityID, true);
    }

    /// <summary>
    /// Creates a new linked column with the given properties
    /// </summary>
    /// <param name="existingLinkedColumn">The existing linked column component on the GameObject</param>
    /// <param name="linkPorts">The column linkports that are linked by this entity</param>
    /// <param name="entityID">The entity's id</param>
    /// <returns></returns>
    public static ScpLinkedColumn Create(ScpLinkedColumn existingLinkedColumn, List<ScpEntityLinkPort> linkPorts, EEntityLinkType entityLinkType, string[] linkCreationArgs, int entityId = -1, bool shouldRegisterEntity = false, string entityName = "")
    {
        if (existingLinkedColumn == null)
        {
            existingLinkedColumn = new ScpLinkedColumn();
        }

        existingLinkedColumn.SetEntityID(entityId);
        existingLinkedColumn.SetShouldRegisterEntity(shouldRegisterEntity);
        existingLinkedColumn.SetProperties(linkPorts, entityLinkType, linkCreationArgs, entityName);
        existingLinkedColumn.Initialize();

        return existingLinkedColumn;
    }

    /// <summary>
    /// Sets the properties of this entity
    /// </summary>
    /// <param name="linkPorts"></param>
    public void SetProperties(List<ScpEntityLinkPort> linkPorts, EEntityLinkType linkType, string[] linkCreationArgs, string entityName)
    {
        if (linkPorts.Count != 2 || linkPorts[0] == null || linkPorts[1] == null)
        {
            Debug.LogError("Linked column should have exactly 2 ports");

            return;
        }
      
        _columnA = linkPorts[0].GetPortHolderEntity() as ScpSimpleColumn;
        _columnB = linkPorts[1].GetPortHolderEntity() as ScpSimpleColumn;

        SetupColumnsStates();

        SetProperties(linkPorts, linkType, entityName);
    }

    /// <summary>
    /// Initializes the entity
    /// </summary>
    public override void Initialize()
    {
        SetupColumns();

        UpdateMatchingColumns();
        UpdateColumnsDimensions();

        base.Initialize();

        UpdateColumnsGenerationSeed();
    }

    /// <summary>
    /// Binds the events of the columns gizmo visual points to the correct functions
    /// </summary>
    public override void BindListeners()
    {
        base.BindListeners();

        //Bind the grabbing events of both end point handles of each column
        foreach (ScpSimpleColumn column in GetColumns())
        {
            if (column == null || column.GetMainSegment() == null)
            {
                continue;
            }

            ScpWorldPointGizmo visualPointAA = column.GetMainSegment().GetPointA().GetGizmo() as ScpWorldPointGizmo;
            ScpWorldPointGizmo visualPointAB = column.GetMainSegment().GetPointB().GetGizmo() as ScpWorldPointGizmo;

            if (visualPointAA != null)
            {
                visualPointAA.GetHandle().onStartGrabbing = () => OnStartGrabbingColumn(column, true);
                visualPointAA.GetHandle().onEndGrabbing = () => OnEndGrabbingColumn(column, true);
            }

            if (visualPointAB != null)
            {
                visualPointAB.GetHandle().onStartGrabbing = () => OnStartGrabbingColumn(column, false);
                visualPointAB.GetHandle().onEndGrabbing = () => OnEndGrabbingColumn(column, false);
            }
        }
    }

    /// <summary>
    /// Unbinds the listeners of the column visual points.
    /// </summary>
    public override void UnbindListeners()
    {
        base.UnbindListeners();

        //Unbind the grabbing events of both end point handles of each column
        foreach (ScpSimpleColumn column in GetColumns())
        {
            if (column == null || column.GetMainSegment() == null)
            {
                continue;
            }

            ScpWorldPointGizmo visualPointAA = column.GetMainSegment().GetPointA().GetGizmo() as ScpWorldPointGizmo;
            ScpWorldPointGizmo visualPointAB = column.GetMainSegment().GetPointB().GetGizmo() as ScpWorldPointGizmo;

            if (visualPointAA != null)
            {
                visualPointAA.GetHandle().onStartGrabbing -= () => OnStartGrabbingColumn(column, true);
                visualPointAA.GetHandle().onEndGrabbing -= () => OnEndGrabbingColumn(column, true);
            }

            if (visualPointAB != null)
            {
                visualPointAB.GetHandle().onStartGrabbing -= () => OnStartGrabbingColumn(column, false);
                visualPointAB.GetHandle().onEndGrabbing -= () => OnEndGrabbingColumn(column, false);
            }
        }
    }

    /// <summary>
    /// Releases the entity and its gizmo from memory.
    /// </summary>
    public override void Delete()
    {
        _columnA?.Delete();
        _columnB?.Delete();

        base.Delete();
    }

    private void SetupColumns()
    {
        _columnA.SetToolOwner(GetToolOwner());
        _columnB.SetToolOwner(GetToolOwner());
    }

    private void SetupColumnsStates()
    {
        ELinkedColumnPointState columnAPointAState = _columnA.GetMainSegment().GetPointA().GetEntityLinksAsPortEntity().Count > 0 ? ELinkedColumnPointState.LINKED : ELinkedColumnPointState.FREE;
        ELinkedColumnPointState columnAPointBState = _columnA.GetMainSegment().GetPointB().GetEntityLinksAsPortEntity().Count > 0 ? ELinkedColumnPointState.LINKED : ELinkedColumnPointState.FREE;

        ELinkedColumnPointState columnBPointAState = _columnB.GetMainSegment().GetPointA().GetEntityLinksAsPortEntity().Count > 0 ? ELinkedColumnPointState.LINKED : ELinkedColumnPointState.FREE;
        ELinkedColumnPointState columnBPointBState = _columnB.GetMainSegment().GetPointB().GetEntityLinksAsPortEntity().Count > 0 ? ELinkedColumnPointState.LINKED : ELinkedColumnPointState.FREE;

        columnAState = new ScpLinkedColumnState(_columnA, columnAPointAState, columnAPointBState);
        columnBState = new ScpLinkedColumnState(_columnB, columnBPointAState, columnBPointBState);
    }

    private void ChangeColumnPointState(ScpSimpleColumn column, bool isPointA, ELinkedColumnPointState newState)
    {
        ELinkedColumnPointState oldState = GetPointState(column, isPointA);

        if (oldState == newState)
        {
            return;
        }

        if (oldState == ELinkedColumnPointState.FREE)
        {
            ScpSimpleColumn otherColumn = (column == _columnA) ? _columnB : _columnA;

            SetPointState(otherColumn, isPointA, ELinkedColumnPointState.FREE);
        }

        SetPointState(column, isPointA, newState);
    }

    public void OnStartGrabbingColumn(ScpSimpleColumn column, bool isPointA)
    {
        ChangeColumnPointState(column, isPointA, ELinkedColumnPointState.GRABBED);
    }

    public void OnEndGrabbingColumn(ScpSimpleColumn column, bool isPointA)
    {
        ScpWorldPoint pointToClear = isPointA ? column.GetMainSegment().GetPointA() : column.GetMainSegment().GetPointB();

        column.TryToFindLinksOnWP(pointToClear);

        ELinkedColumnPointState newState = pointToClear.GetEntityLinksAsPortEntity().Count > 0 ? ELinkedColumnPointState.LINKED : ELinkedColumnPointState.FREE;

        ChangeColumnPointState(column, isPointA, newState);
    }

    public void UpdateMatchingColumns()
    {
        bool isAAfree = GetPointState(_columnA, true) == ELinkedColumnPointState.FREE;
        bool isABfree = GetPointState(_columnA, false) == ELinkedColumnPointState.FREE;
        bool isBAfree = GetPointState(_columnB, true) == ELinkedColumnPointState.FREE;
        bool isBBfree = GetPointState(_columnB, false) == ELinkedColumnPointState.FREE;

        if (isAAfree) MatchColumns(_columnB, false);
        if (isABfree) MatchColumns(_columnB, true);
        if (isBAfree) MatchColumns(_columnA, false);
        if (isBBfree) MatchColumns(_columnA, true);
    }

    private void MatchColumns(ScpSimpleColumn source, bool isAnchorPointA)
    {
        if (source == null)
        {
            return;
        }

        ScpSimpleColumn target = (source == _columnA) ? _columnB : _columnA;

        //Break any links on the target column that is going to be moved
        if (isAnchorPointA)
        {
            target.GetMainSegment().GetPointB().RemoveAllNewLinksAsPort();
        }
        else
        {
            target.GetMainSegment().GetPointA().RemoveAllNewLinksAsPort();
        }

        //Copy the coordinates from the source column to setup the target column
        Vector3 pointASource = source.GetMainSegment().GetPointAWorldPosition();
        Vector3 pointBSource = source.GetMainSegment().GetPointBWorldPosition();
        Vector3 pointATarget = target.GetMainSegment().GetPointAWorldPosition();
        Vector3 pointBTarget = target.GetMainSegment().GetPointBWorldPosition();

        Vector3 sourceColumnForward = pointBSource - pointASource;

        if (isAnchorPointA)
        {
            target.GetMainSegment().GetPointB().RemoveAllNewLinksAsPort();

            Vector3 pBTarget = pointATarget + sourceColumnForward;

            target.GetMainSegment().GetPointB().SetWorldPosition(pBTarget);
        }
        else
        {
            target.GetMainSegment().GetPointA().RemoveAllNewLinksAsPort();

            Vector3 pATarget = pointBTarget - sourceColumnForward;

            target.GetMainSegment().GetPointA().SetWorldPosition(pATarget);
        }
    }

    private void UpdateColumnsDimensions()
    {
        ScpWorldPoint connectionPoint = _columnA.GetMainSegment().GetPointA();

        Vector3 columnsPositionDiff = _columnB.GetMainSegment().GetPointA().GetWorldPosition() - connectionPoint.GetWorldPosition();

        Vector2 maxDimsA = _columnA.GetMaxDimensions();
        Vector2 maxDimsB = _columnB.GetMaxDimensions();

        float maxA = Mathf.Max(maxDimsA.x, maxDimsA.y);
        float maxB = Mathf.Max(maxDimsB.x, maxDimsB.y);
        float maxDist = maxA + maxB;

        Vector3 mainColumnDirection = _columnA.GetMainSegment().GetWorldDirection();
        Vector3 antiProjColumnsDiff = columnsPositionDiff - Vector3.Project(columnsPositionDiff, mainColumnDirection);
        float antiProjDiffMagnitude = antiProjColumnsDiff.magnitude;

        bool isColumnAVisible = antiProjDiffMagnitude >= maxDist / 4f;

        _columnA.SetIsVisible(isColumnAVisible);

        float newWidth = -1f;

        if (isColumnAVisible)
        {
            newWidth = antiProjDiffMagnitude / 2f;
        }

        _columnA.SetMaxColumnElementWidth(newWidth);
        _columnB.SetMaxColumnElementWidth(newWidth);
    }

    /// <summary>
    /// Updates the generation seed of both columns from the seed of this entity
    /// </summary>
    protected virtual void UpdateColumnsGenerationSeed()
    {
        if (generationSeed == -1)
        {
            ChangeGenerationSeed();
        }

        Random.InitState(generationSeed);

        foreach (ScpSimpleColumn column in GetColumns())
        {
            column.SetGenerationSeed(-1);
        }
    }

    /// <summary>
    /// Raised when the tool owner selects the entity
    /// </summary>
    public override void OnSelected()
    {
        base.OnSelected();

        //Set the gizmo active if it exists
        if (GetGizmo() != null)
        {
            GetGizmo().SetGizmoMode(EGizmoMode.ACTIVE);
        }
    }

    /// <summary>
    /// Raised when the tool owner unselects the entity
    /// </summary>
    public override void OnUnselected()
    {
        base.OnUnselected();

        //Set the gizmo passive if it exists
        if (GetGizmo() != null)
        {
            GetGizmo().SetGizmoMode(EGizmoMode.PASSIVE);
        }
    }

    /// <summary>
    /// Creates the gizmo that is associated to this entity
    /// </summary>
    public virtual void InitializeGizmo(ScpTool toolOwner, Transform parentTransform, ScpLinkedColumnVisualParams linkedColumnVisualParams, EGizmoMode gizmoMode, List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings)
    {
        if (GetGizmo() != null)
        {
            return;
        }

        ScpLinkedColumnGizmo gizmo = ScpLinkedColumnGizmo.CreateLinked(GetGizmo() as ScpLinkedColumnGizmo, toolOwner, parentTransform, this, gizmoMode, linkedColumnVisualParams, handlePositionConstraints, handleSnappingSettings);

        this.SetGizmo(gizmo);
        BindListeners();
    }

    /// <summary>
    /// Gets the key infos.
    /// </summary>
    /// <returns></returns>
    public override ScpEntityKeyInfos GetKeyInfos()
    {
        return ScpLinkedColumnKeyInfos.Create(GetEntityID(), _columnA.GetEntityID(), _columnB.GetEntityID(), GetLinkedPointStates(), generationSeed);
    }

    public override string GetDefaultEntityName()
    {
        return "LinkedColumn" + GetEntityID();
    }

    public override List<IScpEntity> GetChildrenEntitiesFromWhichThisDepends()
    {
        List<IScpEntity> entities = base.GetChildrenEntitiesFromWhichThisDepends();

        if (_columnA != null) entities.Add(_columnA);
        if (_columnB != null) entities.Add(_columnB);

        return entities;
    }

    public override List<IScpEntity> GetModificationDependantEntities()
    {
        List<IScpEntity> entities = base.GetModificationDependantEntities();

        if (GetColumns() != null)
        {
            entities.AddRange(GetColumns());
        }

        return entities;
    }

    public override void OnUpdateModification(IScpEntity sourceEntity)
    {
        base.OnUpdateModification(sourceEntity);

        UpdateMatchingColumns();
    }

    public override void OnEndModification(IScpEntity sourceEntity)
    {
        base.OnEndModification(sourceEntity);

        UpdateColumnsDimensions();
    }

    public override void OnInstantModification(IScpEntity sourceEntity)
    {
        base.OnInstantModification(sourceEntity);

        UpdateMatchingColumns();
        UpdateColumnsDimensions();
    }
}
