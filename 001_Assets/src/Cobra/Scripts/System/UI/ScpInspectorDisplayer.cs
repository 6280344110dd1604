/*
 * Also refreshes the inspector, skipping that step when GetRef returns null.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ScpInspectorDisplayer : ScpUIDisplayer
{
	public override void RefreshUI()
	{
		base.RefreshUI();

		ScpInspector.GetRef()?.RefreshUI();
	}
}
