using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One element placed along a ScpSimpleColumn. It owns its design spawner and origin anchor, and
/// Delete removes both. The setters that call UpdateSize, UpdateRotation or UpdateDesign use
/// designSpawner, so they need SetupSpawner to have run first.
/// </summary>
public class ScpColumnElementInstance : ScpMBEntity
{
  // Main properties
  private ScpSimpleColumn column;
  private ScpDesignSpawner designSpawner;
  private ScpColumnElementPreset columnElementPreset;

  // Positoning properties
  private ScpWorldPoint originAnchor;
  private float baseLength; // Base length of the bare element based solely on preset length (or max or min length for cropped elements), the element might need to be cropped to fit the column, i.e the remaining columnspace is smaller than the baseLength, the adaptedLength is then used to give the correct length to the spawner to adapt the element to the column
  private float adaptedLength; // Actual length of the element after cropping, if no cropping is needed, this is the same as baseLength
  private float localRotation;
  private Vector2 dimensions;
  private float marginFactor; // Factor to multiply the length of the element to get the actual space it takes on the column, this is useful for elements that have a margin, such as the end pieces of the column, this allow to have the last element be a bit bigger than the actual length of the element, so that it can be more easily aligned with the column

  // Content properties
  private int designID;
  private bool isEndElement;

  #region Accessors
  public ScpColumnElementPreset GetColumnElementPreset() { return columnElementPreset; }
  public ScpSimpleColumn GetColumn() { return column; }
  public ScpWorldPoint GetOriginAnchor() { return originAnchor; }
  public float GetBaseLength() { return baseLength; }
  /// <summary>
  /// Space on the column before cropping. For example, baseLength 2 with marginFactor 1.1 gives
  /// 2.2, and an end element in FULL_LENGTH mode gives 1.1.
  /// </summary>
  public float GetBaseOccupiedSpace(EColumnLengthMode columnLengthMode)
  {
    // Last element of the column is half the size of the other elements if the column type is center
    if (columnLengthMode == EColumnLengthMode.FULL_LENGTH && isEndElement)
      return (GetBaseLength() * GetMarginFactor()) / 2;

    return GetBaseLength() * GetMarginFactor();
  }
  /// <summary>
  /// Same rule as GetBaseOccupiedSpace, but it uses the cropped length.
  /// </summary>
  public float GetAdaptedOccupiedSpace(EColumnLengthMode columnLengthMode)
  {
    // Last element of the column is half the size of the other elements if the column type is center
    if (columnLengthMode == EColumnLengthMode.FULL_LENGTH && isEndElement)
      return (GetAdaptedLength() * GetMarginFactor()) / 2;

    return GetAdaptedLength() * GetMarginFactor();
  }
  public float GetAdaptedLength() { return adaptedLength; }
  public float GetLocalRotation() { return localRotation; }
  public Vector2 GetDimensions() { return dimensions; }
  public float GetMarginFactor() { return marginFactor; }
  public int GetDesignID() { return designID; }
  public ScpDesignSpawner GetDesignSpawner() { return designSpawner; }
  public bool IsEndElement() { return isEndElement; }

  /// <summary>
  /// Resets adaptedLength to the new base, which drops any earlier cropping. Call SetAdaptedLength
  /// afterwards to crop again.
  /// </summary>
  public void SetBaseLength(float newBaseLength)
  {
    baseLength = newBaseLength;
    adaptedLength = baseLength;
    UpdateSize();
  }
  public void SetAdaptedLength(float newAdaptedLength)
  {
    adaptedLength = newAdaptedLength;
    UpdateSize();
  }
  public void SetLocalRotation(float localRotation)
  {
    this.localRotation = localRotation;
    UpdateRotation();
  }
  public void SetDimensions(Vector2 dimensions)
  {
    this.dimensions = dimensions;
    UpdateSize();
  }
  public void SetDesignID(int designID)
  {
    this.designID = designID;
    UpdateDesign();
  }
  /// <summary>
  /// Triggers no update. The occupied-space getters read the flag on their next call.
  /// </summary>
  public void SetIsEndElement(bool isEndElement)
  {
    this.isEndElement = isEndElement;
  }


