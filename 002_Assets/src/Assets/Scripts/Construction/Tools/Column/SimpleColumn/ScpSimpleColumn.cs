/*
 * Fills a 3D segment with a column of element instances chosen at random from a column preset, and
 * exposes the column as an editable entity with link ports, a gizmo and modification callbacks.
 * Setters and segment events only raise a dirty flag. The late-update handler turns that flag into
 * at most one rebuild per frame. A rebuild reseeds the random generator and either reuses or
 * clears the existing elements. It then lays down two end pieces and inserts middle pieces before
 * the trailing one until the space left is too small. Finally it rescales and repositions every
 * element so they span the whole segment.
 */
using System.Collections.Generic;
using ColumnElements;
using UnityEngine;

public class ScpSimpleColumn : ScpMBEntity
{
    /// <summary>
    /// Port names used in CreateEntityLinkPorts; the point A and point B ports also share
    /// SEGMENT_POINTS_GROUP.
    /// </summary>
    public const string COLUMN_PORT = "simple_column_port";
    public const string SEGMENT_PORT = "simple_column_segment_port";
    public const string POINT_A_PORT = "simple_column_point_a_port";
    public const string POINT_B_PORT = "simple_column_point_b_port";
    public const string SEGMENT_POINTS_GROUP = "simple_column_segment_points_group";
    /// <summary>
    /// Segments shorter than this get all their elements cleared and no new ones generated.
    /// </summary>
    private const float MIN_LENGTH = 0.05f;

    // MODEL DATA

    [SerializeField] private ScpSimpleColumnPreset columnPreset;
    /// <summary>
    /// Preset the current elements were built from; when columnPreset differs from it,
    /// UpdateColumnElements discards every element instead of reusing them.
    /// </summary>
    private ScpSimpleColumnPreset _lastUsedColumnPreset;

    [SerializeField] private Scp3DSegment mainSegment;

    [SerializeField] private ScpSimpleColumnInstanceParams instanceParams;


    // TEMPORARY INSTANCE DATA


    private float nextRotation;

    /// <summary>
    /// Ordered along the segment from point A: index 0 is the first end piece, the last index is
    /// the trailing end piece, and middle pieces sit between them.
    /// </summary>
    private List<ScpColumnElementInstance> columnElements = new List<ScpColumnElementInstance>();

    /// <summary>
    /// Any value of zero or below disables the width clamp in PickColumnElementDimensions.
    /// </summary>
    private float maxColumnElementWidth = -1;

    // ACCESSORS

    public ScpSimpleColumnPreset GetColumnPreset() => columnPreset;

    /// <summary>
    /// The rebuild is deferred; the preset change itself is detected later by comparison with
    /// _lastUsedColumnPreset, which forces a full regeneration.
    /// </summary>
    public void SetColumnPreset(ScpSimpleColumnPreset columnPreset)
    {
        this.columnPreset = columnPreset;
        EntityEdited();
        PlanColumnElementsUpdate();
    }

    public Scp3DSegment GetMainSegment() => mainSegment;

    /// <summary>
    /// Throws once HasBeenInitialized reports true; before that the segment is only stored, and
    /// parenting and event binding happen in Initialize and BindListeners.
    /// </summary>
    public void SetMainSegment(Scp3DSegment mainSegment)
    {
        if (HasBeenInitialized())
            throw new System.Exception("Cannot change the main segment of a simple column that has already been initialized");
        this.mainSegment = mainSegment;
    }

    public int GetGenerationSeed() => instanceParams.generationSeed;

    public void SetGenerationSeed(int newSeed = -1)
    {
        // With the default -1, a new seed in 0..999999 is drawn (the int overload of Random.Range
        // excludes its max), so -1 itself can never be stored through this method.
        instanceParams.generationSeed = newSeed == -1 ? Random.Range(0, 1000000) : newSeed;
        EntityEdited();
        PlanColumnElementsUpdate();
    }

    public EColumnAlignementMode GetAlignementMode() => instanceParams.alignementMode;

    public void SetAlignementMode(EColumnAlignementMode alignementMode)
    {
        instanceParams.alignementMode = alignementMode;
        EntityEdited();
        PlanColumnElementsUpdate();
    }

    public EColumnLengthMode GetLengthMode() => instanceParams.lengthMode;

    public void SetLengthMode(EColumnLengthMode lengthMode)
    {
        instanceParams.lengthMode = lengthMode;
        EntityEdited();
        PlanColumnElementsUpdate();
    }

    public float GetCurrentRotation() => instanceParams.currentRotation;

    public void SetCurrentRotation(float currentRotation)
    {
        instanceParams.currentRotation = currentRotation;
        EntityEdited();
        PlanColumnElementsUpdate();
    }

    public ScpSimpleColumnInstanceParams GetInstanceParams() => instanceParams;
    public void SetInstanceParams(ScpSimpleColumnInstanceParams instanceParams)
    {
        this.instanceParams = instanceParams;
        EntityEdited();
        PlanColumnElementsUpdate();
    }

