/*
 * Displays one frame as a foldout whose title shows the frame id and total duration, colored from
 * white to red by duration. Its measurement rows are built lazily: the list stays empty until the
 * foldout value changes, and is then filled from the profiler's top-level measurements for that
 * frame, longest first. SetFrameId lets the displayer be reused for another frame and drops the
 * rows that belonged to the old one.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UIElements;


public class ScpProfilerFrameDisplayer : ScpUIElement
{
    private List<ScpProfilerMeasurementDisplayer> _measurementDisplayers = new List<ScpProfilerMeasurementDisplayer>();
    private int _frameId;
    
    private VisualTreeAsset _measurementDisplayerPrefab;
    
    private Foldout _frameElementFoldout;
    
    private const string FRAME_ELEMENT_FOLDOUT_NAME = "FrameElement_Foldout";

    public void SetFrameId(int frameId)
    {
        // Rows are kept when the id is unchanged, so reassigning the same frame does not rebuild
        // them.
        if (_frameId != frameId)
        {
            ClearMeasurementList();
        }
        _frameId = frameId;
        // SetValueWithoutNotify collapses the foldout without firing the value-changed callback,
        // so no rows are built here.
        _frameElementFoldout.SetValueWithoutNotify(false);
        RefreshUI();
    }

    public static ScpProfilerFrameDisplayer Create(
        VisualElement parentContainer,
        int frameId,
        VisualTreeAsset framePrefab,
        VisualTreeAsset measurementDisplayerPrefab
    )
    {
        // The prefab is cloned and attached to the container before Initialize looks up the
        // foldout inside it.
        VisualElement frameElement = framePrefab.CloneTree();
        parentContainer.Add(frameElement);
        ScpProfilerFrameDisplayer displayer = new ScpProfilerFrameDisplayer(
            frameElement,
            frameId,
            measurementDisplayerPrefab
        );
        displayer.Initialize();
        displayer.RefreshUI();
        return displayer;
    }
    
    public ScpProfilerFrameDisplayer(VisualElement rootElement, int frameId, VisualTreeAsset measurementDisplayerPrefab) : base(rootElement)
    {
        _frameId = frameId;
        _measurementDisplayerPrefab = measurementDisplayerPrefab;
    }
    
    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void FindUIReferences()
    {
        base.FindUIReferences();
        _frameElementFoldout = FindVisualElement(FRAME_ELEMENT_FOLDOUT_NAME) as Foldout;
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
        // Rows are built on the first value change after being cleared, whether the foldout opens
        // or closes; later toggles keep the existing rows.
        _frameElementFoldout.RegisterValueChangedCallback(evt => { if (_measurementDisplayers.Count == 0) { UpdateMeasurementList(); } });
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
    }
    
    public override void Delete()
    {
        foreach (ScpProfilerMeasurementDisplayer measurementDisplayer in _measurementDisplayers)
        {
            measurementDisplayer.Delete();
        }
        
        base.Delete();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        float frameDuration = ScpProfiler.GetRef().GetFrameDuration(_frameId);
        // The duration is truncated for the title: 16.7ms shows as 16ms.
        _frameElementFoldout.text = $"Frame {_frameId} ({(int)frameDuration}ms)";
        UpdateFrameTextColor(frameDuration);
    }

    private void UpdateFrameTextColor(float frameDuration)
    {
        Color startColor = Color.white;
        Color endColor = Color.red;
        // Maps 0ms to white and 60ms or more to red; 30ms lands halfway between.
        Color color = Color.Lerp(startColor, endColor, Mathf.Clamp01(frameDuration / 60));
        _frameElementFoldout.style.color = color;
    }

    private void ClearMeasurementList()
    {
        foreach (ScpProfilerMeasurementDisplayer measurementDisplayer in _measurementDisplayers)
        {
            measurementDisplayer.Delete();
        }
        
        _measurementDisplayers.Clear();
    }
    
    private void UpdateMeasurementList()
    {
        ClearMeasurementList();
        List<ScpProfilerMeasurement> measurements  = ScpProfiler.GetRef().GetMeasurementsOnFrame(_frameId);
        // Sorting works on the list the profiler stores, so it also reorders that frame's entries
        // in the profiler, longest first.
        measurements.Sort((ScpProfilerMeasurement a, ScpProfilerMeasurement b) => b.GetDuration().CompareTo(a.GetDuration()));
        foreach (ScpProfilerMeasurement measurement in measurements)
        {
            // Rows are added under the foldout itself, so they show and hide with it.
            ScpProfilerMeasurementDisplayer measurementDisplayer = ScpProfilerMeasurementDisplayer.Create(
                _frameElementFoldout,
                _measurementDisplayerPrefab,
                measurement
            );
            _measurementDisplayers.Add(measurementDisplayer);
        }
    }
}
