/*
 * Holds one timed section of a frame: its name, mode, caller string and a duration in
 * milliseconds, plus links to its parent and children, forming a tree. Construction registers the
 * object with its parent or, at the top level, with the profiler's current frame. EndMeasurement
 * turns the start and end times into a duration. NORMAL replaces that duration, while SUM, AVERAGE
 * and COUNT accumulate it across repeated starts.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpProfilerMeasurement
{
    private int _frameId;
    private ScpProfilerMeasurement _parentMeasurement;
    private List<ScpProfilerMeasurement> _subMeasurements = new List<ScpProfilerMeasurement>();
    private string _name;
    private EMeasurementMode _mode;
    private float _startTime;
    private float _endTime;
    /// <summary>
    /// Milliseconds for NORMAL, SUM and AVERAGE; for COUNT it holds the number of ends recorded.
    /// </summary>
    private float _duration;
    /// <summary>
    /// Number of samples folded into the running mean in AVERAGE mode.
    /// </summary>
    private int _averageCount;
    private int _line;
    private string _caller;

    public int GetFrameId() { return _frameId; }
    public ScpProfilerMeasurement GetParentMeasurement() { return _parentMeasurement; }
    public List<ScpProfilerMeasurement> GetSubMeasurements() { return _subMeasurements; }
    public ScpProfilerMeasurement FindSubMeasurement(string name)
    {
        return _subMeasurements.Find(x => x.GetName() == name);
    }

    /**
     * If we are in a hierarchy, find the same measurement in the parent measurement
     */
    public ScpProfilerMeasurement FindSameMeasurementInParent()
    {
        if (_parentMeasurement != null)
        {
            return _parentMeasurement.FindSubMeasurement(_name);
        }
        
        // At the top level the siblings are the frame's stored measurements; the first with the
        // same name is returned, which may be this measurement itself.
        return ScpProfiler.GetRef().GetMeasurementOnFrame(_frameId, _name);
    }
    public void AddSubMeasurement(ScpProfilerMeasurement subMeasurement)
    {
        _subMeasurements.Add(subMeasurement);
    }

    public void RemoveSubMeasurement(ScpProfilerMeasurement subMeasurement)
    {
        _subMeasurements.Remove(subMeasurement);
    }
    public string GetName() { return _name; }
    public EMeasurementMode GetMode() { return _mode; }
    public float GetStartTime() { return _startTime; }
    public float GetEndTime() { return _endTime; }
    public float GetDuration() { return _duration; }

    public string GetMeasurementUnit()
    {
        if (_mode == EMeasurementMode.COUNT)
        {
            return " calls";
        }
        
        return "ms";
    }
    public float GetParentDuration()
    {
        if (_parentMeasurement == null)
        {
            // A top-level measurement is compared with the whole frame's time as the profiler
            // computes it.
            return ScpProfiler.GetRef().GetFrameDuration(_frameId);
        }

        return _parentMeasurement.GetDuration();
    }
    public string GetCaller() { return _caller; }

    public ScpProfilerMeasurement(
        int frameId,
        ScpProfilerMeasurement parentMeasurement,
        string name,
        EMeasurementMode mode,
        string caller,
        int line
        )
    {
        _frameId = frameId;
        _parentMeasurement = parentMeasurement;
        _name = name;
        _mode = mode;
        _line = line;
        _caller = caller;
        
        if (_parentMeasurement != null)
        {
            _parentMeasurement.AddSubMeasurement(this);    
        } else
        {
            ScpProfiler profilerRef = ScpProfiler.GetRef();
            // With no profiler instance, a top-level measurement is not stored anywhere.
            profilerRef?.AddMeasurementToFrame(this);
        }
    }

    public void Delete()
    {
        // Only detaches the measurement from a parent; a top-level measurement stays in the
        // profiler's frame list.
        if (_parentMeasurement != null)
        {
            _parentMeasurement.RemoveSubMeasurement(this);
        }
    }

    public void StartMeasurement()
    {
        _startTime = Time.realtimeSinceStartup;
    }

    public void EndMeasurement()
    {
        _endTime = Time.realtimeSinceStartup;
        
        // realtimeSinceStartup is in seconds, so a start at 1.200 and an end at 1.205 give 5ms.
        float measurementDuration = (_endTime - _startTime) * 1000.0f;

        if (_mode == EMeasurementMode.NORMAL)
        {
            _duration = measurementDuration;
            return;
        }
        
        AddOtherDuration(measurementDuration);
    }

    public void AddOtherDuration(float duration)
    {
        if (_mode == EMeasurementMode.SUM)
        {
            _duration += duration;
            return;
        }
        
        if (_mode == EMeasurementMode.AVERAGE)
        {
            _averageCount++;
            // A running mean that stores no samples: after 4ms the mean is 4, and a second sample
            // of 8ms gives 4 + (8 - 4) / 2 = 6.
            _duration += (duration - _duration) / _averageCount;
            return;
        }

        if (_mode == EMeasurementMode.COUNT)
        {
            // COUNT ignores the time and adds one per end, so three runs in a frame give 3.
            _duration++;
        }
    }
}