    public EColumnPlacementMode GetPlacementMode() => instanceParams.placementMode;

    /// <summary>
    /// Marks the entity edited without scheduling a rebuild, since the generation code here does
    /// not read the placement mode.
    /// </summary>
    public void SetPlacementMode(EColumnPlacementMode placementMode)
    {
        instanceParams.placementMode = placementMode;
        EntityEdited();
    }

    public float GetMaxColumnElementWidth() => maxColumnElementWidth;

    /// <summary>
    /// Not scheduling a rebuild means existing elements keep their dimensions; the clamp only
    /// applies to elements created afterwards in CreateNextColumnElement.
    /// </summary>
    public void SetMaxColumnElementWidth(float maxColumnElementWidth)
    {
        this.maxColumnElementWidth = maxColumnElementWidth;
        EntityEdited();
    }

    public Vector3 GetMaxDimensions()
    {
        // Without a preset there is nothing to measure, so zero dimensions are reported.
        if (columnPreset == null)
            return Vector3.zero;
        return columnPreset.GetMaxDimensions();
    }

    public override void SetEntityName(string newEntityName)
    {
        base.SetEntityName(newEntityName);

        // Keeps the segment's name tied to the column's, for example "Col1" gives "Col1_Segment".
        if (mainSegment != null)
            mainSegment.SetEntityName(GetEntityName() + "_Segment");
    }

    public override void SetIsPreview(bool isPreview)
    {
        base.SetIsPreview(isPreview);
        // Elements follow the column's preview state so they render the same way while it is being
        // edited.
        foreach (var columnElement in columnElements)
            columnElement.SetIsPreview(isPreview);
    }

    /// <summary>
    /// Returns the live list, so callers see and affect the same ordering the generation relies on.
    /// </summary>
    public List<ScpColumnElementInstance> GetColumnElements() => columnElements;
    public void AddColumnElement(ScpColumnElementInstance columnElement) => columnElements.Add(columnElement);


    // STANDARD METHODS


    public override EToolName GetToolName() => EToolName.COMPOSITE_DESIGN_COLUMN;

    public const string COLUMN_ICON_CLASS = "Icon_Column";
    public override string GetHierarchyIconClassName() => COLUMN_ICON_CLASS;

    public override ScpInspectorDescriptor GetInspectorDescriptor()
    {
        return new ScpCompositeColumnInspectorDescriptor(this);
    }


    // INIT METHODS


    public static ScpSimpleColumn CreateEmpty(Vector3 from, Vector3 to, IScpEntity parentEntity = null, ScpMBEntity worldPointsTransformOriginEntity = null)
    {
        // The segment spans from..to; no preset is given, so UpdateColumnElementsList creates
        // nothing until a preset is set.
        var mainSegment = Scp3DSegment.CreateEmpty(parentEntity, worldPointsTransformOriginEntity, from, to);
        return Create(null, parentEntity, null, mainSegment, -1, EColumnAlignementMode.CENTER, EColumnLengthMode.MIDDLE, 0, EColumnPlacementMode.FREE_COMPOSITE_DESIGN);
    }

    public static ScpSimpleColumn CreateEmpty(IScpEntity parentEntity, ScpMBEntity worldPointsTransformOriginEntity)
    {
        // Variant whose segment is created without a parent or explicit endpoints.
        var mainSegment = Scp3DSegment.CreateEmpty(null, worldPointsTransformOriginEntity);
        return Create(null, parentEntity, null, mainSegment, -1, EColumnAlignementMode.CENTER, EColumnLengthMode.MIDDLE, 0, EColumnPlacementMode.FREE_COMPOSITE_DESIGN);
    }

    public static ScpSimpleColumn Create(ScpSimpleColumn existingColumn, IScpEntity parentEntity, ScpSimpleColumnPreset columnPreset, Scp3DSegment mainSegment, 
        int generationSeed, EColumnAlignementMode alignementMode, EColumnLengthMode lengthMode, float currentRotation, EColumnPlacementMode columnPlacementMode, 
        int entityID = -1, bool shouldRegisterEntity = true)
    {
        // Packs the loose parameters into one instance-params object and defers to the other
        // overload.
        var instanceParams = new ScpSimpleColumnInstanceParams(generationSeed, alignementMode, lengthMode, currentRotation, columnPlacementMode);
        return Create(existingColumn, parentEntity, columnPreset, mainSegment, instanceParams, entityID, shouldRegisterEntity);
    }
    public static ScpSimpleColumn Create(ScpSimpleColumn existingColumn, IScpEntity parentEntity, ScpSimpleColumnPreset columnPreset, Scp3DSegment mainSegment,
        ScpSimpleColumnInstanceParams instanceParams,
        int entityID = -1, bool shouldRegisterEntity = true)
    {
        // The segment is wrapped in ScpOptional3DSegment, and an existingColumn is passed through
        // as the factory's existing entity.
        var entityCreationParams = new ScpSimpleColumnFactoryParams<ScpSimpleColumn, ScpSimpleColumnKeyInfos>
        {
            existingEntity = existingColumn, entityID = entityID, shouldRegisterEntity = shouldRegisterEntity,
            parentEntity = parentEntity, columnPreset = columnPreset, mainSegment = new ScpOptional3DSegment(mainSegment), instanceParams = instanceParams
        };

        var entityFactory = new ScpSimpleColumnFactory<ScpSimpleColumn, ScpSimpleColumnFactoryParams<ScpSimpleColumn, ScpSimpleColumnKeyInfos>, ScpSimpleColumnKeyInfos>(entityCreationParams);
        return entityFactory.CreateEntity();
    }

