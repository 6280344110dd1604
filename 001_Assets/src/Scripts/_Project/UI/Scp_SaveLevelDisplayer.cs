using UnityEngine;
using UnityEngine.UIElements;

public class ScpSaveLevelDisplayer : ScpUIDisplayer
{
    private Button saveButton;
    private Button loadButton;
    private Button exportButton;
    private const string SAVE_BUTTON_PARENT_NAME = "Button_Save";
    private const string LOAD_BUTTON_PARENT_NAME = "Button_Load";
    private const string EXPORT_BUTTON_PARENT_NAME = "Button_Export";
    private const string BUTTON_NAME = "Tool_Button";

    public void OnValidate()
    {
        SetDisplayerType(EUIDisplayerType.SAVE_LEVEL);
    }

    public override void Initialize()
    {
        ScpMaterialLib materialLib = ScpLibManager.GetLibOfType<ScpMaterialLib>();
        materialLib.UpdateMaterialLib();
        materialLib.SaveLib();
        base.Initialize();
        SetupButtons();
    }

    public override void FindUIReferences()
    {
        base.FindUIReferences();
    }

    private void SetupButtons()
    {
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
    }
}
