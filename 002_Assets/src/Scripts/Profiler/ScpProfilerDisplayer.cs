/*
 * Shows the recorded frames as a list of foldouts in a UI Toolkit panel and toggles profiling on
 * and off. Awake subscribes RefreshUI to the profiler's update event. Each refresh maps the newest
 * frame ids onto a reused pool of frame displayers, capped at 100. The profiler input flips
 * profiling and opens or closes the panel, and the close button turns profiling off as well.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpProfilerDisplayer : ScpUIDisplayer
{
    /// <summary>
    /// Pool of frame displayers indexed by position from the newest frame; entries are reused
    /// across refreshes and deleted only by ClearFrameElements.
    /// </summary>
    private List<ScpProfilerFrameDisplayer> _frameDisplayers = new List<ScpProfilerFrameDisplayer>();

    
    private VisualElement _frameElementsContainer;
    private Button _closeButton;
    
    private const int MAX_FRAMES_COUNT = 100;
    
    [SerializeField] 
    private VisualTreeAsset _frameElementPrefab;
    [SerializeField]
    private VisualTreeAsset _measurementElementPrefab;

    private const string ROOT_ELEMENT_NAME = "Profiler_Element";
    private const string FRAME_ELEMENTS_CONTAINER_NAME = "FrameElements_Container";
    private const string CLOSE_BUTTON_NAME = "Close_Button";

    public override VisualElement[] GetVisualElementsToHide()
    {
        // The root's parent is hidden instead of the root itself, so the whole container holding
        // the panel disappears.
        return new VisualElement[]
        {
            rootVisualElement.parent
        };
    }

    public void OnValidate()
    {
        SetDisplayerType(EUIDisplayerType.PROFILER);
    }

    public override void Awake()
    {
        base.Awake();
        ScpProfiler profilerRef = ScpProfiler.GetRef();
        // Every update event from the profiler rebuilds the frame list through RefreshUI.
        profilerRef.onMeasurementsUpdated += RefreshUI;
    }

    public override void Initialize()
    {
        base.Initialize();
        SubscribeToInput(EInputAction.PROFILER, EInputPressStep.PRESS_END, 4,  OnOpenProfilerInput, true, true, false);
        // The panel starts closed and opens only through the profiler input.
        Close();
    }

    public override void FindUIReferences()
    {
        base.FindUIReferences();
        rootVisualElement = uiDocument.rootVisualElement.Q<VisualElement>(ROOT_ELEMENT_NAME);
        _frameElementsContainer = rootVisualElement.Q<VisualElement>(FRAME_ELEMENTS_CONTAINER_NAME);
        _closeButton = rootVisualElement.Q<Button>(CLOSE_BUTTON_NAME);
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
        _closeButton.clicked += CloseButtonClicked;
    }
    
    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
        _closeButton.clicked -= CloseButtonClicked;
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        UpdateFrameElements();
    }

    private void ClearFrameElements()
    {
        foreach (ScpProfilerFrameDisplayer frameDisplayer in _frameDisplayers)
        {
            frameDisplayer.Delete();
        }
        
        _frameDisplayers.Clear();
    }
    
    private void UpdateFrameElements()
    {
        int[] frameIds = ScpProfiler.GetRef().GetFrameIds();

        for (int i = 0; i < MAX_FRAMES_COUNT && i < frameIds.Length; i++)
        {
            // Walks the key array backward: with 250 frame ids, slot 0 shows the id at index 249
            // and slot 99 the id at index 150.
            int totalFrameIndex = frameIds.Length - 1 - i;
            int frameId = frameIds[totalFrameIndex];
            ScpProfilerFrameDisplayer frameDisplayer = GetOrCreateFrameDisplayer(i);
            // Setting the id on a reused displayer collapses its foldout and refreshes its title;
            // its measurement rows are dropped only when the id changed.
            frameDisplayer.SetFrameId(frameId);
        }
    }

    private ScpProfilerFrameDisplayer GetOrCreateFrameDisplayer(int indexInList)
    {
        if (_frameDisplayers.Count > indexInList)
        {
            return _frameDisplayers[indexInList];
        }
        
        // -1 is a placeholder id; the caller sets the real id with SetFrameId right after.
        ScpProfilerFrameDisplayer frameDisplayer = ScpProfilerFrameDisplayer.Create(
            _frameElementsContainer,
            -1,
            _frameElementPrefab,
            _measurementElementPrefab
        );
        _frameDisplayers.Add(frameDisplayer);
        return frameDisplayer;
    }
    
    private void CloseButtonClicked()
    {
        ScpProfiler profilerRef = ScpProfiler.GetRef();
        // Closing by button also stops profiling, so the next profiler input starts it again and
        // reopens the panel.
        profilerRef?.SetIsProfiling(false);
        
        Close();
    }
    
    // Input callbacks
    private bool OnOpenProfilerInput()
    {
        ScpProfiler profilerRef = ScpProfiler.GetRef();

        if (profilerRef == null)
        {
            return false;
        }


        // The new profiling state decides the panel: turning on opens it, turning off closes it.
        // The method returns false only when no profiler is found.
        bool isProfiling = !profilerRef.IsProfiling();
        profilerRef.SetIsProfiling(isProfiling);

        if (isProfiling)
        {
            Open();
        }
        else
        {
            Close();
        }
        
        return true;
    }
}