  public override void SetIsPreview(bool isPreview)
  {
    base.SetIsPreview(isPreview);
    designSpawner?.SetIsPreview(isPreview);
  }

  // Visibility methods
  public override void SetIsVisible(bool newIsVisible)
  {
    base.SetIsVisible(newIsVisible);
    designSpawner?.gameObject.SetActive(newIsVisible); // Actually useless as parent has been set it is already disabled, but just in case
  }
  #endregion

  /// <summary>
  /// Reuses existingColumnElementInstance when one is given. Otherwise it creates a GameObject with
  /// a spawner component chosen by isCompositeDesign. Properties are set before Initialize because
  /// SetupSpawner reads designID, originAnchor, dimensions, adaptedLength and localRotation.
  /// </summary>
  public static ScpColumnElementInstance Create(ScpColumnElementInstance existingColumnElementInstance, Transform parent, ScpColumnElementPreset columnElementPreset, ScpSimpleColumn column, ScpWorldPoint originAnchor, float baseLength, float adaptedLength, float localRotation, Vector2 dimensions, float marginFactor, int designID, bool isCompositeDesign, bool isEndElement, int entityID = -1, bool shouldRegisterEntity = false)
  {
    // Started and ended at once, so this counts one call per Create.
    ScpProfiler.StartMeasurement("Create column element instance_count", EMeasurementMode.COUNT);

    ScpProfiler.EndCurrentMeasurement();

    if (existingColumnElementInstance == null)
    {
      ScpProfiler.StartMeasurement("Create game object with script", EMeasurementMode.SUM);

      existingColumnElementInstance = new GameObject("Column Element Instance").AddComponent<ScpColumnElementInstance>();

      ScpProfiler.EndCurrentMeasurement();

      ScpProfiler.StartMeasurement("Add spawner", EMeasurementMode.SUM);

      if (isCompositeDesign)
        existingColumnElementInstance.gameObject.AddComponent<ScpCompositeDesignSpawner>();
      else
        existingColumnElementInstance.gameObject.AddComponent<ScpDesignItemSpawner>();

      ScpProfiler.EndCurrentMeasurement();
    }

    ScpProfiler.StartMeasurement("Set parent", EMeasurementMode.SUM);

    // With a null parent the transform is left where it is. UpdateRotation later reads
    // transform.parent, so it needs a parent by then.
    if (parent != null)
      existingColumnElementInstance.transform.SetParent(parent);

    ScpProfiler.EndCurrentMeasurement();

    ScpProfiler.StartMeasurement("Initialize", EMeasurementMode.SUM);

    // Managing entity specifics
    existingColumnElementInstance.SetEntityID(entityID);
    existingColumnElementInstance.SetShouldRegisterEntity(shouldRegisterEntity);

    existingColumnElementInstance.SetProperties(columnElementPreset, column, originAnchor, baseLength, adaptedLength, localRotation, dimensions, marginFactor, designID, isEndElement);

    existingColumnElementInstance.CreateModificationEventTree();
    existingColumnElementInstance.Initialize();

    ScpProfiler.EndCurrentMeasurement();

    return existingColumnElementInstance;
  }

