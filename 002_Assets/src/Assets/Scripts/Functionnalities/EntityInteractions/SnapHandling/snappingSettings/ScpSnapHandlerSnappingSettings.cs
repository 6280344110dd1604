/*
 * Adapts a snap handler to the generic snapping-settings interface, so that callers using the base
 * settings type can snap a position to whatever the stored handler finds within a fixed distance.
 */
using UnityEngine;

public class ScpSnapHandlerSnappingSettings : ScpSnappingSettings
{
    ScpSnapHandler _snapHandler;
    float _snappingDistance;

    public ScpSnapHandler GetSnapHandler() { return _snapHandler; }
    public float GetSnappingDistance() { return _snappingDistance; }

    public ScpSnapHandlerSnappingSettings(ScpSnapHandler snapHandler, float snappingDistance)
    {
        _snapHandler = snapHandler;
        _snappingDistance = snappingDistance;
    }

    /// <summary>
    /// Moves pos only when the handler reports a snap within _snappingDistance. snappingTarget is
    /// always null on this path, because the handler returns only a position. The profiler
    /// measurement is ended on both the success and failure paths, so starts and ends stay paired.
    /// </summary>
    public override bool ApplySnapping(IScpEntity entityToSnap, ref Vector3 pos, out ISnappingTarget snappingTarget)
    {
        snappingTarget = null;
        ScpProfiler.StartMeasurement("snap handler try snapping");
        if (_snapHandler.TrySnapping(pos, _snappingDistance, out float distSquared, out Vector3 snapPos))
        {
            pos = snapPos;
            ScpProfiler.EndCurrentMeasurement();
            return true;
        }
        ScpProfiler.EndCurrentMeasurement();
        return false;
    }

}
