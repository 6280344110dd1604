/*
 * Records nested timing measurements per rendered frame and keeps them for display. Callers
 * bracket code with the static StartMeasurement and EndCurrentMeasurement, which forward to the
 * singleton and do nothing while profiling is off. The open measurement is held in
 * _currentMeasurement and each new one becomes its child, so starts and ends must nest like a
 * stack and each pair must come from the same method. Top-level measurements are stored under
 * Time.frameCount, while children live inside their parents. After an end, the next Update raises
 * onMeasurementsUpdated so displays can refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class ScpProfiler : MonoBehaviour
{
    /*
     * Singleton reference
     */
    public static ScpProfiler GetRef()
    {
        return ScpSingletonManager.FindMBSingletonRef<ScpProfiler>(true);
    }

    /*
     * Instance
     */
    private bool _isProfiling = false;
    /// <summary>
    /// Maps a frame id to that frame's top-level measurements only; nested ones are reached through
    /// GetSubMeasurements of their parents.
    /// </summary>
    private Dictionary<int, List<ScpProfilerMeasurement>> _measurements = new Dictionary<int, List<ScpProfilerMeasurement>>();

    public bool IsProfiling()
    {
        return _isProfiling;
    }

    public void SetIsProfiling(bool newIsProfiling)
    {
        _isProfiling = newIsProfiling;
    }

    public int GetCurrentFrameID()
    {
        return Time.frameCount;
    }

    public int[] GetFrameIds()
    {
        return _measurements.Keys.ToArray();
    }

    /// <summary>
    /// Sums top-level NORMAL and SUM durations. COUNT holds a call count and AVERAGE a mean, so
    /// adding them would not give time, and children are skipped because their time is already
    /// inside their parent. Example: top-level NORMAL 10ms, SUM 4ms and COUNT 7 give 14. An unknown
    /// frame gives 0.
    /// </summary>
    public float GetFrameDuration(int frameId)
    {
        if (!_measurements.ContainsKey(frameId))
        {
            return 0;
        }

        float frameDuration = 0;

        foreach (ScpProfilerMeasurement measurement in _measurements[frameId])
        {
            if (measurement.GetMode() != EMeasurementMode.COUNT
                && measurement.GetMode() != EMeasurementMode.AVERAGE
                && measurement.GetParentMeasurement() == null)
            {
                frameDuration += measurement.GetDuration();
            }
        }
        
        return frameDuration;
    }

    public List<ScpProfilerMeasurement> GetMeasurementsOnFrame(int frameId)
    {
        // The frame id must be present: the dictionary indexer throws KeyNotFoundException
        // otherwise, unlike the other lookups here, which return null or 0.
        return _measurements[frameId];
    }

    public ScpProfilerMeasurement GetMeasurementOnFrame(int frameId, string name)
    {
        if (!_measurements.ContainsKey(frameId))
        {
            return null;
        }

        foreach (ScpProfilerMeasurement measurement in _measurements[frameId])
        {
            // Only the first top-level match by name is returned, so list order decides between
            // duplicates.
            if (measurement.GetName() == name)
            {
                return measurement;
            }
        }

        return null;
    }

    public List<ScpProfilerMeasurement> GetMeasurementsFromNameInAllFrames(string measurementName)
    {
        List<ScpProfilerMeasurement> correspondingMeasurements = new List<ScpProfilerMeasurement>();

        // Only top-level lists are scanned; nested measurements with this name are not collected.
        foreach (int frameId in _measurements.Keys)
        {
            foreach (ScpProfilerMeasurement measurement in _measurements[frameId])
            {
                if (measurement.GetName() == measurementName)
                {
                    correspondingMeasurements.Add(measurement);
                }
            }
        }

        return correspondingMeasurements;
    }

    public static string GetMeasurementCallerString(string file, string caller)
    {
        // Keeps the text after the last '/': 'Assets/Scripts/Player.cs' with caller 'Update' gives
        // 'Player.cs::Update'. With no '/', LastIndexOf returns -1 and the whole path is kept.
        string callerFile = file.Substring(file.LastIndexOf('/') + 1);
        
        if (!String.IsNullOrEmpty(caller))
        {
            return callerFile + "::" + caller;
        }
        
        return callerFile;
    }

    public Action onMeasurementsUpdated;
    /// <summary>
    /// Set when a measurement ends and cleared by the next Update, so listeners are notified at
    /// most once per Update however many measurements ended.
    /// </summary>
    private bool _hasUpdatedMeasurementsLastFrame = false;
    
    public virtual void Update()
    {
        if (_hasUpdatedMeasurementsLastFrame)
        {
            onMeasurementsUpdated?.Invoke();
            _hasUpdatedMeasurementsLastFrame = false;
            
            // A measurement still open here was started and not ended. It is cleared before
            // throwing so later measurements start at the top level instead of nesting under it.
            if (_currentMeasurement != null)
            {
                ScpProfilerMeasurement currentMeasurementCopy = _currentMeasurement;
                _currentMeasurement = null;
                throw new Exception("The following measurement has not been ended: " + currentMeasurementCopy.GetName() + ". Please call ScpProfiler.EndCurrentMeasurement() at the end of your measurement.");
            }
        }
    }

    private void OnDestroy()
    {
        ScpStateManager.SetGameState(EGameState.CLOSING);
    }

    /// <summary>
    /// C# fills the caller attributes at each call site, so callers pass only the name and mode;
    /// the start and the matching end must be called from the same member of the same file for
    /// their caller strings to match.
    /// </summary>
    public static void StartMeasurement(
        string measurementName,
        EMeasurementMode mode = EMeasurementMode.NORMAL,
        [System.Runtime.CompilerServices.CallerFilePath] string file = "",
        [System.Runtime.CompilerServices.CallerLineNumber] int line = 1,
        [System.Runtime.CompilerServices.CallerMemberName] string caller = ""
    )
    {
        ScpProfiler profilerRef = GetRef();
        profilerRef?.StartMeasurement_(measurementName, mode, file, line, caller);
    }

    public void StartMeasurement_(string measurementName, EMeasurementMode mode, string file, int line, string caller)
    {
        if (!_isProfiling)
        {
            return;
        }

        // Accumulating modes reuse an existing measurement with the same name: under the open
        // measurement when one is open, otherwise at the top of the current frame. Starting 'Tick'
        // in SUM mode three times in one frame therefore yields one entry holding the sum of the
        // three runs.
        if (mode == EMeasurementMode.SUM || mode == EMeasurementMode.AVERAGE || mode == EMeasurementMode.COUNT)
        {
            ScpProfilerMeasurement otherMeasurement = _currentMeasurement != null
                ? _currentMeasurement.FindSubMeasurement(measurementName)
                : GetMeasurementOnFrame(GetCurrentFrameID(), measurementName);

            if (otherMeasurement != null)
            {
                _currentMeasurement = otherMeasurement;
                // Only the start time is reset; the accumulated duration is kept and grows in
                // EndMeasurement.
                _currentMeasurement.StartMeasurement();
                return;
            }
        }
 
        int currentFrameId = GetCurrentFrameID();
        string printedCallerFormat = GetMeasurementCallerString(file, caller);

        // The constructor itself attaches the measurement to the open parent or to the current
        // frame's list.
        ScpProfilerMeasurement newMeasurement = new ScpProfilerMeasurement(
            currentFrameId,
            _currentMeasurement,
            measurementName,
            mode,
            printedCallerFormat,
            line
        );

        // The new measurement is the top of the stack until its matching end.
        _currentMeasurement = newMeasurement;
        newMeasurement.StartMeasurement();
    }

    public void AddMeasurementToFrame(ScpProfilerMeasurement measurement)
    {
        int currentFrameId = GetCurrentFrameID();

        if (!_measurements.ContainsKey(currentFrameId))
        {
            _measurements.Add(currentFrameId, new List<ScpProfilerMeasurement>());
        }

        // Keyed by the frame at the time of the call, which matches the frame id the constructor
        // received because both happen in the same call.
        _measurements[currentFrameId].Add(measurement);
    }

    private ScpProfilerMeasurement _currentMeasurement = null;
    
    public static void EndCurrentMeasurement(
        [System.Runtime.CompilerServices.CallerFilePath] string file = "",
        [System.Runtime.CompilerServices.CallerLineNumber] int line = 1,
        [System.Runtime.CompilerServices.CallerMemberName] string caller = ""
    )
    {
        ScpProfiler profilerRef = GetRef();
        profilerRef?.EndCurrentMeasurement_(file, line, caller);
    }

    public void EndCurrentMeasurement_(string file, int line, string caller)
    {
        if (!_isProfiling)
        {
            return;
        }
        
        int currentFrameId = GetCurrentFrameID();
        string printedCallerFormat = GetMeasurementCallerString(file, caller);

        // An end with nothing open is ignored.
        if (_currentMeasurement != null)
        {
            // The end must come from the same file and member as the start: ending
            // 'Player.cs::Update' from 'Enemy.cs::Update' throws and leaves the measurement open.
            if (_currentMeasurement.GetCaller() != printedCallerFormat)
            {
                throw new Exception("The current measurement has not been started with the same caller string: " + _currentMeasurement.GetCaller() + " != " + printedCallerFormat);
            }
            
            _currentMeasurement.EndMeasurement();
            _hasUpdatedMeasurementsLastFrame = true;
            // Pops back to the parent, or to null at the top level, so the next start becomes a
            // sibling.
            _currentMeasurement = _currentMeasurement.GetParentMeasurement();
        }
    }

    public void RemoveMeasurement(ScpProfilerMeasurement measurement)
    {
        int frameId = measurement.GetFrameId();
        
        if (_measurements.ContainsKey(frameId))
        {
            // Removes the measurement from the top-level list of its own frame.
            _measurements[frameId].Remove(measurement);
        }
    }
    
    public void RemoveMeasurementFromAllFrames(string measurementName)
    {
        List<ScpProfilerMeasurement> measurements = GetMeasurementsFromNameInAllFrames(measurementName);

        foreach (ScpProfilerMeasurement measurement in measurements)
        {
            RemoveMeasurement(measurement);
        }
    }
}