    private void ScpUpdate()
    {
        // Pressing Space gives every column bound to UPDATE a fresh random seed and schedules its
        // rebuild.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            SetGenerationSeed();
            PlanColumnElementsUpdate();
        }
    }

    private void ScpLateUpdate()
    {
        // Consuming the flag here means any number of changes within one frame cost a single
        // rebuild.
        if (shouldUpdateColumnElements)
            UpdateColumnElements();
    }


    // CONFIG METHODS


    public void SetProperties(ScpSimpleColumnPreset columnPreset, Scp3DSegment mainSegment, ScpSimpleColumnInstanceParams instanceParams, IScpEntity parentEntity, string newEntityName = "")
    {
        // Fields are assigned directly, without EntityEdited or a planned rebuild, before the base
        // overload applies the parent and name.
        this.columnPreset = columnPreset;
        this.mainSegment = mainSegment;
        this.instanceParams = instanceParams;
        SetProperties(parentEntity, newEntityName);
    }

    public override void Initialize()
    {
        // Parents the segment first, then runs the constraint hook, so the first rebuild,
        // scheduled next, sees constrained points.
        mainSegment?.SetParentEntity(this);
        UpdateColumnConstraints();
        PlanColumnElementsUpdate();
        base.Initialize();
    }


    // LISTENERS METHODS


    public override void BindListeners()
    {
        base.BindListeners();
        // Both handlers are registered with priority 50; ScpLateUpdate is what performs the
        // deferred rebuild.
        ScpEventHelpers.SubscribeToEvent(EEventType.LATE_UPDATE, ScpLateUpdate, this, 50);
        ScpEventHelpers.SubscribeToEvent(EEventType.UPDATE, ScpUpdate, this, 50);

        if (mainSegment != null)
        {
            // Watch for changes in start and end points and update column elements accordingly
            mainSegment.onSegmentChanged += PlanColumnElementsUpdate;

            // Watch for segment changes that should set this entity as edited (e.g. if one of its points is moved)
            mainSegment.onSegmentChanged += EntityEdited;
        }
    }

    public override void UnbindListeners()
    {
        base.UnbindListeners();
        if (mainSegment != null)
        {
            // Removes exactly the two segment handlers added in BindListeners; the two lists must
            // stay in step.
            mainSegment.onSegmentChanged -= PlanColumnElementsUpdate;
            mainSegment.onSegmentChanged -= EntityEdited;
        }
    }

    public override void Delete()
    {
        // Elements go first, then the owned segment, then the entity itself.
        ClearColumnElements();
        mainSegment?.Delete();
        base.Delete();
    }



    // BUSINESS LOGIC METHODS


    protected virtual void UpdateColumnConstraints()
    {
    }

    /// <summary>
    /// Deletes each element before clearing the list, so no element survives without being tracked.
    /// </summary>
    public void ClearColumnElements()
    {
        // Delete previous column elements
        foreach (var columnElement in columnElements)
            columnElement.Delete();
        
        columnElements.Clear();
    }

    /// <summary>
    /// Dirty flag set by PlanColumnElementsUpdate and consumed in ScpLateUpdate.
    /// </summary>
    private bool shouldUpdateColumnElements;
    public void PlanColumnElementsUpdate() => shouldUpdateColumnElements = true;

    /// <summary>
    /// The game-state check returns before the flag is reset, so a rebuild requested outside
    /// PLAYING waits until the game is playing.
    /// </summary>
    private void UpdateColumnElements()
    {
        // Error management
        if (ScpStateManager.GetGameState() != EGameState.PLAYING)
            return;
        // Coinciding endpoints delete the whole column unless it is in preview, which lets a point
        // pass over the other while dragging.
        if (mainSegment.GetPointA().GetWorldPosition().AlmostEqual(mainSegment.GetPointB().GetWorldPosition()) && !IsPreview())
        {
            Delete();
            return;
        }

        ScpProfiler.StartMeasurement("Update Column Elements");


        // Recompute the column elements entirely only if necessary
        shouldUpdateColumnElements = false;
        bool lengthTooSmall = mainSegment.GetLength() < MIN_LENGTH;
        // Otherwise existing elements are kept and only trimmed, extended and rescaled by
        // UpdateColumnElementsList.
        bool shouldRegenerateColumnEntirely = _lastUsedColumnPreset != columnPreset || lengthTooSmall;
        if (shouldRegenerateColumnEntirely)
        {
            _lastUsedColumnPreset = columnPreset;
            // Delete previous column elements
            ClearColumnElements();
        }

        // Create new column elements
        if (isVisible && !lengthTooSmall)
            UpdateColumnElementsList();

        ScpProfiler.EndCurrentMeasurement();
    }

    /// <summary>
    /// Working values shared by the generation steps of one rebuild; remainingSpace is passed by
    /// ref and shrinks as elements are placed.
    /// </summary>
    private struct ScpColumnElementsGenerationParams
    {
        public List<ScpColumnElementPreset> adaptedMidColumnElements;
        public List<ScpColumnElementPreset> adaptedEndColumnElements;
        /// <summary>
        /// Segment length minus the base occupied space of the elements already in the list.
        /// </summary>
        public float remainingSpace;
        public float minMidPossibleLength;
        public float minEndPossibleLength;
        public float maxMidPossibleLength;
    }

    /// <summary>
    /// Presets typed HYBRID land in both lists. If one list is empty, the other is used for both
    /// roles. The two fields then point to the same list instance, so presets pruned from one are
    /// pruned from the other. maxMidPossibleLength is read before this fallback and is not replaced
    /// by it.
    /// </summary>
    private ScpColumnElementsGenerationParams GetColumnElementsGenerationParams()
    {
        // Compute various values
        var minMidPossibleLength = columnPreset.GetMinPossibleLength(false);
        var minEndPossibleLength = columnPreset.GetMinPossibleLength(true);
        var maxMidPossibleLength = columnPreset.GetMaxPossibleLength(false);

        // Initialize column elements by type
        var adaptedMidColumnElements = GetColumnElementPresetsOfType(EColumnElementType.MIDDLE);
        var adaptedEndColumnElements = GetColumnElementPresetsOfType(EColumnElementType.END);

        // Edge cases for end and mid pieces
        if (adaptedEndColumnElements.Count == 0)
        {
            adaptedEndColumnElements = adaptedMidColumnElements;
            minEndPossibleLength = minMidPossibleLength;
        }
        else if (adaptedMidColumnElements.Count == 0)
        {
            adaptedMidColumnElements = adaptedEndColumnElements;
            minMidPossibleLength = minEndPossibleLength;
        }

        // Compute remaining space
        float remainingSpace = mainSegment.GetLength();
        foreach (var element in columnElements)
            remainingSpace -= element.GetBaseOccupiedSpace(GetLengthMode());

        // Return
        return new ScpColumnElementsGenerationParams
        {
            adaptedMidColumnElements = adaptedMidColumnElements,
            adaptedEndColumnElements = adaptedEndColumnElements,
            remainingSpace = remainingSpace,
            minMidPossibleLength = minMidPossibleLength,
            minEndPossibleLength = minEndPossibleLength,
            maxMidPossibleLength = maxMidPossibleLength,
        };
    }

    private void UpdateColumnElementsList()
    {
        // Without a preset, a segment or any element presets there is nothing to generate, and
        // existing elements stay as they are.
        if (columnPreset == null || mainSegment == null)
            return;
        if (columnPreset.GetColumnElements().Count == 0)
            return;



        // Initialize various values
        nextRotation = 0;
        // Reseeds UnityEngine.Random's global state on every rebuild, so the same seed, preset and
        // segment length reproduce the same picks.
        Random.InitState(GetGenerationSeed());

        ScpProfiler.StartMeasurement("GetColumnElementsGenerationParams");
        var generationParams = GetColumnElementsGenerationParams();
        float availableSpaceForTheColumn = mainSegment.GetLength();
        ScpProfiler.EndCurrentMeasurement();

        // Check if already contains elements
        if (columnElements.Count != 0)
        {
            // Make room for the 2nd/end column element
            ScpProfiler.StartMeasurement("MakeRoomForEndElement");
            // Removes middle pieces until at least maxMidPossibleLength is free. For example, 0.2
            // free with a max of 0.5 and a removed piece of 0.4 leaves 0.6. Presets that no longer
            // fit are then dropped.
            MakeRoomForEndElement(ref generationParams.remainingSpace, generationParams.maxMidPossibleLength);
            RemoveUnadaptedColumnElementPresets(ref generationParams.adaptedMidColumnElements, generationParams.remainingSpace);
            ScpProfiler.EndCurrentMeasurement();
        }
        // Reached on a fresh column or when trimming removed every element; the first call makes
        // the piece at point A, and the second becomes the trailing end piece.
        if (columnElements.Count == 0)
        {
            ScpProfiler.StartMeasurement("CreateFirstColumnElement");
            // Create the two end elements
            CreateNextColumnElement(ref generationParams.adaptedEndColumnElements, ref generationParams.remainingSpace, true);
            CreateNextColumnElement(ref generationParams.adaptedEndColumnElements, ref generationParams.remainingSpace, true);
            ScpProfiler.EndCurrentMeasurement();
        }

        ScpProfiler.StartMeasurement("GenerateRandomNbs");
        // The draws are discarded; they only advance the seeded sequence by one step per current
        // element, so later picks depend on how many elements were kept.
        foreach (var _ in columnElements)
            Random.Range(0, 1);
        
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("CreateNextColumnElement");
        // Each middle piece is inserted before the trailing end piece and reduces remainingSpace
        // by its footprint.
        while (generationParams.remainingSpace > generationParams.minMidPossibleLength)
            CreateNextColumnElement(ref generationParams.adaptedMidColumnElements, ref generationParams.remainingSpace, false);
        ScpProfiler.EndCurrentMeasurement();

        // Guards the ^1 index below when no preset could be placed at all.
        if (columnElements.Count == 0)
            return;

        ScpProfiler.StartMeasurement("AdaptColumnElementsToRemainingSpace");
        // Adjust last element's rotation
        var lastElement = columnElements[^1];
        // The trailing end piece was created with rotation 0. This pick also consumes a random
        // draw or a SEQUENTIAL step before AdaptColumnElementsToRemainingSpace assigns rotations
        // to every element.
        lastElement.SetLocalRotation(PickColumnElementRotation(lastElement.GetColumnElementPreset()));

        // Scale elements to match main segment length
        AdaptColumnElementsToRemainingSpace(generationParams.remainingSpace);
        ScpProfiler.EndCurrentMeasurement();
    }
    private void MakeRoomForEndElement(ref float remainingSpace, float desiredMinRemainingSpace)
    {
        // The 0.0001 tolerance keeps float rounding from removing an element when the free space
        // already equals the target; the loop also stops when the list is empty.
        while (remainingSpace + 0.0001f < desiredMinRemainingSpace && columnElements.Count > 0)
            RemoveLastMidColumnElement(ref remainingSpace);
    }

    private void RemoveLastMidColumnElement(ref float remainingSpace)
    {
        if (columnElements.Count == 0)
            return;
        
        int elementsCount = columnElements.Count;
        // With more than two elements the piece just before the trailing end piece goes, so [E0,
        // M1, M2, E3] loses M2. With one or two elements the last one goes, so [E0, E1] loses E1.
        int lastMidElementIndex = elementsCount > 2 ? elementsCount - 2 : elementsCount - 1;
        var lastMidElement = columnElements[lastMidElementIndex];
        // The removed element's footprint is handed back to the free space before it is deleted.
        remainingSpace += lastMidElement.GetBaseOccupiedSpace(GetLengthMode());
        lastMidElement.Delete();
        columnElements.RemoveAt(lastMidElementIndex);
    }

    // /!\ Must ensure that  (remainingSpace > ~Min(possible column elements)
    private void CreateNextColumnElement(ref List<ScpColumnElementPreset> adaptedColumnElements, ref float remaningSpace, bool isEndPiece)
    {
        ScpProfiler.StartMeasurement("PickAdaptedColumnElementPresets");
        // Prunes adaptedColumnElements in place, so presets too long for the current space stay
        // excluded for the rest of this rebuild.
        ScpColumnElementPreset nextColumnElementPreset = PickAdaptedColumnElementPresets(ref adaptedColumnElements, remaningSpace);
        ScpProfiler.EndCurrentMeasurement();

        if (nextColumnElementPreset == null)
            // No suitable column element => this will prevent infinite loops
            return;

        ScpProfiler.StartMeasurement("Compute column element properties");

        // Only the second end piece qualifies, because the first is created while the list is
        // still empty.
        bool isNegativeEndPiece = isEndPiece && columnElements.Count != 0;
        float totalSegmentLength = mainSegment.GetLength();
        float maxLength = Mathf.Min(nextColumnElementPreset.GetMaxLength(), remaningSpace);
        // Length is drawn between the preset's limits, both capped by the space left. Min 0.3, max
        // 1.0 and 0.8 free give a length in 0.3..0.8.
        float elementLength = Random.Range(Mathf.Min(nextColumnElementPreset.GetMinLength(), remaningSpace), maxLength);
        float elementRotation = isNegativeEndPiece ? 0 : PickColumnElementRotation(nextColumnElementPreset);
        Vector2 elementDimensions = PickColumnElementDimensions(nextColumnElementPreset, elementRotation);
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("Create column element params");
        // Create column element params
        float progressInOriginalSegment = totalSegmentLength - remaningSpace + (elementLength * nextColumnElementPreset.GetMarginFactor()) / 2;
        var elementWorldPosition = mainSegment.GetWorldPosAlongSegment(progressInOriginalSegment);
        var anchorPoint = ScpWorldPoint.CreateWorld(elementWorldPosition, this, this);
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("Create column element instance");
        // Create column element
        var columnElement = ScpColumnElementInstance.Create(null, transform, nextColumnElementPreset, this, anchorPoint, elementLength, elementLength, 
            elementRotation, elementDimensions, nextColumnElementPreset.GetMarginFactor(),
            nextColumnElementPreset.GetDesignID(), nextColumnElementPreset.GetIsCompositeDesign(), isEndPiece);
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("set column element is preview");
        columnElement.SetIsPreview(IsPreview());
        ScpProfiler.EndCurrentMeasurement();
        
        // End pieces are appended, and the first element is always appended; any other piece goes
        // just before the trailing end piece, keeping the end pieces at both ends.
        ScpProfiler.StartMeasurement("Add column element to list");
        // Add column element to list
        if (isEndPiece || columnElements.Count == 0)
            columnElements.Add(columnElement);
        else
            columnElements.Insert(columnElements.Count - 1, columnElement);

        // Update remaining space
        float performedMovement = (nextColumnElementPreset.GetMarginFactor() * elementLength);
        // Outside MIDDLE length mode, end pieces count half their footprint. Length 1 with margin
        // 1.2 normally uses 1.2, but an end piece here uses only 0.6.
        if (isEndPiece && GetLengthMode() != EColumnLengthMode.MIDDLE)
            performedMovement /= 2;
        remaningSpace -= performedMovement;
        ScpProfiler.EndCurrentMeasurement();
    }

    /// <summary>
    /// FIXED gives 0 and RANDOM gives a uniform value in ±max offset. SEQUENTIAL returns the
    /// running counter and then adds the step, so a step of 30 yields 0, 30, 60 and so on. Any
    /// other mode adds nothing, and every result includes the column's current rotation.
    /// </summary>
    private float PickColumnElementRotation(ScpColumnElementPreset columnElementPreset)
    {
        var rotationMode = columnPreset.GetRotationMode();

        // Determine rotation
        float elementRotation = 0;
        if (rotationMode == ERotationMode.FIXED)
        {
            elementRotation = 0;
        }
        else if (rotationMode == ERotationMode.RANDOM)
        {
            var maxOffset = columnPreset.GetRotationMaxOffset();
            elementRotation = Random.Range(-maxOffset, maxOffset);
        }
        else if (rotationMode == ERotationMode.SEQUENTIAL)
        {
            float rotationStep = columnPreset.GetRotationStep();
            elementRotation = nextRotation;
            nextRotation += rotationStep;
        }

        return elementRotation + GetCurrentRotation();
    }

    /// <summary>
    /// FREE uses the element preset's default size, FIXED the column's minimum, and MIN_MAX a
    /// random size per axis between the column's min and max; any other mode leaves zero.
    /// </summary>
    private Vector2 PickColumnElementDimensions(ScpColumnElementPreset columnElementPreset, float elementRotation)
    {
        // Determine dimensions
        var dimensionsMode = columnPreset.GetDimensionsMode();
        Vector2 elementDimensions = Vector2.zero;
        if (dimensionsMode == EColumnDimensionsMode.FREE)
        {
            elementDimensions = columnElementPreset.GetDefaultDimensions();
        }
        if (dimensionsMode == EColumnDimensionsMode.FIXED)
        {
            elementDimensions = columnPreset.GetMinDimensions();
        }
        else if (dimensionsMode == EColumnDimensionsMode.MIN_MAX)
        {
            elementDimensions = new Vector2(Random.Range(columnPreset.GetMinDimensions().x, columnPreset.GetMaxDimensions().x),
                Random.Range(columnPreset.GetMinDimensions().y, columnPreset.GetMaxDimensions().y));
        }

        // Clamp dimensions
        if (maxColumnElementWidth > 0)
        {
            // The allowed size widens as the element turns. With a max width of 0.5, rotation 0
            // gives a bound of 2 × 0.5 = 1.0, 60° gives 2 × 1.0 = 2.0, and near 90° the bound
            // grows very large.
            float cos = Mathf.Abs(Mathf.Cos(elementRotation * Mathf.Deg2Rad));
            float desiredWideness = maxColumnElementWidth / cos;
            elementDimensions = elementDimensions.Clamp(0, desiredWideness * 2);
        }

        return elementDimensions;
    }

    private ScpColumnElementPreset PickAdaptedColumnElementPresets(ref List<ScpColumnElementPreset> adaptedColumnElements, float spaceLeft)
    {
        // Remove column elements that are too big
        ScpProfiler.StartMeasurement("removeUnadaptedColumnElementPresets");
        RemoveUnadaptedColumnElementPresets(ref adaptedColumnElements, spaceLeft);
        ScpProfiler.EndCurrentMeasurement();

        // Pick with probabilities
        ScpProfiler.StartMeasurement("Compute total proba");
        float totalProba = 0;
        foreach (var columnElement in adaptedColumnElements)
            totalProba += columnElement.GetProba();
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("PickRandomColumnElement");
        // Weighted roulette pick: weights 1 and 3 give a total of 4, and a target of 2.5 passes
        // the first (1) and selects the second (4 ≥ 2.5). With all weights at zero, the first
        // preset is chosen.
        float targetProba = Random.Range(0, totalProba);
        float passedProba = 0;
        foreach (var columnElement in adaptedColumnElements)
        {
            passedProba += columnElement.GetProba();
            if (passedProba >= targetProba)
            {
                ScpProfiler.EndCurrentMeasurement();
                return columnElement;
            }
        }
        ScpProfiler.EndCurrentMeasurement();

        // Reached only when no preset survives pruning, and the caller then creates nothing.
        return null;
    }

    private List<ScpColumnElementPreset> GetColumnElementPresetsOfType(EColumnElementType columnElementType)
    {
        // Get all column element presets of given type
        var columnElementPresets = new List<ScpColumnElementPreset>();
        foreach (var columnElementPreset in columnPreset.GetColumnElements())
        {
            // HYBRID presets count as both middle and end pieces.
            if (columnElementPreset.GetElementType() == columnElementType || columnElementPreset.GetElementType() == EColumnElementType.HYBRID)
                columnElementPresets.Add(columnElementPreset);
        }
        return columnElementPresets;
    }

    private void RemoveUnadaptedColumnElementPresets(ref List<ScpColumnElementPreset> adaptedColumnElements, float spaceLeft)
    {
        // Remove column elements that are too big
        for (int i = adaptedColumnElements.Count - 1; i >= 0; i--)
        {
            if (adaptedColumnElements[i].GetMinLength() > spaceLeft)
            {
                adaptedColumnElements.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Stretches the elements so their footprints cover the whole segment. For a 4-unit segment
    /// with 0.4 free, the factor is 4 / 3.6 ≈ 1.11, so a base length of 0.9 becomes 1.0 and, with
    /// margin 1.2, a 1.2 footprint centred 0.6 further along.
    /// </summary>
    private void AdaptColumnElementsToRemainingSpace(float remainingSpace)
    {
        float originalSegmentLength = mainSegment.GetLength();
        float occupiedSpace = originalSegmentLength - remainingSpace;
        float scaleFactor = originalSegmentLength / occupiedSpace;
        float passedLengthInOriginalSegment = 0;
        foreach (var columnElement in columnElements)
        {
            float originalColumnElementLength = columnElement.GetBaseLength() * scaleFactor;
            float actualColumnElementLength = originalColumnElementLength * columnElement.GetMarginFactor();

            Vector3 worldPos = mainSegment.GetWorldPosAlongSegment(passedLengthInOriginalSegment + actualColumnElementLength / 2);
            bool isFirstElement = columnElement == columnElements[0];
            bool isLastElement = columnElement == columnElements[^1];
            // Outside MIDDLE mode the end pieces are pinned exactly on point A and point B instead
            // of at their footprint centre.
            if (isFirstElement && GetLengthMode() != EColumnLengthMode.MIDDLE)
                worldPos = mainSegment.GetPointAWorldPosition();
            else if (isLastElement && GetLengthMode() != EColumnLengthMode.MIDDLE)
                worldPos = mainSegment.GetPointBWorldPosition();
            
            ScpProfiler.StartMeasurement("SetAdaptedLength");
            // Update column element properties
            columnElement.GetOriginAnchor().SetWorldPosition(worldPos);
            columnElement.SetAdaptedLength(originalColumnElementLength);
            ScpProfiler.EndCurrentMeasurement();

            // Update passed length
            float performedMovement = actualColumnElementLength;
            // Matches the halving of end pieces in CreateNextColumnElement, so the positions agree
            // with the space computed during generation.
            if ((isLastElement || isFirstElement)  && GetLengthMode() != EColumnLengthMode.MIDDLE)
                performedMovement /= 2;
            passedLengthInOriginalSegment += performedMovement;

            ScpProfiler.StartMeasurement("setlocalrotation");
            // Adjust rotation
            columnElement.SetLocalRotation(PickColumnElementRotation(columnElement.GetColumnElementPreset()));
            ScpProfiler.EndCurrentMeasurement();

            ScpProfiler.StartMeasurement("setdimensions");
            columnElement.UpdateColumnElement();
            ScpProfiler.EndCurrentMeasurement();
        }
    }


    // ROUTINES


    public override void OnSelected()
    {
        base.OnSelected();
    }

    public override void OnUnselected()
    {
        // Does not call the base implementation; it clears isSelected itself and switches any
        // gizmo to passive mode.
        isSelected = false;
        if (GetGizmo() != null) 
        GetGizmo().SetGizmoMode(EGizmoMode.PASSIVE);
    }



    public void TryToFindLinks()
    {
        // Tries to link each endpoint of the segment independently.
        TryToFindLinksOnWP(mainSegment.GetPointA());
        TryToFindLinksOnWP(mainSegment.GetPointB());
    }

    public void TryToFindLinksOnWP(ScpWorldPoint wp)
    {
        // Snapping needs the column's own gizmo settings, so without that gizmo no link is
        // attempted.
        var gizmo = GetGizmo() as ScpSimpleColumnGizmo;
        if (gizmo == null)
            return;

        Vector3 baseTargetPos = wp.GetWorldPosition();
        var snappingSettings = gizmo.GetHandleSnappingSettings();
        Vector3 targetPos = baseTargetPos;
        ISnappingTarget targetElement;
        snappingSettings.ApplySnapping(wp, ref targetPos, out targetElement);
        if (targetElement is ScpEntityLinkPort targetPort)
        {
            // Links only when the point already sits on the port, meaning snapping would not move
            // it.
            if (targetPos.AlmostEqual(baseTargetPos))
            {
                ScpEntityLinkPort ownPort = GetEntityLinksPort(wp);
                ScpPortLinkerManager.TryLinkingPorts(new [] { ownPort, targetPort });
            }
        }
    }

    public ScpSimpleColumnGizmo InitializeGizmo(ScpTool toolOwner, ScpSimpleColumnVisualParams visualParams, EGizmoMode gizmoMode,
        List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings)
    {
        // Returns null without creating a gizmo when there is no segment to handle.
        if (mainSegment == null)
            return null;

        // Passing the current gizmo lets Create reuse it instead of building a second one.
        var gizmo = ScpSimpleColumnGizmo.Create(GetGizmo() as ScpSimpleColumnGizmo, transform, toolOwner, this, visualParams, gizmoMode, handlePositionConstraints, handleSnappingSettings);
        SetGizmo(gizmo);
        return gizmo;
    }

    // ENTITY METHODS


    public override ScpEntityKeyInfos GetKeyInfos()
    {
        // -1 stands for "no preset" in the saved key infos.
        int elementID = (columnPreset != null) ? columnPreset.GetElementID() : -1;
        return new ScpSimpleColumnKeyInfos(GetEntityID(), mainSegment.GetKeyInfos() as Scp3DSegmentKeyInfos, elementID, GetParentEntityID(), instanceParams.Clone());
    }

    public override void ResetEntity()
    {
        // Elements are cleared before the base reset.
        ClearColumnElements();
        base.ResetEntity();
    }

    /// <summary>
    /// Entity ID 12 gives "SimpleColumn12".
    /// </summary>
    public override string GetDefaultEntityName() => "SimpleColumn" + GetEntityID().ToString();

    public override void CreateEntityLinkPorts(ScpBuildingFloor buildingFloor)
    {
        // Existing ports are dropped first, so repeated calls do not duplicate them.
        DeleteEntityLinkPorts();

        // Main port
        entityLinksPorts.Add(new ScpPositionLinkPort(COLUMN_PORT, this, () => this, null, buildingFloor));
        // Central segment port
        entityLinksPorts.Add(new ScpPositionLinkPort(SEGMENT_PORT, this, GetMainSegment, new ScpSegmentSnapHandler(GetMainSegment), buildingFloor));

        // Also add the sub main segment points
        // Point A
        entityLinksPorts.Add(new ScpPositionLinkPort(POINT_A_PORT, this, () => GetMainSegment().GetPointA(), 
            new ScpWorldPointSnapHandler(() => GetMainSegment().GetPointA()), buildingFloor, new List<string> { SEGMENT_POINTS_GROUP }));
        // Point B
        entityLinksPorts.Add(new ScpPositionLinkPort(POINT_B_PORT, this, () => GetMainSegment().GetPointB(), 
            new ScpWorldPointSnapHandler(() => GetMainSegment().GetPointB()), buildingFloor, new List<string> { SEGMENT_POINTS_GROUP }));

        base.CreateEntityLinkPorts(buildingFloor);
    }

    public override List<IScpEntity> GetChildrenEntitiesFromWhichThisDepends()
    {
        var childEntities = base.GetChildrenEntitiesFromWhichThisDepends();
        // The segment is reported as a child this column depends on.
        if (mainSegment != null)
            childEntities.Add(mainSegment);
        return childEntities;
    }

    public override List<IScpEntity> GetModificationDependantEntities()
    {
        var childEntities = base.GetModificationDependantEntities();

        // Each element and its anchor point are reported so they are included in modifications of
        // the column; null elements are skipped.
        if (columnElements != null)
            foreach (var columnElement in columnElements)
            {
                if (columnElement == null)
                    continue;
                var originAnchor = columnElement?.GetOriginAnchor();
                if (originAnchor != null)
                    childEntities.Add(originAnchor);
                childEntities.Add(columnElement);
            }

        return childEntities;
    }

    public override void OnUpdateModification(IScpEntity sourceEntity)
    {
        // Constraints are reapplied before the rebuild is scheduled, so the elements follow the
        // constrained points.
        UpdateColumnConstraints();
        PlanColumnElementsUpdate();
        
        base.OnUpdateModification(sourceEntity);
    }

    public override void OnStartModification(IScpEntity sourceEntity)
    {
        base.OnStartModification(sourceEntity);
        // Preview mode during a modification stops UpdateColumnElements from deleting the column
        // while both points coincide.
        SetIsPreview(true);
    }

    public override void OnEndModification(IScpEntity sourceEntity)
    {
        // Leaving preview first means the scheduled rebuild deletes the column if its endpoints
        // ended up at the same place.
        SetIsPreview(false);
        UpdateColumnConstraints();
        PlanColumnElementsUpdate();
        
        base.OnEndModification(sourceEntity);
    }

    public override void OnInstantModification(IScpEntity sourceEntity)
    {
        // One-step modification: constraints and rebuild as at the end of a drag, without changing
        // preview state.
        UpdateColumnConstraints();
        PlanColumnElementsUpdate();
        
        base.OnInstantModification(sourceEntity);
    }
}
