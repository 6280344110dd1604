/*
 * Stores the stair presets as a serialized list and adapts it to the generic library API,
 * accepting only ScpStairPreset elements. It is saved at a JSON path and reloaded through the JSON
 * saver from Resources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScpStairPresetLib : ScpLib
{
  [SerializeField]
  private List<ScpStairPreset> stairPresets = new List<ScpStairPreset>();

  public override string GetLibPath() => "Assets/Resources/Save/StairPresetLib.json";

  public override bool CanAddElement(ScpLibElement element) => element is ScpStairPreset;

  /// <summary>
  /// Returns a new list holding the same preset objects.
  /// </summary>
  public override List<ScpLibElement> GetLibElements() => this.stairPresets.ConvertAll<ScpLibElement>(x => x);

  /// <summary>
  /// The explicit cast throws if any element is not a stair preset.
  /// </summary>
  public override void SetLibElements(List<ScpLibElement> elements) => this.stairPresets = elements.ConvertAll<ScpStairPreset>(x => (ScpStairPreset) x);

  public override void AddLibElement(ScpLibElement libElementItem)
  {
    if (!this.CanAddElement(libElementItem))
      return;
    int elementId = libElementItem.GetElementID();
    // maxID only grows: it tracks the highest ID ever added and is not lowered when an element is
    // removed.
    if (elementId > this.maxID)
      this.maxID = elementId;
    // Nothing checks for duplicates, so adding the same preset twice stores it twice.
    this.stairPresets.Add(libElementItem as ScpStairPreset);
  }

  public override void RemoveLibElement(ScpLibElement libElementItem)
  {
    // The type check is reused so non-preset elements are ignored.
    if (!this.CanAddElement(libElementItem))
      return;
    ScpStairPreset scpStairPreset = libElementItem as ScpStairPreset;
    if (scpStairPreset == null || !this.stairPresets.Contains(scpStairPreset))
      return;
    this.stairPresets.Remove(scpStairPreset);
  }

  /// <summary>
  /// This is the live list, so changes made by callers change the library.
  /// </summary>
  public List<ScpStairPreset> GetStairPresets() => this.stairPresets;

  protected override ScpLib GetSavedLib() => ScpJsonSaver.LoadSavedJsonObjectFromResources<ScpStairPresetLib>(this.GetLibPath());
}
