/*
 * A library of simple column presets, kept in one JSON file under Assets/Resources. It accepts
 * only ScpSimpleColumnPreset elements, raises maxID as elements are added, and loads its saved
 * copy from the same path through ScpJsonSaver.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScpSimpleColumnPresetLib : ScpLib
{
  [SerializeField] private List<ScpSimpleColumnPreset> simpleColumnPresets = new List<ScpSimpleColumnPreset>();

  #region Getters & Setters
  public override string GetLibPath() { return "Assets/Resources/Save/SimpleColumnPresetLib.json"; }

  public override bool CanAddElement(ScpLibElement element)
  {
    return element is ScpSimpleColumnPreset;
  }

  public override List<ScpLibElement> GetLibElements()
  {
    // List.ConvertAll returns a new list, so adding to or removing from the result does not change
    // the library.
    return simpleColumnPresets.ConvertAll(x => (ScpLibElement)x);
  }
  public override void SetLibElements(List<ScpLibElement> elements)
  {
    // The cast throws InvalidCastException if any element is another type. This method does not
    // update maxID.
    simpleColumnPresets = elements.ConvertAll(x => (ScpSimpleColumnPreset)x);
  }
  #endregion

  #region Lib Manipulation

  public override void AddLibElement(ScpLibElement libElementItem)
  {
    if (!CanAddElement(libElementItem))
      return;

    int id = libElementItem.GetElementID();
    // maxID only grows: RemoveLibElement leaves it as it is.
    if(id > maxID)
      maxID = id;

    // There is no duplicate check, so the same preset can be added more than once.
    simpleColumnPresets.Add((ScpSimpleColumnPreset)libElementItem);
  }

  public override void RemoveLibElement(ScpLibElement libElementItem)
  {
    if (!CanAddElement(libElementItem))
      return;

    ScpSimpleColumnPreset element = libElementItem as ScpSimpleColumnPreset;
    if (element == null)
      return;

    if (simpleColumnPresets.Contains(element))
      simpleColumnPresets.Remove(element);
  }

  #endregion

  protected override ScpLib GetSavedLib()
  {
    return ScpJsonSaver.LoadSavedJsonObjectFromResources<ScpSimpleColumnPresetLib>(GetLibPath());
  }

}
