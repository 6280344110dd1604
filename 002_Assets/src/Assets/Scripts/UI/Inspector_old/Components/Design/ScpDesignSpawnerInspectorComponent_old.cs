/*
 * Parameter classes that carry a design spawner into the old inspector, and the component that
 * edits that spawner. The two concrete parameter classes differ only in the component name and the
 * prefab path. SetProperties takes the spawner from the parameters. SetupUI subscribes the seed
 * field, the regenerate button, the type dropdown and the design ID field. Each handler writes to
 * the spawner and then asks the inspector to refresh, and RefreshUI reads the seed, type and
 * design ID back into the widgets.
 */
using ByteCobra.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScpDesignSpawnerInspectorComponentParams : ScpInspectorComponentParams
{
    public ScpDesignSpawner designSpawner;

    public ScpDesignSpawnerInspectorComponentParams(ScpDesignSpawner designSpawner, string componentName)
        : base(componentName)
    {
        this.designSpawner = designSpawner;
    }
}

public class ScpDesignItemSpawnerInspectorComponentParams : ScpDesignSpawnerInspectorComponentParams
{
    public ScpDesignItemSpawnerInspectorComponentParams(ScpDesignSpawner designSpawner)
        : base(designSpawner, "Design Item Spawner")
    {
    }

    public override string GetComponentPrefabPath()
    {
        return "Prefabs/UI/Inspector/DesignItemSpawnerInspectorComponentPrefab";
    }
}

public class ScpCompositeDesignSpawnerInspectorComponentParams : ScpDesignSpawnerInspectorComponentParams
{
    public ScpCompositeDesignSpawnerInspectorComponentParams(ScpDesignSpawner designSpawner)
        : base(designSpawner, "Composite Design Spawner")
    {
    }

    public override string GetComponentPrefabPath()
    {
        return "Prefabs/UI/Inspector/CompositeDesignSpawnerInspectorComponentPrefab";
    }
}

public class ScpDesignSpawnerInspectorComponentOld : ScpInspectorComponent_old
{
    [SerializeField]
    protected TMP_InputField generationSeedInputField;
    [SerializeField]
    protected Button regenerateBtn;

    [SerializeField]
    protected TMP_Dropdown spawnerTypeDropdown;

    [SerializeField]
    protected TMP_InputField designIDInputField;

    protected ScpDesignSpawner designSpawner;


    protected override void SetProperties(ScpInspector inspector, ScpInspectorComponentParams inspectorComponentParams)
    {
        base.SetProperties(inspector, inspectorComponentParams);

        ScpDesignSpawnerInspectorComponentParams componentParams = inspectorComponentParams as ScpDesignSpawnerInspectorComponentParams;
        // The as cast gives null for parameters of any other type. In that case the error is
        // logged and designSpawner keeps its previous value.
        if (componentParams == null)
        {
            Log.Error("ScpDesignSpawnerInspectorComponentParams is null!");
            return;
        }
        this.designSpawner = componentParams.designSpawner;
    }

    protected override void SetupUI()
    {
        base.SetupUI();

        SetupGenerationSeedUI();

        spawnerTypeDropdown.onValueChanged.AddListener(OnSpawnerTypeChanged);
        designIDInputField.onEndEdit.AddListener(OnDesignIDChanged);
    }

    private void SetupGenerationSeedUI()
    {
        generationSeedInputField.onEndEdit.AddListener(OnGenerationSeedChanged);

        regenerateBtn.onClick.AddListener(OnRegenerateBtnClicked);
    }

    public void OnGenerationSeedChanged(string value)
    {
        // int.Parse throws on text it cannot read, so the spawner and the UI are left unchanged.
        int generationSeed = int.Parse(value);
        designSpawner.SetGenerationSeed(generationSeed);
        inspector.RefreshUI();
    }

    public void OnRegenerateBtnClicked()
    {
        // The int Random.Range excludes its maximum, so the seed lies in [0, 999999].
        designSpawner.SetGenerationSeed(Random.Range(0, 1000000));
        inspector.RefreshUI();
    }

    public void OnSpawnerTypeChanged(int value)
    {
        // The dropdown index is cast directly to the enum, so the option order must match the
        // EDesignSpawnerType values.
        EDesignSpawnerType spawnerType = (EDesignSpawnerType)value;
        designSpawner.SetSpawnerType(spawnerType);
        inspector.RefreshUI();
    }

    public void OnDesignIDChanged(string value)
    {
        int designID = int.Parse(value);
        designSpawner.ChangeDesign(designID);
        inspector.RefreshUI();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();

        // Nullcheck
        if (designSpawner == null)
        {
            // Returns before touching the widgets when SetProperties has not stored a spawner.
            return;
        }

        generationSeedInputField.text = designSpawner.GetGenerationSeed().ToString();
        spawnerTypeDropdown.value = (int)designSpawner.GetSpawnerType();
        designIDInputField.text = GetDesignID().ToString();
    }

    protected int GetDesignID()
    {
        if (designSpawner is ScpDesignItemSpawner designItemSpawner)
        {
            // Gives -1 when the spawner has no design item. For any other spawner type, the method
            // returns -1 below.
            return designItemSpawner.GetDesignItem()?.GetElementID() ?? -1;
        }
        if (designSpawner is ScpCompositeDesignSpawner compositeDesignSpawner)
        {
            return compositeDesignSpawner.GetCompositeDesign()?.GetCompositeDesignID() ?? -1;
        }
        return -1;
    }
}
