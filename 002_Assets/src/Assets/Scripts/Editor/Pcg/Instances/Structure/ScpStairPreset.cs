/*
 * A library entry describing a stair style: a filling parameter ID, a default step height and a
 * default thickness, plus a preview image. The preview is loaded lazily from Resources at a path
 * built from the element ID and then cached, and a sprite can be made from it.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScpStairPreset : ScpLibElement
{
  public const string PREVIEW_TEXTURE_PATH_FROM_RESOURCES = "ScreenShots/StairPreview/";
  public const string PREVIEW_TEXTURE_SUFFIX = "_preview";
  [SerializeField]
  private int fillingParamID = -1;
  [SerializeField]
  private float defaultStepHeight = 0.2f;
  [SerializeField]
  private float defaultStairThickness = -1f;
  /// <summary>
  /// Private and lacking SerializeField, so Unity serialization skips it and the texture is
  /// reloaded after deserialization.
  /// </summary>
  private Texture2D cachedPreviewTexture;

  public ScpStairPreset(
    int entityID,
    string name,
    string description,
    List<int> categories,
    int fillingParamID,
    float defaultStepHeight,
    float defaultStairThickness)
    : base(entityID, name, description, categories)
  {
    this.fillingParamID = fillingParamID;
    this.defaultStepHeight = defaultStepHeight;
    this.defaultStairThickness = defaultStairThickness;
  }

  public int GetFillingParamID() => this.fillingParamID;

  public void SetFillingParamID(int fillingParamID) => this.fillingParamID = fillingParamID;

  public float GetDefaultStepHeight() => this.defaultStepHeight;

  public void SetDefaultStepHeight(float defaultStepHeight) => this.defaultStepHeight = defaultStepHeight;

  public float GetDefaultStairThickness() => this.defaultStairThickness;

  public void SetDefaultStairThickness(float defaultStairThickness) => this.defaultStairThickness = defaultStairThickness;

  public Texture2D GetPreviewTexture()
  {
    // If the load finds no texture, the field stays null and every later call tries to load it
    // again.
    if (this.cachedPreviewTexture == null)
      this.LoadPreviewTexture();
    return this.cachedPreviewTexture;
  }

  /// <summary>
  /// An element ID of 7 gives "ScreenShots/StairPreview/7_preview", a path relative to a Resources
  /// folder without a file extension.
  /// </summary>
  public string GetPreviewTexturePathFromResources() => ScpStairPreset.PREVIEW_TEXTURE_PATH_FROM_RESOURCES + this.GetElementID().ToString() + ScpStairPreset.PREVIEW_TEXTURE_SUFFIX;

  private void LoadPreviewTexture() => this.cachedPreviewTexture = Resources.Load<Texture2D>(this.GetPreviewTexturePathFromResources());

  public Sprite GetPreviewSprite()
  {
    Texture2D previewTexture = this.GetPreviewTexture();
    // A new sprite covering the whole texture with a centered pivot is created on every call; null
    // is returned when no preview exists.
    return previewTexture == null ? null : Sprite.Create(previewTexture, new Rect(0.0f, 0.0f, (float) previewTexture.width, (float) previewTexture.height), new Vector2(0.5f, 0.5f));
  }
}
