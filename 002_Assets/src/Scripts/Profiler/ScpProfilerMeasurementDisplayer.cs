/*
 * Displays one measurement as a foldout with its name and value, and builds a nested displayer for
 * each child measurement inside that foldout. Each RefreshUI deletes the child displayers and
 * recreates them from the measurement's current children, longest first, so the whole subtree is
 * rebuilt recursively on every refresh. The text color runs from white to red with the
 * measurement's value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class ScpProfilerMeasurementDisplayer : ScpUIElement
{
    private List <ScpProfilerMeasurementDisplayer> _subMeasurementDisplayers = new List<ScpProfilerMeasurementDisplayer>();
    private ScpProfilerMeasurement _measurement;
    
    private Color _startColor = Color.white;
    private Color _endColor = Color.red;
    private const float MAX_COLOR_DURATION = 60;
    /// <summary>
    /// The same tree asset is used at every depth, so children look like their parent.
    /// </summary>
    private VisualTreeAsset _subElementsPrefab;

    private Foldout _measurementElementFoldout;
    private const string MEASUREMENT_ELEMENT_FOLDOUT_NAME = "MeasurementElement_Foldout";

    public static ScpProfilerMeasurementDisplayer Create(
        VisualElement parentContainer,
        VisualTreeAsset prefab,
        ScpProfilerMeasurement measurement
    )
    {
        VisualElement frameElement = prefab.CloneTree();
        parentContainer.Add(frameElement);
        ScpProfilerMeasurementDisplayer displayer = new ScpProfilerMeasurementDisplayer(
            frameElement,
            measurement,
            prefab
        );
        displayer.Initialize();
        displayer.RefreshUI();
        return displayer;
    }
    
    public ScpProfilerMeasurementDisplayer(
        VisualElement rootElement,
        ScpProfilerMeasurement measurement,
        VisualTreeAsset subElementsPrefab
        ) : base(rootElement)
    {
        _subElementsPrefab = subElementsPrefab;
        _measurement = measurement;
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void FindUIReferences()
    {
        base.FindUIReferences();
        _measurementElementFoldout = FindVisualElement<Foldout>(MEASUREMENT_ELEMENT_FOLDOUT_NAME);
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
    }

    public override void Delete()
    {
       base.Delete();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        // Example: a SUM measurement 'Physics' at 12.345 shows 'Physics (12.35ms)', and a COUNT of
        // 3 named 'Spawn' shows 'Spawn (3.00 calls)'.
        _measurementElementFoldout.text = _measurement.GetName() + " (" + _measurement.GetDuration().ToString("F2") + _measurement.GetMeasurementUnit() + ")";
        UpdateSubMeasurements();
        UpdateBackgroundColor();
    }

    private void ClearSubMeasurements()
    {
        foreach (ScpProfilerMeasurementDisplayer measurementDisplayer in _subMeasurementDisplayers)
        {
            measurementDisplayer.Delete();
        }
        
        _subMeasurementDisplayers.Clear();
    }
    
    private void UpdateSubMeasurements()
    {
        ClearSubMeasurements();
        List<ScpProfilerMeasurement> subMeasurements = _measurement.GetSubMeasurements();
        // Sorting changes the order stored in the measurement's own child list, longest first.
        subMeasurements.Sort((ScpProfilerMeasurement a, ScpProfilerMeasurement b) => b.GetDuration().CompareTo(a.GetDuration()));
        foreach (ScpProfilerMeasurement measurement in subMeasurements)
        {
            // Create refreshes the new child, which builds its own children in turn, so the
            // recursion ends at measurements without children.
            ScpProfilerMeasurementDisplayer measurementDisplayer = Create(
                _measurementElementFoldout,
                _subElementsPrefab,
                measurement
            );
            _subMeasurementDisplayers.Add(measurementDisplayer);
        }
    }
    
    private void UpdateBackgroundColor()
    {
        float parentDuration = _measurement.GetParentDuration();
        // The value is divided by 60 whatever the mode, so a COUNT of 30 colors halfway.
        // Color.Lerp clamps the factor to [0, 1], so any value of 60 or more is fully red.
        float percent = _measurement.GetDuration() / MAX_COLOR_DURATION;
        Color color = Color.Lerp(_startColor, _endColor, percent);
        // style.color sets the foldout's text color.
        _measurementElementFoldout.style.color = new StyleColor(color);
    }
}
