/*
 * Shows the current building floor's name and lets the user move up or down a floor. This works
 * through two buttons and through the MoveUpFloor and MoveDownFloor input actions in the gameplay
 * context. Both paths call the same ScpLevelManager methods, and the label updates only when
 * RefreshUI runs.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ScpLevelMapDisplayer : ScpUIDisplayer
{
	private const string BUILDING_FLOOR_LABEL_NAME = "BuildingFloorLabel";
    private Label buildingFloorLabel;

    private const string MOVE_UP_FLOOR_BUTTON_NAME = "MoveUpBuildingFloorButton";
    private const string MOVE_DOWN_FLOOR_BUTTON_NAME = "MoveDownBuildingFloorButton";

    public override void Initialize()
    {
        base.Initialize();

        // Each call adds another pair of click handlers, because the button lambdas are new
        // delegates every time.
        SetupButtons();
        BindInputs();
    }

    public override void FindUIReferences()
    {
        base.FindUIReferences();

        buildingFloorLabel = uiDocument.rootVisualElement.Q<Label>(BUILDING_FLOOR_LABEL_NAME);
    }

    private void BindInputs()
    {
        SubscribeToInput(EInputAction.MoveUpFloor, EInputPressStep.PRESS_START, (int)EGameInputContext.Gameplay, MoveUpBuildingFloor);
        SubscribeToInput(EInputAction.MoveDownFloor, EInputPressStep.PRESS_START, (int)EGameInputContext.Gameplay, MoveDownBuildingFloor);
    }

    private void SetupButtons()
    {
        uiDocument.rootVisualElement.Q<Button>(MOVE_UP_FLOOR_BUTTON_NAME).clickable.clicked += () => { MoveUpBuildingFloor(); };
        uiDocument.rootVisualElement.Q<Button>(MOVE_DOWN_FLOOR_BUTTON_NAME).clickable.clicked += () => { MoveDownBuildingFloor(); };
    }

    public override void RefreshUI()
    {
        base.RefreshUI();

        RefreshBuildingFloorLabel();
    }

    private void RefreshBuildingFloorLabel()
    {
        ScpBuildingFloor buildingFloor = ScpLevelManager.GetCurrentBuildingFloor();

        // With no current floor, the label keeps its previous text instead of being cleared.
        if (buildingFloor == null) { return; }

        buildingFloorLabel.text = buildingFloor.GetEntityName();
    }

    /// <summary>
    /// Always returns true. The bool return lets this method be passed to SubscribeToInput above,
    /// as well as being called from the button lambda.
    /// </summary>
    public bool MoveUpBuildingFloor()
    {
        ScpLevelManager.MoveUpBuildingFloor();

        return true;
    }

    public bool MoveDownBuildingFloor()
    {
        ScpLevelManager.MoveDownBuildingFloor();

        return true;
    }
}