  // Initialization
  public void SetProperties(ScpColumnElementPreset columnElementPreset, ScpSimpleColumn column, ScpWorldPoint originAnchor, float baseLength, float adaptedLength, float localRotation, Vector2 dimensions, float marginFactor, int designID, bool isEndElement)
  {
    this.columnElementPreset = columnElementPreset;
    this.column = column;
    this.originAnchor = originAnchor;
    this.baseLength = baseLength;
    this.adaptedLength = adaptedLength;
    this.localRotation = localRotation;
    this.dimensions = dimensions;
    this.marginFactor = marginFactor;
    this.designID = designID;
    this.isEndElement = isEndElement;

    SetProperties(column, "");
  }
  public override void Initialize()
  {
    // Assigns designSpawner. Before this, every Update* method dereferences null.
    SetupSpawner();

    base.Initialize();
  }
  public void SetupSpawner()
  {
    designSpawner = GetComponent<ScpDesignSpawner>(); // Not rebuilt, just initialized from the prefab (which might have containded the spawner designSpawner before), used in the create method 

    ScpDesignItem designItem = ScpDesignItem.GetDesignItem(designID);

    // The length goes on the Y axis and the dimensions go on X and Z. Only localRotation about Y
    // is applied here, and UpdateRotation later sets the full alignment.
    designSpawner = ScpDesignItemSpawner.Create(designSpawner as ScpDesignItemSpawner, this, designItem, originAnchor, new Vector3(dimensions.x, adaptedLength, dimensions.y), Quaternion.Euler(0, localRotation, 0), -1, false);
  }

  public override void Delete()
  {
    // The owned spawner and anchor are deleted before the base entity.
    designSpawner?.Delete();
    originAnchor?.Delete();

    base.Delete();
  }

  public void UpdateSpawner()
  {
    designSpawner.UpdateSpawner();
  }
  public void UpdateColumnElement()
  {
    ScpProfiler.StartMeasurement("Update transform", EMeasurementMode.NORMAL);

    // The transform is updated before the spawner, so the spawner refreshes with the new size and
    // rotation.
    UpdatePosition();
    UpdateSize();
    UpdateRotation();

    ScpProfiler.EndCurrentMeasurement();

    ScpProfiler.StartMeasurement("Update design", EMeasurementMode.NORMAL);

    UpdateSpawner();

    ScpProfiler.EndCurrentMeasurement();
  }

  private void UpdatePosition()
  {
    transform.position = originAnchor.GetWorldPosition();
  }
  private void UpdateSize()
  {
    Vector3 desiredLocalSize = new Vector3(dimensions.x, adaptedLength, dimensions.y);

    designSpawner.SetDesiredLocalSize(desiredLocalSize);
  }
  private void UpdateRotation()
  {
    // Create rotation such that the local y axis of the column element is aligned with the column main segment
    Vector3 upDirection = column.GetMainSegment().GetWorldDirection();
    Quaternion desiredWorldRotation = Quaternion.LookRotation(upDirection);
    // This is to prevent Look direction being zero, in which case the rotation is not computable (up and forward are then the same direction), typically when the tracks are horizontal 
    if (upDirection.AlmostEqual(Vector3.up))
      desiredWorldRotation = Quaternion.LookRotation(transform.parent.forward, upDirection) * Quaternion.Euler(90, 0, 0);

    // LookRotation points local Z along the segment. The extra 90 degrees about X turns local Y
    // onto that direction.
    desiredWorldRotation *= Quaternion.Euler(90, 0, 0);

    // Give it the local rotation for altitude (to align with tracks)
    Quaternion desiredLocalRotation = Quaternion.Inverse(transform.parent.rotation) * desiredWorldRotation * Quaternion.Euler(0, localRotation, 0);

    designSpawner.SetDesiredLocalRotation(desiredLocalRotation);
  }
  private void UpdateDesign()
  {
    designSpawner.ChangeDesign(designID);
  }

  #region Entity Management

  public override string GetDefaultEntityName()
  {
    return ("ColumnElementInstance" + GetEntityID());
  }

  public override List<IScpEntity> GetChildrenEntitiesFromWhichThisDepends()
  {
    List<IScpEntity> childrenEntities = base.GetChildrenEntitiesFromWhichThisDepends();

    // Declares the anchor as a dependency of this element.
    if (originAnchor != null)
      childrenEntities.Add(originAnchor);

    return childrenEntities;
  }

  public override List<IScpEntity> GetModificationDependantEntities()
  {
    List<IScpEntity> modificationDependantEntities = base.GetModificationDependantEntities();

    // Declares the spawner as dependent on modifications of this element.
    if (designSpawner != null)
      modificationDependantEntities.Add(designSpawner);

    return modificationDependantEntities;
  }
  #endregion
}
