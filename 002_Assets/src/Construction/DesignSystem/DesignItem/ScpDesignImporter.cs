using System.IO;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using ByteCobra.Logging;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class ScpDesignImporter : ScpOpenable
{        
    public static string toImportDesignFolderPath = "Designs/ToImport/";
    public static string importedDesignFolderPath = "Designs/Imported/";
    private List<string> toImportDesignPrefabs = new List<string>();

    [SerializeField] private GameObject toImportWindow;
    [SerializeField] private Transform toImportListParent;
    
    private ScpDesignItemLibDisplayer importedDesignLibDisplayer;

    [SerializeField] private GameObject designPropertiesEditWindow;
    [SerializeField] private TextMeshProUGUI designIDText;
    [SerializeField] private TMP_InputField designNameInput;
    [SerializeField] private TMP_InputField designDescriptionInput;
    [SerializeField] private ScpDesignCategorySelector designCategorySelector;
    [SerializeField] private Button designDeleteBtn;

    [SerializeField] private Button importBtn;
    [SerializeField] private Button saveBtn;

    [SerializeField] private Transform design3DParent;
    private ScpDesignItemSpawner designSpawner;

    [SerializeField] private GameObject designItemBtnPrefab;

    private CameraController cameraController;
    private ScpDesignItem selectedDesignItem = null;

    public override void Open()
    {
        base.Open();

        Setup();
    }
    public override void Close()
    {
        Stop();

        base.Close();
    }

    public void Setup()
    {
        cameraController = Camera.main.GetComponentInChildren<CameraController>();

        if (designSpawner == null)
        {
            designSpawner = design3DParent.gameObject.AddComponent<ScpDesignItemSpawner>();
        }

        SetupToImportUI();
        SetupImportedUI();
        SetupDesignPropertiesEditUI();
        SetupGeneralUI();
        RefreshUI();
    }

    public void SetupToImportUI()
    {       
        ReloadToImportDesigns();
    }

    public void SetupImportedUI()
    {
        importedDesignLibDisplayer = GetComponentInChildren<ScpDesignItemLibDisplayer>();
        importedDesignLibDisplayer.Setup();
        importedDesignLibDisplayer.onElementSelected += SelectImportedDesign;
    }

    public void SetupDesignPropertiesEditUI()
    {
        // Name
        designNameInput.text = "";
        designNameInput.onValueChanged.AddListener((string value) =>
        {
            OnDesignNameChanged(value);
        });

        // Description
        designDescriptionInput.text = "";
        designDescriptionInput.onValueChanged.AddListener((string value) =>
        {
            OnDesignDescriptionChanged(value);
        });

        // Categories
        designCategorySelector.Setup();
        designCategorySelector.onCategoryChange += OnDesignCategoryChanged;

        // Delete
        designDeleteBtn.onClick.AddListener(OnDesignDeleteBtnClicked);
    }

    public void SetupGeneralUI()
    {
        importBtn.onClick.AddListener(OnImportBtnClicked);
        saveBtn.onClick.AddListener(OnSaveBtnClicked);
    }

    public void Stop()
    {
        if (designSpawner != null)
        {
            designSpawner.DeleteDesignInstance();
        }
    }

    public void SelectToImportDesign(int designIndex)
    {
        // Unselect
        UnselectImportedDesign();
        UnselectToImportDesign();

        // Create design
        ScpDesignItemLib designLib = ScpLibManager.GetLibOfType<ScpDesignItemLib>();
        int newDesignID = designLib.GetMaxID() + 1;

        // select new
        string toImportDesignPrefabPath = toImportDesignPrefabs[designIndex];
        selectedDesignItem = ScpDesignItem.Create(newDesignID, toImportDesignPrefabPath, "", toImportDesignPrefabPath, 
            new List<int>(designCategorySelector.GetSelectedCategoryIDs()), EScpDesignStyle.LOWPOLY, Vector3.zero, Vector3.one);

        RefreshUI();
        Refresh3D();

        cameraController?.FocusOnObject(design3DParent.gameObject, false);

    }

    public void UnselectToImportDesign()
    {
        selectedDesignItem = null;
        RefreshUI();
        Refresh3D();
    }

    public void SelectImportedDesign(int designId)
    {
        // Unselect
        UnselectImportedDesign();
        UnselectToImportDesign();

        importedDesignLibDisplayer.SetSelectedElementID(designId);

        // select new
        ScpDesignItemLib itemLib = ScpLibManager.GetLibOfType<ScpDesignItemLib>();
        selectedDesignItem = itemLib.GetLibElementByID(designId) as ScpDesignItem;

        RefreshUI();
        Refresh3D();

        cameraController?.FocusOnObject(design3DParent.gameObject, false);
    }

    public void UnselectImportedDesign()
    {
        importedDesignLibDisplayer.SetSelectedElementID(-1);
        selectedDesignItem = null;

        RefreshUI();
        Refresh3D();
    }

    public void ReloadToImportDesigns()
    {
        toImportDesignPrefabs.Clear();

        string[] files = Directory.GetFiles("Assets/Resources/" + toImportDesignFolderPath);

        foreach (var file in files)
        {
            string fileName = Path.GetFileName(file);
            if (Path.GetExtension(file) == ".prefab" && !fileName.EndsWith(".meta"))
            {
                string designPrefab = fileName.Replace(".prefab", "");
                Log.Debug("Prefab: " + designPrefab);
                toImportDesignPrefabs.Add(designPrefab);
            }            
        }
    }

    public void ImportDesign()
    {
        // Cancel if nothing to import
        if (selectedDesignItem == null)
        {
            return;
        }

        // Add to lib
        ScpDesignItemLib designLib = ScpLibManager.GetLibOfType<ScpDesignItemLib>();
        designLib.AddLibElement(selectedDesignItem);

        // Move prefab
        string toImportDesignPrefabPath = toImportDesignFolderPath + selectedDesignItem.GetDesignPrefabPath();
        string importedDesignPrefabPath = importedDesignFolderPath + selectedDesignItem.GetDesignPrefabPath();
        File.Move("Assets/Resources/" + toImportDesignPrefabPath + ".prefab", "Assets/Resources/" + importedDesignPrefabPath + ".prefab");

        // Refresh
        ReloadToImportDesigns();
        UnselectToImportDesign();
        RefreshUI();
        Refresh3D();
    }

    public void OnDesignNameChanged(string value)
    {
        if (selectedDesignItem == null)
        {
            return;
        }
        selectedDesignItem.SetElementName(value);
        RefreshUI();
    }
    public void OnDesignDescriptionChanged(string value)
    {
        if (selectedDesignItem == null)
        {
            return;
        }
        selectedDesignItem.SetDesignDescription(value);
        RefreshUI();
    }
    public void OnDesignCategoryChanged()
    {
        if (selectedDesignItem == null)
        {
            return;
        }
        selectedDesignItem.SetDesignCategoryIDs(new List<int>(designCategorySelector.GetSelectedCategoryIDs()));
        RefreshUI();
    }

    public void OnDesignDeleteBtnClicked()
    {
        if (selectedDesignItem == null)
        {
            return;
        }
        ScpDesignItemLib designLib = ScpLibManager.GetLibOfType<ScpDesignItemLib>();
        designLib.RemoveLibElement(selectedDesignItem);
        UnselectToImportDesign();
        RefreshUI();
    }

    public void OnImportBtnClicked()
    {
        ImportDesign();
    }
    public void OnSaveBtnClicked()
    {
        ScpDesignItemLib itemLib = ScpLibManager.GetLibOfType<ScpDesignItemLib>();
        itemLib.SaveLib();
    }


    public void RefreshUI()
    {
        RefreshToImportUI();
        RefreshImportedUI();
        RefreshDesignPropertiesEditUI();
        RefreshGeneralUI();
    }

    public void RefreshToImportUI()
    {
        // Load all prefabs
        ReloadToImportDesigns();

        // Clear
        foreach (Transform child in toImportListParent)
        {
            Destroy(child.gameObject);
        }

        // Fill
        for (int i = 0; i < toImportDesignPrefabs.Count; i++)
        {
            GameObject designBtnGO = Instantiate(designItemBtnPrefab, toImportListParent);
            int designIndex = i;
            designBtnGO.GetComponent<Button>().onClick.AddListener(() =>
            {
                SelectToImportDesign(designIndex);
            });
            designBtnGO.GetComponentInChildren<TextMeshProUGUI>().text = toImportDesignPrefabs[i];

            if (selectedDesignItem != null && importedDesignLibDisplayer.GetSelectedElementID() == -1 
                && toImportDesignPrefabs[i] == selectedDesignItem.GetDesignPrefabPath())
            {
                designBtnGO.GetComponent<UnityEngine.UI.Image>().color = Color.green;
            }
        }
    }

    public void RefreshImportedUI()
    {
        importedDesignLibDisplayer.RefreshUI();
    }

    public void RefreshDesignPropertiesEditUI()
    {
        designPropertiesEditWindow.SetActive(selectedDesignItem != null);
        if(selectedDesignItem == null)
        {
            return;
        }

        designIDText.text = "ID: " + selectedDesignItem.GetElementID().ToString();
        designNameInput.text = selectedDesignItem.GetElementName();
        designDescriptionInput.text = selectedDesignItem.GetDesignDescription();
        designCategorySelector.SetSelectedCategoryIDs(selectedDesignItem.GetDesignCategoryIDs());

        importBtn.gameObject.SetActive(importedDesignLibDisplayer.GetSelectedElementID() == -1);
        designDeleteBtn.gameObject.SetActive(importedDesignLibDisplayer.GetSelectedElementID() != -1);

    }

    public void RefreshGeneralUI()
    {
        saveBtn.interactable = ScpLibManager.GetLibOfType<ScpDesignItemLib>().GetLibElements().Count > 0;
    }

    public void Refresh3D()
    {        
        // Cleanup all children
        foreach (Transform child in design3DParent)
        {
            DestroyImmediate(child.gameObject);
        }

        if (selectedDesignItem == null)
        {
            return;
        }

        Vector3 boundsSize = selectedDesignItem.GetBoundsSize();       

        designSpawner = ScpDesignItemSpawner.Create(designSpawner, design3DParent.GetComponent<ScpMBEntity>(), selectedDesignItem, 
            ScpWorldPoint.CreateWorld(design3DParent.position, design3DParent.GetComponent<ScpMBEntity>()), -Vector3.one, Quaternion.identity, -1);

        GameObject designInstance = designSpawner.GetDesignInstanceGO();

        if(designInstance == null)
        {
            GameObject designPrefab = Resources.Load<GameObject>(toImportDesignFolderPath + selectedDesignItem.GetDesignPrefabPath());

            if(designPrefab != null)
            {
                designInstance = Instantiate(designPrefab, design3DParent);
            }
        }

        if (designInstance == null)
        {
            Log.Warning("Design 3D is null");
            return;
        }

        // Update center
        selectedDesignItem.UpdateBoundsSizeFromInstance(designInstance);
        selectedDesignItem.UpdateRelativeBoundsCenterFromInstance(designInstance);
    }
}
