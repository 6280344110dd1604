/*
 * Groups the visual settings for a floor's helpers: the main border segments, the other border
 * segments and the handle points.
 */
using System;
using UnityEngine;

[Serializable]
public class ScpFloorObjectVisualParams {

	// Params visuels pour les aides
	public ScpSegmentVisualParams borderVisualParams;
	public ScpSegmentVisualParams mainBorderVisualParams;
	public ScpWorldPointVisualParams handlesVisualParams;

	public ScpFloorObjectVisualParams(ScpSegmentVisualParams newMainBorderVisualParams, ScpSegmentVisualParams newBorderVisualParams, ScpWorldPointVisualParams newHandlesVisualParams) {
		mainBorderVisualParams = newMainBorderVisualParams;
		borderVisualParams = newBorderVisualParams;
		handlesVisualParams = newHandlesVisualParams;
	}
	/// <summary>
	/// Builds a default instance of each so that no field starts out null.
	/// </summary>
	public ScpFloorObjectVisualParams() {
		mainBorderVisualParams = new ScpSegmentVisualParams();
		borderVisualParams = new ScpSegmentVisualParams();
		handlesVisualParams = new ScpWorldPointVisualParams();
	}

	public ScpFloorObjectVisualParams Clone() {
		// Calls Clone on each of the three params, passing the main border first to match the
		// constructor's argument order.
		return new ScpFloorObjectVisualParams(mainBorderVisualParams.Clone(), borderVisualParams.Clone(), handlesVisualParams.Clone());
	}
}
