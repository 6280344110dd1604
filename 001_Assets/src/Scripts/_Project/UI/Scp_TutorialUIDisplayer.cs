/*
 * Runs a paged tutorial overlay whose pages are the direct children of a named root element. Each
 * child is wrapped in a step object that shows its own "n/total" label and raises Next, Skip or
 * Documentation events. The displayer listens to those events, moves a single currentStep index
 * and shows only that page on refresh. Finishing or skipping past the last page records completion
 * in the general data library and closes the overlay. Initialize closes it at once if completion
 * was already recorded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpTutorialStepUI : ScpUIElement
{
    private Label _stepLabel;
    private Button _nextButton;
    private Button _skipButton;
    private Button _documentationButton;

    /// <summary>
    /// _stepIndex is zero-based, and _stepCount is the total the label divides by.
    /// </summary>
    private int _stepIndex;
    private int _stepCount;

    public System.Action onNextStepClicked;
    public System.Action onSkipStepClicked;
    public System.Action onDocumentationClicked;

    private const string STEP_LABEL_NAME = "Pagination_Label";
    private const string NEXT_BUTTON_NAME = "Next_Button";
    private const string SKIP_BUTTON_NAME = "Close_Button";
    private const string DOCUMENTATION_BUTTON_NAME = "Documentation_Button";

    public ScpTutorialStepUI(VisualElement rootElement, int stepIndex, int stepCount) : base(rootElement)
    {
        _stepIndex = stepIndex;
        _stepCount = stepCount;
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void FindUIReferences()
    {
        base.FindUIReferences();
        _stepLabel = FindVisualElement<Label>(STEP_LABEL_NAME);
        _nextButton = FindVisualElement<Button>(NEXT_BUTTON_NAME);
        _skipButton = FindVisualElement<Button>(SKIP_BUTTON_NAME);
        _documentationButton = FindVisualElement<Button>(DOCUMENTATION_BUTTON_NAME);
    }
    protected override void BindInteractions()
    {
        base.BindInteractions();
        _nextButton.RegisterCallback<ClickEvent>(e =>
        {
            onNextStepClicked?.Invoke();
        });
        _skipButton.RegisterCallback<ClickEvent>(e =>
        {
            onSkipStepClicked?.Invoke();
        });
        _documentationButton.RegisterCallback<ClickEvent>(e =>
        {
            onDocumentationClicked?.Invoke();
        });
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
        // Shows a one-based page number. For example, index 0 of 3 steps reads "1/3".
        _stepLabel.text = $"{_stepIndex + 1}/{_stepCount}";
    }
}
public class ScpTutorialUIDisplayer : ScpUIDisplayer
{
    private VisualElement _rootElement;
    private List<ScpTutorialStepUI> _tutorialSteps = new List<ScpTutorialStepUI>();

    private const string ROOT_ELEMENT_NAME = "Tutorials_Parent";

    private int currentStep = 0;

    /// <summary>
    /// The tutorial root is the only element this displayer hides.
    /// </summary>
    public override VisualElement[] GetVisualElementsToHide()
    {
        return new VisualElement[1] { _rootElement };
    }

    public void OnValidate()
    {
        SetDisplayerType(EUIDisplayerType.TUTORIAL);
    }

    public override void Initialize()
    {
        base.Initialize();
        if (ScpGeneralDataLib.GetRef().HasDoneTutorial())
        {
            Close();
        }
    }

    public override void FindUIReferences()
    {
        base.FindUIReferences();
        _rootElement = FindVisualElement<VisualElement>(ROOT_ELEMENT_NAME);
        // The total comes from the root's child count before the loop. Pages are numbered in child
        // order starting from zero.
        int childCount = _rootElement.childCount;
        int i = 0;
        foreach (VisualElement child in _rootElement.Children())
        {
            if (child != null)
            {
                ScpTutorialStepUI tutorialStepUI = new ScpTutorialStepUI(child, i, childCount);
                i++;
                tutorialStepUI.Initialize();
                _tutorialSteps.Add(tutorialStepUI);
            }
        }
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
        for (int i = 0; i < _tutorialSteps.Count; i++)
        {
            ScpTutorialStepUI tutorialStep = _tutorialSteps[i];
            tutorialStep.onNextStepClicked += OnNextStepClicked;
            tutorialStep.onSkipStepClicked += OnSkipClicked;
            tutorialStep.onDocumentationClicked += OnDocumentationClicked;
        }
    }
    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
        for (int i = 0; i < _tutorialSteps.Count; i++)
        {
            ScpTutorialStepUI tutorialStep = _tutorialSteps[i];
            tutorialStep.onNextStepClicked -= OnNextStepClicked;
            tutorialStep.onSkipStepClicked -= OnSkipClicked;
            tutorialStep.onDocumentationClicked -= OnDocumentationClicked;
        }
    }

    /// <summary>
    /// Shows the page at currentStep and hides every other page. Only the shown page refreshes its
    /// label.
    /// </summary>
    public override void RefreshUI()
    {
        base.RefreshUI();
        for (int i = 0; i < _tutorialSteps.Count; i++)
        {
            ScpTutorialStepUI tutorialStep = _tutorialSteps[i];
            if (i == currentStep)
            {
                tutorialStep.Show();
                tutorialStep.RefreshUI();
            }
            else
            {
                tutorialStep.Hide();
            }
        }
    }

    /// <summary>
    /// Advances one page and ends the tutorial when it moves past the last one. With 4 steps,
    /// clicking Next on index 3 makes currentStep 4, which is at least 4, so the tutorial ends.
    /// </summary>
    public void OnNextStepClicked()
    {
        currentStep++;
        if (currentStep >= _tutorialSteps.Count)
        {
            EndTutorial();
            return;
        }

        RefreshUI();
    }

    /// <summary>
    /// The first Skip jumps to the last page rather than closing, and a Skip from the last page
    /// ends the tutorial. With 4 steps, Skip on index 1 moves to 3, and Skip again ends.
    /// </summary>
    public void OnSkipClicked()
    {
        if (currentStep >= _tutorialSteps.Count - 1)
        {
            EndTutorial();
            return;
        }
        currentStep = _tutorialSteps.Count - 1;
        RefreshUI();
    }

    public void OnDocumentationClicked()
    {
        Application.OpenURL("https://www.docs.example");
    }

    /// <summary>
    /// Completion is stored before closing, and Initialize checks it on later runs to close at
    /// once.
    /// </summary>
    public void EndTutorial()
    {
        ScpGeneralDataLib.GetRef().SetHasDoneTutorial(true);
        Close();
    }
}
