/*
 * Bundles the four visual parameter sets used to draw a wall: its base segment in active and
 * passive form, its border and its handles.
 */
using System;
using UnityEngine;

/// <summary>
/// Hosts multiple small Visual Params struct that are used for the different part (segments) of the wall when drawn.
/// </summary>
[Serializable]
public class ScpWallVisualParams
{
    public ScpSegmentVisualParams baseSegmentVisualParams;
    public ScpSegmentVisualParams baseSegmentPasiveVisualParams;
    public ScpSegmentVisualParams borderVisualParams;
    public ScpWorldPointVisualParams handlesVisualParams;

    public ScpWallVisualParams(
        ScpSegmentVisualParams baseSegmentVisualParams,
        ScpSegmentVisualParams baseSegmentPasiveVisualParams,
        ScpSegmentVisualParams borderVisualParams,
        ScpWorldPointVisualParams handlesVisualParams
    )
    {
        this.baseSegmentVisualParams = baseSegmentVisualParams;
        this.baseSegmentPasiveVisualParams = baseSegmentPasiveVisualParams;
        this.borderVisualParams = borderVisualParams;
        this.handlesVisualParams = handlesVisualParams;
    }

    /// <summary>
    /// Builds a new instance from a Clone of each of the four members. A null member makes this
    /// throw a NullReferenceException.
    /// </summary>
    public ScpWallVisualParams Clone() => new(
        baseSegmentVisualParams.Clone(),
        baseSegmentPasiveVisualParams.Clone(),
        borderVisualParams.Clone(),
        handlesVisualParams.Clone()
    );
}
