/*
 * Builds a tool bar in two rows as tools are created: one main button per tool, and one secondary
 * button per sub-tool. Buttons are cloned from a UXML template and styled through USS classes.
 * Main buttons toggle their tool on or off through the tool manager. Secondary buttons start a
 * creation action on a specific tool. RefreshUI keeps the visuals in step with tool state: it
 * highlights the active main button and shows only the secondary buttons whose tool is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Record of one created button: its cloned root, the Button inside it, the tool it belongs to and
/// its icon class. isActive caches the highlight last applied.
/// </summary>
public class ScpToolButton
{
    public VisualElement visualElement;
    public bool isMainToolBarButton;
    public EToolName toolName;
    public bool isActive;
    public string toolIconClass;

    public Button button;

    public ScpToolButton(VisualElement visualElement, bool isMainToolBarButton, EToolName toolName, string toolIconClass, Button button)
    {
        this.visualElement = visualElement;
        this.isMainToolBarButton = isMainToolBarButton;
        this.toolName = toolName;
        this.toolIconClass = toolIconClass;
        this.button = button;
    }
}

/// <summary>
/// Pairs a sub-tool icon class with the parameterless action run when its secondary button is
/// clicked.
/// </summary>
public class ScpSubTool
{
    public delegate void SubToolCallback();
    public string subToolIconClass;
    public SubToolCallback subToolCallback;

    public ScpSubTool(string subToolIconClass, SubToolCallback subToolCallback)
    {
        this.subToolIconClass = subToolIconClass;
        this.subToolCallback = subToolCallback;
    }
}

public class ScpToolBarDisplayer : ScpUIDisplayer
{
    private VisualElement mainToolBarContainer;
    private VisualElement secondaryToolBarContainer;

    /// <summary>
    /// Button lists are used for duplicate checks in AddToolButton and for the state sync in
    /// RefreshToolButtons.
    /// </summary>
    private List<ScpToolButton> mainToolBarButtons = new List<ScpToolButton>();
    private List<ScpToolButton> secondaryToolBarButtons = new List<ScpToolButton>();
    [SerializeField] private VisualTreeAsset toolButtonPrefab;

    private const string MAIN_TOOL_BAR_CONTAINER_NAME = "MainToolBar_Container";
    private const string SECONDARY_TOOL_BAR_CONTAINER_NAME = "SecondaryToolBar_Container";
    private const string TOOL_BUTTON_NAME = "Tool_Button";
    private const string TOOL_BUTTON_ICON_NAME = "ToolButton_Icon";
    private const string MAIN_TOOL_BAR_ELEMENT_CLASS = "MainToolBar_Element";
    private const string SECONDARY_TOOL_BAR_ELEMENT_CLASS = "SecondaryToolBar_Element";
    private const string TOOL_BUTTON_ACTIVE_CLASS = "IconButton_Actif";
    private const string TOOL_BUTTON_INACTIVE_CLASS = "IconButton";

    /// <summary>
    /// Tools without an entry here get no main button.
    /// </summary>
    private Dictionary<EToolName, string> mainToolIconsClasses = new Dictionary<EToolName, string>()
    {
        { EToolName.WALL, "Icon_Wall" },
        { EToolName.OPENING, "Icon_Opening" },
        { EToolName.FLOOR, "Icon_Floor" },
        { EToolName.STAIR, "Icon_Stair" },
        { EToolName.PROPS, "Icon_Object" },
        { EToolName.FREE_COLUMN, "Icon_Column" },
        { EToolName.ROOF, "Icon_Roof" }
    };

    /// <summary>
    /// The callbacks are static because a field initializer cannot reference instance members. A
    /// tool may have several sub-tools; ROOF has two, each starting creation in a different mode.
    /// </summary>
    private Dictionary<EToolName, List<ScpSubTool>> secondaryToolIconsClasses = new Dictionary<EToolName, List<ScpSubTool>>()
    {
        {EToolName.WALL, new List<ScpSubTool>() { new ScpSubTool("Icon_Wall_Tool", OnWallSubToolClicked) } },
        {EToolName.OPENING, new List<ScpSubTool>() { new ScpSubTool("Icon_Door_Tool", OnDoorSubToolClicked), new ScpSubTool("Icon_Window_Tool", OnWindowSubToolClicked) } },
        {EToolName.FLOOR, new List<ScpSubTool>() { new ScpSubTool("Icon_Floor_Tool", OnFloorSubToolClicked) } },
        {EToolName.FREE_COLUMN, new List<ScpSubTool>() { new ScpSubTool("Icon_Beam", OnColumnSubToolClicked) } },
        {EToolName.STAIR, new List<ScpSubTool>() { new ScpSubTool("Icon_Stair_Tool", OnStairSubToolClicked) } },
        { EToolName.ROOF, new List<ScpSubTool>() { new ScpSubTool("Icon_Roof_Tool", OnRoofNormalCreationButtonClicked), new ScpSubTool("Icon_Window_Tool", OnRoofAutoCreationButtonClicked) } },
        {EToolName.PROPS, new List<ScpSubTool>() { new ScpSubTool("Icon_Move", OnPropsCreationButtonClicked) } }
    };

    public void OnValidate()
    {
        SetDisplayerType(EUIDisplayerType.TOOL_BAR);
    }
    /// <summary>
    /// Both handlers run for every created tool, adding the main button and then any sub-tool
    /// buttons. AddToolButton rejects repeats, so a second notification for the same tool adds
    /// nothing.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        ScpToolManager.GetRef().onToolCreated += AddMainToolBarButton;
        ScpToolManager.GetRef().onToolCreated += AddSecondaryToolBarButton;
    }
    public override void FindUIReferences()
    {
        base.FindUIReferences();

        mainToolBarContainer = uiDocument.rootVisualElement.Q<VisualElement>(MAIN_TOOL_BAR_CONTAINER_NAME);

        secondaryToolBarContainer = uiDocument.rootVisualElement.Q<VisualElement>(SECONDARY_TOOL_BAR_CONTAINER_NAME);
    }

    public bool HasMainToolButton(EToolName toolName)
    {
        return mainToolBarButtons.Exists(button => button.toolName == toolName);
    }
    /// <summary>
    /// Secondary buttons are unique per tool and icon pair. ROOF auto creation and OPENING window
    /// share "Icon_Window_Tool", but they still count as distinct because their tools differ.
    /// </summary>
    public bool HasSecondaryToolButton(EToolName toolName, string toolIconClass)
    {
        return secondaryToolBarButtons.Exists(button => button.toolName == toolName && button.toolIconClass == toolIconClass);
    }

    public void AddMainToolBarButton(EToolName toolName)
    {
        if (mainToolIconsClasses.ContainsKey(toolName))
        {
            AddToolButton(toolName, true, mainToolIconsClasses[toolName]);
        }
    }

    public void AddSecondaryToolBarButton(EToolName toolName)
    {
        if (secondaryToolIconsClasses.ContainsKey(toolName))
        {
            foreach (ScpSubTool subTool in secondaryToolIconsClasses[toolName])
            {
                AddToolButton(toolName, false, subTool.subToolIconClass, subTool.subToolCallback);
            }
        }
    }

    /// <summary>
    /// Returns early if an equal button already exists. Otherwise it clones the template, tags the
    /// clone with its row class and icon class, and wires the click. Main clicks toggle the tool,
    /// and secondary clicks invoke subToolCallback. The clone is then added to its row and its
    /// list.
    /// </summary>
    public void AddToolButton(EToolName toolName, bool isMainToolBarButton, string toolIconClass, ScpSubTool.SubToolCallback subToolCallback = null)
    {
        if (isMainToolBarButton && HasMainToolButton(toolName)) return;
        if (!isMainToolBarButton && HasSecondaryToolButton(toolName, toolIconClass)) return;

        VisualElement clonedButton = toolButtonPrefab.CloneTree();
        // The row class lets the stylesheet tell main and secondary buttons apart.
        clonedButton.AddToClassList(isMainToolBarButton ? MAIN_TOOL_BAR_ELEMENT_CLASS : SECONDARY_TOOL_BAR_ELEMENT_CLASS);
        VisualElement buttonIcon = clonedButton.Q<VisualElement>(TOOL_BUTTON_ICON_NAME);
        buttonIcon.AddToClassList(toolIconClass);
        Button button = clonedButton.Q<Button>(TOOL_BUTTON_NAME);

        if (isMainToolBarButton)
        {
            // Capture the current value of toolName in the lambda
            EToolName capturedToolName = toolName;

            // Add the new callback
            button.clickable.clicked += () => OnToolButtonClicked(capturedToolName);
        }
        else
        {
            // The callback is wrapped in a lambda, so it is invoked at click time; a null callback
            // for a secondary button would only fail then.
            button.clickable.clicked += () => subToolCallback();
        }

        ScpToolButton newScpToolButton = new ScpToolButton(clonedButton, isMainToolBarButton, toolName, toolIconClass, button);

        if (isMainToolBarButton)
        {
            // Inserts before the container's current last child so that child stays at the end.
            // For example, with three children the new button goes in at index 2. This assumes the
            // container already holds at least one child.
            mainToolBarContainer.Insert(mainToolBarContainer.childCount - 1, clonedButton);
            mainToolBarButtons.Add(newScpToolButton);
        }
        else
        {
            secondaryToolBarContainer.Add(clonedButton);
            secondaryToolBarButtons.Add(newScpToolButton);
        }
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        RefreshToolButtons();
    }

    /// <summary>
    /// Tools the manager cannot return are skipped, so their buttons keep their last look.
    /// </summary>
    private void RefreshToolButtons()
    {
        foreach (ScpToolButton button in mainToolBarButtons)
        {
            if (ScpToolManager.GetRef()?.GetToolOfType(button.toolName) is ScpTool tool)
            {
                if (tool.GetToolState() == EToolState.ACTIVE)
                {
                    // The cached isActive flag means class lists are only changed when the state
                    // actually flips, not on every refresh.
                    if (button.isActive == false)
                    {
                        button.button.AddToClassList(TOOL_BUTTON_ACTIVE_CLASS);
                        button.button.RemoveFromClassList(TOOL_BUTTON_INACTIVE_CLASS);
                        button.isActive = true;
                    }
                }
                else if (button.isActive == true)
                {
                    button.button.AddToClassList(TOOL_BUTTON_INACTIVE_CLASS);
                    button.button.RemoveFromClassList(TOOL_BUTTON_ACTIVE_CLASS);
                    button.isActive = false;
                }
            }
        }

        foreach (ScpToolButton button in secondaryToolBarButtons)
        {
            if (ScpToolManager.GetRef()?.GetToolOfType(button.toolName) is ScpTool tool)
            {
                if (tool.GetToolState() == EToolState.ACTIVE)
                {
                    // Secondary buttons are shown only while their tool is active, so selecting a
                    // tool reveals its sub-tools and hides the others.
                    button.visualElement.style.display = DisplayStyle.Flex;
                }
                else
                {
                    button.visualElement.style.display = DisplayStyle.None;
                }
            }
        }
    }

    /// <summary>
    /// Toggles the clicked tool. If it is already active, all tools go inactive with NONE passed as
    /// the tool name. Otherwise this tool is set ACTIVE through ChangeToolStateFromType, with
    /// INACTIVE as the other state.
    /// </summary>
    private void OnToolButtonClicked(EToolName toolName)
    {
        ScpToolManager toolManager = ScpToolManager.GetRef();
        if (toolManager?.GetToolOfType(toolName) is not ScpTool tool)
        {
            return;
        }

        if (tool.GetToolState() == EToolState.ACTIVE)
        {
            toolManager.ChangeAllToolsStates(EToolState.INACTIVE, EToolName.NONE);
        }
        else
        {
            toolManager.ChangeToolStateFromType(toolName, EToolState.ACTIVE, EToolState.INACTIVE);
        }
    }

    private static void OnWallSubToolClicked()
    {
        // Do something when wall icon is clicked
        if (ScpToolManager.GetRef()?.GetToolOfType(EToolName.WALL) is not ScpTool tool)
        {
            return;
        }
        tool.StartCreatingEntity();
    }

    private static void OnDoorSubToolClicked()
    {
        // Do something when Door icon is clicked
        if (ScpToolManager.GetRef()?.GetToolOfType(EToolName.OPENING) is not ScpSurfaceOpeningTool tool)
        {
            return;
        }
        tool.StartCreatingDoor();
    }

    private static void OnWindowSubToolClicked()
    {
        // Do something when Window icon is clicked
        if (ScpToolManager.GetRef()?.GetToolOfType(EToolName.OPENING) is not ScpSurfaceOpeningTool tool)
        {
            return;
        }
        tool.StartCreatingWindow();
    }

    private static void OnFloorSubToolClicked()
    {
        // Do something when Floor icon is clicked
        if (ScpToolManager.GetRef()?.GetToolOfType(EToolName.FLOOR) is not ScpTool tool)
        {
            return;
        }
        tool.StartCreatingEntity();
    }

    private static void OnColumnSubToolClicked()
    {
        // Do something when Column icon is clicked
        if (ScpToolManager.GetRef()?.GetToolOfType(EToolName.FREE_COLUMN) is not ScpTool tool)
        {
            return;
        }
        tool.StartCreatingEntity();
    }

    private static void OnStairSubToolClicked()
    {
        // Do something when Stair icon is clicked
        if (ScpToolManager.GetRef()?.GetToolOfType(EToolName.STAIR) is not ScpTool tool)
        {
            return;
        }
        tool.StartCreatingEntity();
    }

    private static void OnRoofNormalCreationButtonClicked()
    {
        // Do something when roof normal creation button is clicked
        if (ScpToolManager.GetRef()?.GetToolOfType(EToolName.ROOF) is not ScpRoofTool tool)
        {
            return;
        }
        // The creation mode is set before StartCreatingEntity so creation begins in MANUAL mode.
        // The auto variant below does the same with AUTO.
        tool.SetRoofCreationMode(ScpRoofTool.ERoofCreationMode.MANUAL);
        tool.StartCreatingEntity();
    }

    private static void OnRoofAutoCreationButtonClicked()
    {
        // Do something when roof auto creation button is clicked
        if (ScpToolManager.GetRef().GetToolOfType(EToolName.ROOF) is not ScpRoofTool tool)
        {
            return;
        }
        tool.SetRoofCreationMode(ScpRoofTool.ERoofCreationMode.AUTO);
        tool.StartCreatingEntity();
    }

    private static void OnPropsCreationButtonClicked()
    {
        // Do something when props creation button is clicked
        if (ScpToolManager.GetRef().GetToolOfType(EToolName.PROPS) is not ScpTool tool)
        {
            return;
        }
        tool.StartCreatingEntity();
    }
}
