/*
 * Stores a column preset as a library element: how it rotates, the allowed range of its
 * cross-section dimensions, and the list of element presets it can use. The length helpers scan
 * that list, filtered by end or middle type, to find the smallest minimum and the largest maximum
 * length. The preview image is loaded lazily from Resources by a path built from the element ID.
 * It is cached in a private field without [SerializeField], so Unity serialization skips it.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScpSimpleColumnPreset : ScpLibElement
{
  /// <summary>
  /// These initializers only matter when the parameterized constructor is not used, for example on
  /// deserialization. The constructor overwrites all three values, and the editor creates new
  /// presets with step and offset set to 0.
  /// </summary>
  [SerializeField] private ERotationMode rotationMode = ERotationMode.FIXED;
  [SerializeField] private float rotationStep = 90;
  [SerializeField] private float rotationMaxOffset = 90;
  /// <summary>
  /// Has no initializer, so it starts at the enum's zero value until it is set.
  /// </summary>
  [SerializeField] private EColumnDimensionsMode dimensionsMode;
  [SerializeField] private Vector2 minDimensions;
  [SerializeField] private Vector2 maxDimensions;
  /// <summary>
  /// The constructor and SetColumnElements store the caller's list itself, not a copy. Changes made
  /// through either reference show in both.
  /// </summary>
  [SerializeField] private List<ScpColumnElementPreset> columnElements = new List<ScpColumnElementPreset>();

  /// <summary>
  /// For element ID 7, the path becomes "ScreenShots/ColumPresetPreview/7_preview". Resources.Load
  /// reads it relative to a Resources folder, with no file extension.
  /// </summary>
  public const string PREVIEW_TEXTURE_PATH_FROM_RESOURCES = "ScreenShots/ColumPresetPreview/";
  public const string PREVIEW_TEXTURE_SUFFIX = "_preview";
  private Texture2D cachedPreviewTexture;

  #region Accessors
  public ERotationMode GetRotationMode() { return rotationMode; }
  public void SetRotationMode(ERotationMode rotationMode) { this.rotationMode = rotationMode; }

  public float GetRotationStep() { return rotationStep; }
  public void SetRotationStep(float rotationStep) { this.rotationStep = rotationStep; }
  public float GetRotationMaxOffset() { return rotationMaxOffset; }
  public void SetRotationMaxOffset(float rotationMaxOffset) { this.rotationMaxOffset = rotationMaxOffset; }


  public EColumnDimensionsMode GetDimensionsMode() { return dimensionsMode; }
  public void SetDimensionsMode(EColumnDimensionsMode dimensionsMode) { this.dimensionsMode = dimensionsMode; }
  public Vector2 GetMinDimensions() { return minDimensions; }
  /// <summary>
  /// The FIXED rule is applied only here, when the minimum is set. The mode must therefore be FIXED
  /// before this call for the maximum to follow.
  /// </summary>
  public void SetMinDimensions(Vector2 minDimensions)
  {
    this.minDimensions = minDimensions;

    if (dimensionsMode == EColumnDimensionsMode.FIXED) // If fixed dimensions
      SetMaxDimensions(minDimensions); // Force maxDimensions to be equal to minDimensions as they cannot be different
  }
  public Vector2 GetMaxDimensions() { return maxDimensions; }
  public void SetMaxDimensions(Vector2 maxDimensions) { this.maxDimensions = maxDimensions; }


  public List<ScpColumnElementPreset> GetColumnElements() { return columnElements; }
  public void SetColumnElements(List<ScpColumnElementPreset> columnElements) { this.columnElements = columnElements; }
  /// <summary>
  /// Contains compares by reference, because ScpColumnElementPreset does not override Equals. Two
  /// presets with equal values can both be added, but the same instance only once.
  /// </summary>
  public void AddColumnElement(ScpColumnElementPreset columnElementPreset)
  {
    if (columnElements.Contains(columnElementPreset))
      return;

    columnElements.Add(columnElementPreset);
  }
  /// <summary>
  /// List.Remove drops only the first matching reference. AddColumnElement keeps each instance at
  /// most once.
  /// </summary>
  public void RemoveColumnElement(ScpColumnElementPreset columnElementPreset)
  {
    if (!columnElements.Contains(columnElementPreset))
      return;

    columnElements.Remove(columnElementPreset);
  }

  #region Column Elements Accessors
  /// <summary>
  /// Returns float.MaxValue when no element passes the filter, for example on an empty list.
  /// Example: MIDDLE min 1, END min 0.5 and another type with min 2 give 0.5 for end pieces and 1
  /// for middle pieces.
  /// </summary>
  public float GetMinPossibleLength(bool isEndPiece)
  {
    float minLength = float.MaxValue;
    foreach (ScpColumnElementPreset columnElement in columnElements)
    {
      // Skip end pieces if we want a middle column element
      if (!isEndPiece && (columnElement.GetElementType() == EColumnElementType.END))
        continue;
      // Skip middle pieces if we want an end column element
      if (isEndPiece && (columnElement.GetElementType() == EColumnElementType.MIDDLE))
        continue;

      if (columnElement.GetMinLength() < minLength)
        minLength = columnElement.GetMinLength();
    }

    return minLength;
  }
  /// <summary>
  /// Starts at 0, so it returns 0 when no element passes the filter. A maximum of 0 or below never
  /// replaces it.
  /// </summary>
  public float GetMaxPossibleLength(bool isEndPiece)
  {
    float maxLength = 0;
    foreach (ScpColumnElementPreset columnElement in columnElements)
    {
      // Skip end pieces if we want a middle column element
      if (!isEndPiece && (columnElement.GetElementType() == EColumnElementType.END))
        continue;
      // Skip middle pieces if we want an end column element
      if (isEndPiece && (columnElement.GetElementType() == EColumnElementType.MIDDLE))
        continue;

      if (columnElement.GetMaxLength() > maxLength)
        maxLength = columnElement.GetMaxLength();
    }

    return maxLength;
  }
  #endregion
  // Preview texture
  public string GetPreviewTexturePathFromResources()
  {
    return PREVIEW_TEXTURE_PATH_FROM_RESOURCES + GetElementID() + PREVIEW_TEXTURE_SUFFIX;
  }
  /// <summary>
  /// Resources.Load returns null when no asset is found. The cache then stays null, and every later
  /// call tries the load again.
  /// </summary>
  public Texture2D GetPreviewTexture()
  {
    if (cachedPreviewTexture == null)
      LoadPreviewTexture();

    return cachedPreviewTexture;
  }
  /// <summary>
  /// Lets a caller supply the texture directly. Passing null makes the next GetPreviewTexture call
  /// load from Resources again.
  /// </summary>
  public void SetCachedPreviewTexture(Texture2D cachedPreviewTexture)
  {
    this.cachedPreviewTexture = cachedPreviewTexture;
  }
  private void LoadPreviewTexture()
  {
    cachedPreviewTexture = Resources.Load<Texture2D>(GetPreviewTexturePathFromResources());
  }
  /// <summary>
  /// Builds a new Sprite on every call. The sprite covers the whole texture with a centred pivot,
  /// or is null when there is no texture.
  /// </summary>
  public Sprite GetPreviewSprite()
  {
    Texture2D previewTexture = GetPreviewTexture();

    if (previewTexture == null)
      return null;

    return Sprite.Create(GetPreviewTexture(), new Rect(0, 0, previewTexture.width, previewTexture.height), new Vector2(0.5f, 0.5f));
  }
  #endregion

  public ScpSimpleColumnPreset(int columnPresetID, string name, string description, List<int> categories, ERotationMode rotationMode, float rotationStep, float rotationMaxOffset, EColumnDimensionsMode dimensionsMode, Vector2 minDimensions, Vector2 maxDimensions, List<ScpColumnElementPreset> columnElements) : base(columnPresetID, name, description, categories)
  {
    this.rotationMode = rotationMode;
    this.rotationStep = rotationStep;
    this.rotationMaxOffset = rotationMaxOffset;
    this.dimensionsMode = dimensionsMode;
    this.minDimensions = minDimensions;
    this.maxDimensions = maxDimensions;
    this.columnElements = columnElements;
  }
}
