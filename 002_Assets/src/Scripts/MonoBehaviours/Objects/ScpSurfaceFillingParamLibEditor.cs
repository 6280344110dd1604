/*
 * Lets param lists edited in the Inspector be pushed into the shared surface filling library and
 * saved. Start fetches the library from ScpLibManager, so the add and save methods need Start to
 * have run first. The add method feeds three of the local lists into the library, and the save
 * method rebuilds the library's combined list as part of saving.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Michsky.UI.ModernUIPack;
using TMPro;

public class ScpSurfaceFillingParamLibEditor : MonoBehaviour
{
	/* - Object Selection, Loading and Updating
	*/
	[SerializeField]
	ScpSurfaceFillingParamLib surfaceFillingParamLib;


	/* - MonoBehavior methods
	*/
	protected void Start()
    {
		surfaceFillingParamLib = ScpLibManager.GetSurfaceFillingParamLib();
    }

	/// <summary>
	/// Adds the dry stone, standard brick and unified lists in that order. Params already in the
	/// library get -1 back and are skipped, so calling this twice adds nothing new.
	/// </summary>
	public void AddStandardBrickFillingParam()
	{
		foreach (DryStoneFillingParam fillingParam in dryStoneFillingParams)
		{
			surfaceFillingParamLib.AddSurfaceFillingParam(fillingParam);
		}

		foreach (StandardBrickFillingParam fillingParam in standardBrickFillingParams)
		{
			surfaceFillingParamLib.AddSurfaceFillingParam(fillingParam);
		}

		foreach (ScpUnifiedSurfaceFillingParam fillingParam in unifiedSurfaceFillingParams)
		{
			surfaceFillingParamLib.AddSurfaceFillingParam(fillingParam);
		}
	}

	/* - Save
	*/
	public void SaveSurfaceFillingParamLib()
	{
		// Saving empties and then rebuilds the library's combined list, so its order afterwards
		// follows type grouping, not the order of insertion.
		surfaceFillingParamLib.SaveLib();
	}

	/* - Attributes
	*/
	[SerializeField]
	private List<StandardBrickFillingParam> standardBrickFillingParams = new();

	[SerializeField]
	private List<DryStoneFillingParam> dryStoneFillingParams = new();

	[SerializeField]
	private List<ScpUnifiedSurfaceFillingParam> unifiedSurfaceFillingParams = new();
}
