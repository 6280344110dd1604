/*
 * Base types for the panels in the inspector. ScpInspectorComponentParams names a panel and, in
 * subclasses, gives the Resources path of its prefab. ScpInspectorComponent_old is set up from
 * such params by calling SetProperties and then SetupUI. On each RefreshUI it shows the title and
 * either its folded or unfolded version.
 */
using ByteCobra.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScpInspectorComponentParams
{
    public string componentName = "Inspector Component";

    public ScpInspectorComponentParams(string componentName)
    {
        this.componentName = componentName;
    }

    public virtual string GetComponentPrefabPath()
    {
        // Subclasses override this; the base has no prefab.
        return null;
    }
}

public class ScpInspectorComponent_old : MonoBehaviour
{
    protected string componentName = "Inspector Component";

    protected ScpInspector inspector;

    [SerializeField]
    protected GameObject unFoldedVersion;
    [SerializeField]
    protected GameObject foldedVersion;
    [SerializeField]
    private TextMeshProUGUI unfoldedTitleText;
    [SerializeField]
    private TextMeshProUGUI foldedTitleText;
    [SerializeField]
    private Button foldButton;
    [SerializeField]
    private Button unFoldButton;

    /// <summary>
    /// Chooses between foldedVersion and unFoldedVersion on refresh.
    /// </summary>
    protected bool isFolded = false;

    public virtual void Setup(ScpInspector inspector, ScpInspectorComponentParams inspectorComponentParams)
    {
        // Properties come first, because subclass SetupUI and refresh code read the entity that
        // SetProperties stores.
        SetProperties(inspector, inspectorComponentParams);
        SetupUI();
    }

    protected virtual void SetProperties(ScpInspector inspector, ScpInspectorComponentParams inspectorComponentParams)
    {
        this.inspector = inspector;
        this.componentName = inspectorComponentParams.componentName;
    }

    public virtual void Delete()
    {
        // Unregistering before destroying keeps the inspector's dictionary free of a destroyed
        // panel.
        inspector.UnregisterComponent(this);
        
        Destroy(gameObject);
    }

    protected virtual void SetupUI()
    {
        SetupFoldingUI();
    }

    protected void SetupFoldingUI()
    {
        foldButton.onClick.AddListener(OnFoldButtonClicked);
        unFoldButton.onClick.AddListener(OnUnfoldButtonClicked);
    }

    public void OnFoldButtonClicked()
    {
        isFolded = true;
        // Refreshes the whole inspector, whose pass calls RefreshUI here and applies the new fold
        // state.
        inspector.RefreshUI();
    }

    public void OnUnfoldButtonClicked()
    {
        isFolded = false;
        inspector.RefreshUI();
    }

    public virtual void RefreshUI()
    {
        UpdateTitles();
        UdpateFoldingState();
    }

    protected void UdpateFoldingState()
    {
        foldedVersion.SetActive(isFolded);
        unFoldedVersion.SetActive(!isFolded);
    }

    protected void UpdateTitles()
    {
        unfoldedTitleText.text = componentName;
        foldedTitleText.text = componentName;
    }
}
