/*
 * Shows the library's designs as a list of buttons, filtered by a category selector and a name
 * field, and raises callbacks when a design is picked or a new one is created. Setup wires the
 * filters and the create button, and each handler replaces any earlier one, so calling Setup again
 * does not stack listeners. RefreshUI rebuilds the whole list from ScpLibManager's library when
 * Setup runs, when the panel opens, when either filter changes and after a creation.
 * selectedDesignID is set from outside and only decides which button is tinted green.
 */
using System;
using ByteCobra.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScpCompositeDesignLibDisplayer : ScpOpenable
{
    [Header("COMPOSITE DESIGN LIB DISPLAYER")] 
    [SerializeField] private Transform importedListParent;
    [SerializeField] private ScpDesignCategorySelector importedCategorySelectorFilter;
    [SerializeField] private TMP_InputField importedNameFilterInput;
    [SerializeField] private Button createNewCompositeDesignBtn;
    [SerializeField] private GameObject compositeDesignBtnPrefab;
    
    /// <summary>
    /// -1 matches no design from the library, so no button is highlighted.
    /// </summary>
    private int selectedDesignID = -1;
    [HideInInspector] public Action<int> onCompositeDesignSelected;
    [HideInInspector] public Action<int> onCompositeDesignCreated;

    public int GetSelectedDesignID()
    {
        return selectedDesignID;
    }

    public void SetSelectedDesignID(int id)
    {
        selectedDesignID = id;
    }

    public override void Open()
    {
        base.Open();
        RefreshUI();
    }

    public void Setup()
    {
        importedCategorySelectorFilter.Setup();
        // Setting the delegate to null before adding the handler drops earlier subscribers, so
        // RefreshUI runs only once per category change.
        importedCategorySelectorFilter.onCategoryChange = null;
        importedCategorySelectorFilter.onCategoryChange += RefreshUI;

        importedNameFilterInput.text = "";
        importedNameFilterInput.onValueChanged.RemoveAllListeners();
        importedNameFilterInput.onValueChanged.AddListener((value) => { RefreshUI(); });

        if (createNewCompositeDesignBtn)
        {
            createNewCompositeDesignBtn.onClick.RemoveAllListeners();
            createNewCompositeDesignBtn.onClick.AddListener(CreateNewCompositeDesign);
        }

        RefreshUI();
    }

    public void RefreshUI()
    {
        // Destroy removes the objects at the end of the frame, so the old buttons are still
        // children while the new ones are added below.
        foreach (Transform child in importedListParent)
        {
            Destroy(child.gameObject);
        }

        var filterCategoryIDs = importedCategorySelectorFilter.GetSelectedCategoryIDs();
        string filterName = importedNameFilterInput.text;
        
        var compositeDesigns = ScpLibManager.GetCompositeDesignLib().GetCompositeDesigns();
        for (int i = 0; i < compositeDesigns.Count; i++)
        {
            // Filtering design per category.
            // Ignoring if filterCategoryIDs is null or empty
            if (filterCategoryIDs != null && filterCategoryIDs.Count > 0 &&
                !compositeDesigns[i].GetDesignCategoryIDs().HasCommonElement(filterCategoryIDs))
            {
                continue;
            }

            // Filtering design per name, ignore if filterName is empty
            if (filterName != "" && !compositeDesigns[i].GetCompositeDesignName().Contains(filterName))
            {
                continue;
            }

            GameObject compositeDesignButton = Instantiate(compositeDesignBtnPrefab, importedListParent);
            // The ID is copied into a variable inside the loop. A lambda that captured i would
            // read its value after the loop had ended, so every button would get the same index.
            int designId = compositeDesigns[i].GetCompositeDesignID();
            compositeDesignButton.GetComponent<Button>().onClick.AddListener(() => { SelectImportedDesign(designId); });
            compositeDesignButton.GetComponentInChildren<TextMeshProUGUI>().text = compositeDesigns[i].GetCompositeDesignName();
            if (designId == selectedDesignID)
            {
                compositeDesignButton.GetComponent<Image>().color = Color.green;
            }
        }
    }

    /// <summary>
    /// Only raises the callback; selectedDesignID and the highlight change only after
    /// SetSelectedDesignID is called and the list is refreshed.
    /// </summary>
    public void SelectImportedDesign(int id)
    {
        onCompositeDesignSelected?.Invoke(id);
    }

    public void CreateNewCompositeDesign()
    {
        // Example: with a library maxID of 7 the new design gets ID 8. AddCompositeDesign then
        // sees 8 > 7 and raises maxID to 8, so the next design gets 9. The null child arrays
        // become empty arrays inside Create.
        ScpCompositeDesignKeyInfos newCompositeDesign = ScpCompositeDesignKeyInfos.Create(null, -1, ScpLibManager.GetCompositeDesignLib().GetMaxID() + 1, "New Composite Design", "", new System.Collections.Generic.List<int>(), -1,
            ScpSizeBoxKeyInfos.Create(-1, -1, Vector3.one, Vector3.zero), null, null, null, null, null, null, null);
        ScpLibManager.GetCompositeDesignLib().AddCompositeDesign(newCompositeDesign);
        Log.Debug("created new composite design with id " + newCompositeDesign.GetCompositeDesignID());
        onCompositeDesignCreated?.Invoke(newCompositeDesign.GetCompositeDesignID());
        RefreshUI();
    }
}
