/*
 * Stores surface filling params twice: once in one combined list and once in five lists split by
 * exact runtime type. Adding, removing and SetLibElements update both views together. Loading
 * copies the typed lists from a JSON resource and rebuilds the combined list from them in a fixed
 * type order. Saving first empties the combined list, then rebuilds it the same way after the base
 * save. Lookups, random picks and GetLibElements read the combined list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Michsky.UI.ModernUIPack;

[Serializable]
public class ScpSurfaceFillingParamLib : ScpLib
{
	public override string GetLibPath()
	{
		return surfaceFillingParamLibPath;
	}

	public override bool CanAddElement(ScpLibElement element)
	{
		return element is ScpSurfaceFillingParam;
	}

	public override List<ScpLibElement> GetLibElements()
	{
		// Returns a new list over the same elements, so callers can add or remove entries without
		// changing the library's own list.
		return new List<ScpLibElement>(surfaceFillingParams);
	}

	public override void SetLibElements(List<ScpLibElement> elements)
	{
		// All six lists are cleared first, so the call replaces the library's content rather than
		// merging into it.
		surfaceFillingParams.Clear();
		standardBrickFillingParams.Clear();
		dryStoneFillingParams.Clear();
		unifiedSurfaceFillingParams.Clear();
		rowBrickFillingParams.Clear();
		rawSurfaceFillingParams.Clear();
		foreach (ScpLibElement item in elements)
		{
			if (item is ScpSurfaceFillingParam fillingParam)
			{
				surfaceFillingParams.Add(fillingParam);

				// The match is on exact type, not inheritance. A subclass of one of these types
				// matches no branch and is kept only in the combined list.
				if (fillingParam.GetType() == typeof(StandardBrickFillingParam))
				{
					standardBrickFillingParams.Add((StandardBrickFillingParam)fillingParam);
				}
				else if (fillingParam.GetType() == typeof(DryStoneFillingParam))
				{
					dryStoneFillingParams.Add((DryStoneFillingParam)fillingParam);
				}
				else if (fillingParam.GetType() == typeof(ScpUnifiedSurfaceFillingParam))
				{
					unifiedSurfaceFillingParams.Add((ScpUnifiedSurfaceFillingParam)fillingParam);
				}
				else if (fillingParam.GetType() == typeof(ScpRowBrickFillingParam))
				{
					rowBrickFillingParams.Add((ScpRowBrickFillingParam)fillingParam);
				}
				else if (fillingParam.GetType() == typeof(ScpRawSurfaceFillingParam))
				{
					rawSurfaceFillingParams.Add((ScpRawSurfaceFillingParam)fillingParam);
				}
			}
		}
	}

	public override void AddLibElement(ScpLibElement libElementItem)
	{
		// Elements that are not surface filling params are ignored silently.
		if (!CanAddElement(libElementItem))
		{
			return;
		}

		AddSurfaceFillingParam((ScpSurfaceFillingParam)libElementItem);
	}

	public override void RemoveLibElement(ScpLibElement libElementItem)
	{
		if (libElementItem is ScpSurfaceFillingParam)
		{
			RemoveSurfaceFillingParam((ScpSurfaceFillingParam)libElementItem);
		}
	}

	public List<ScpSurfaceFillingParam> GetSurfaceFillingParams()
	{
		return surfaceFillingParams;
	}

	public ScpSurfaceFillingParam GetSurfaceFillingParamByID(int id)
	{
		return GetLibElementByID(id) as ScpSurfaceFillingParam;
	}

	public ScpSurfaceFillingParam GetRandomSurfaceFillingParam()
	{
		// An empty library returns null instead of calling Random.Range with an empty range.
		if (surfaceFillingParams.Count == 0)
		{
			return null;
		}

		// The integer Random.Range excludes its upper bound; with 3 params the index is 0, 1 or 2.
		return surfaceFillingParams[UnityEngine.Random.Range(0, surfaceFillingParams.Count)];
	}

	/* - Add element to library

		- Returns the ID of the added element or -1 if it is already in there
	*/
	public int AddSurfaceFillingParam(ScpSurfaceFillingParam newFillingParam)
	{
		// An element that is already present keeps its current ID and is not added a second time.
		if (surfaceFillingParams.Contains(newFillingParam))
		{
			return -1;
		}

		// Assign an ID to the new surface filling param
		newFillingParam.SetElementID(++maxID);
		surfaceFillingParams.Add(newFillingParam);

		if (newFillingParam.GetType() == typeof(StandardBrickFillingParam))
		{
			standardBrickFillingParams.Add((StandardBrickFillingParam)newFillingParam);
		}
		else if (newFillingParam.GetType() == typeof(DryStoneFillingParam))
		{
			dryStoneFillingParams.Add((DryStoneFillingParam)newFillingParam);
		}
		else if (newFillingParam.GetType() == typeof(ScpUnifiedSurfaceFillingParam))
		{
			unifiedSurfaceFillingParams.Add((ScpUnifiedSurfaceFillingParam)newFillingParam);
		}
		else if (newFillingParam.GetType() == typeof(ScpRowBrickFillingParam))
		{
			rowBrickFillingParams.Add((ScpRowBrickFillingParam)newFillingParam);
		}
		else if (newFillingParam.GetType() == typeof(ScpRawSurfaceFillingParam))
		{
			rawSurfaceFillingParams.Add((ScpRawSurfaceFillingParam)newFillingParam);
		}

		return maxID;
	}

	public void RemoveSurfaceFillingParamByID(int id)
	{
		// Neither -1 nor a value above the current max can belong to a stored element, so the
		// lookup is skipped.
		if (id == -1 || id > this.GetMaxID())
		{
			return;
		}

		ScpSurfaceFillingParam surfaceFillingParam = GetSurfaceFillingParamByID(id);

		if (surfaceFillingParam == null)
		{
			return;
		}

		RemoveSurfaceFillingParam(surfaceFillingParam);
	}

	public void RemoveSurfaceFillingParam(ScpSurfaceFillingParam surfaceFillingParam)
	{
		// Unknown params return early, so none of the typed lists is touched.
		if (!surfaceFillingParams.Contains(surfaceFillingParam))
		{
			return;
		}

		surfaceFillingParams.Remove(surfaceFillingParam);

		if (surfaceFillingParam.GetType() == typeof(StandardBrickFillingParam))
		{
			standardBrickFillingParams.Remove((StandardBrickFillingParam)surfaceFillingParam);
		}
		else if (surfaceFillingParam.GetType() == typeof(DryStoneFillingParam))
		{
			dryStoneFillingParams.Remove((DryStoneFillingParam)surfaceFillingParam);
		}
		else if (surfaceFillingParam.GetType() == typeof(ScpUnifiedSurfaceFillingParam))
		{
			unifiedSurfaceFillingParams.Remove((ScpUnifiedSurfaceFillingParam)surfaceFillingParam);
		}
		else if (surfaceFillingParam.GetType() == typeof(ScpRowBrickFillingParam))
		{
			rowBrickFillingParams.Remove((ScpRowBrickFillingParam)surfaceFillingParam);
		}
		else if (surfaceFillingParam.GetType() == typeof(ScpRawSurfaceFillingParam))
		{
			rawSurfaceFillingParams.Remove((ScpRawSurfaceFillingParam)surfaceFillingParam);
		}
	}

	/// <summary>
	/// Returns the ID of the first param whose name matches. Nothing here forces names to be
	/// unique. Returns -1 when no name matches.
	/// </summary>
	public int GetSurfaceFillingParamIDByName(string name)
	{
		foreach (ScpSurfaceFillingParam fillingParams in surfaceFillingParams)
		{
			if (fillingParams.GetElementName() == name)
			{
				return fillingParams.GetElementID();
			}
		}
		return -1;
	}

	/* - Load and Save

	*/
	protected override ScpLib GetSavedLib()
	{
		return ScpJsonSaver.LoadSavedJsonObjectFromResources<ScpSurfaceFillingParamLib>(GetLibPath());
	}

	private void PrepareForSave()
	{
		surfaceFillingParams.Clear();
	}

	public override void SaveLib()
	{
		// The combined list is empty while base.SaveLib runs, and OnLoad rebuilds it afterwards.
		// The rebuild groups params by type. If a dry stone param is added before a standard brick
		// param, the standard brick param comes first after a save.
		PrepareForSave();

		base.SaveLib();
		OnLoad();
	}

	public override void LoadLib()
	{
		// CopyFrom ignores a null result. In that case OnLoad rebuilds the combined list from the
		// typed lists already in memory.
		ScpSurfaceFillingParamLib loadedLib = ScpJsonSaver.LoadSavedJsonObjectFromResources<ScpSurfaceFillingParamLib>(surfaceFillingParamLibPath);
		CopyFrom(loadedLib);
		OnLoad();
	}

	/// <summary>
	/// Rebuilds the combined list in this fixed order: standard brick, dry stone, unified, row
	/// brick, raw. This order decides the position of each param after a load or a save.
	/// </summary>
	private void OnLoad()
	{
		surfaceFillingParams.Clear();

		foreach (StandardBrickFillingParam standardBrickFillingParam in standardBrickFillingParams)
		{
			surfaceFillingParams.Add(standardBrickFillingParam);
		}

		foreach (DryStoneFillingParam dryStoneFillingParam in dryStoneFillingParams)
		{
			surfaceFillingParams.Add(dryStoneFillingParam);
		}

		foreach (ScpUnifiedSurfaceFillingParam unifiedSurfaceFillingParam in unifiedSurfaceFillingParams)
		{
			surfaceFillingParams.Add(unifiedSurfaceFillingParam);
		}

		foreach (ScpRowBrickFillingParam rowBrickFillingParam in rowBrickFillingParams)
		{
			surfaceFillingParams.Add(rowBrickFillingParam);
		}

		foreach (ScpRawSurfaceFillingParam rawSurfaceFillingParam in rawSurfaceFillingParams)
		{
			surfaceFillingParams.Add(rawSurfaceFillingParam);
		}

		UpdateMaxID();
	}

	/*
		- CopyFrom

		Copies all the values of the other surfaceFillingLib to this one. Used for loading
	*/
	public void CopyFrom(ScpSurfaceFillingParamLib other)
	{
		if (other == null)
		{
			return;
		}

		// The combined list is left empty here and is filled only by the OnLoad call that follows
		// in LoadLib.
		surfaceFillingParams = new List<ScpSurfaceFillingParam>();

		dryStoneFillingParams = new List<DryStoneFillingParam>();
		// Only the element references are copied into the new lists, so both libraries share the
		// same param objects.
		foreach (DryStoneFillingParam fillingParam in other.dryStoneFillingParams)
		{
			dryStoneFillingParams.Add(fillingParam);
		}

		standardBrickFillingParams = new List<StandardBrickFillingParam>();
		foreach (StandardBrickFillingParam fillingParam in other.standardBrickFillingParams)
		{
			standardBrickFillingParams.Add(fillingParam);
		}

		unifiedSurfaceFillingParams = new List<ScpUnifiedSurfaceFillingParam>();
		foreach (ScpUnifiedSurfaceFillingParam fillingParam in other.unifiedSurfaceFillingParams)
		{
			unifiedSurfaceFillingParams.Add(fillingParam);
		}

		rowBrickFillingParams = new List<ScpRowBrickFillingParam>();
		foreach (ScpRowBrickFillingParam fillingParam in other.rowBrickFillingParams)
		{
			rowBrickFillingParams.Add(fillingParam);
		}

		rawSurfaceFillingParams = new List<ScpRawSurfaceFillingParam>();
		foreach (ScpRawSurfaceFillingParam fillingParam in other.rawSurfaceFillingParams)
		{
			rawSurfaceFillingParams.Add(fillingParam);
		}
	}

	/* - Attributes
	*/
	[SerializeField]
	public List<ScpSurfaceFillingParam> surfaceFillingParams = new();

	/// <summary>
	/// The typed lists are the source that OnLoad rebuilds from. Each holds only elements whose
	/// exact runtime type matches its element type.
	/// </summary>
	[SerializeField]
	public List<StandardBrickFillingParam> standardBrickFillingParams = new();

	[SerializeField]
	public List<DryStoneFillingParam> dryStoneFillingParams = new();

	[SerializeField]
	public List<ScpUnifiedSurfaceFillingParam> unifiedSurfaceFillingParams = new();

	[SerializeField]
	public List<ScpRowBrickFillingParam> rowBrickFillingParams = new();

	[SerializeField]
	public List<ScpRawSurfaceFillingParam> rawSurfaceFillingParams = new();


	/* - Serialization and Deserialization static Values
	*/
	static string surfaceFillingParamLibPath = "Assets/Resources/Save/SurfaceFillingParamLib.json";
}
