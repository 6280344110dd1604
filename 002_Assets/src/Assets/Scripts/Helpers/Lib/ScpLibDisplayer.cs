/*
 * Shows a library's elements as a filterable list of buttons. Setup wires the category selector
 * and the name field to RefreshUI, which rebuilds the whole list from GetLib each time. Clicking
 * an entry only reports its ID through onElementSelected; the green highlight changes only when
 * the owner calls SetSelectedElementID. Subclasses pick the library by overriding GetLib.
 */
using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class ScpLibDisplayer : ScpOpenable
{
    [Header("LIB DISPLAYER")]
    [SerializeField] private Transform importedListParent;
    [SerializeField] private ScpDesignCategorySelector importedCategorySelectorFilter;
    [SerializeField] private TMP_InputField importedNameFilterInput;
    [SerializeField] private Button createNewElementBtn;
    [SerializeField] private GameObject elementBtnPrefab;
    private int selectedDesignID = -1;
    [HideInInspector] public Action<int> onElementSelected;
    [HideInInspector] public Action onCreateElementPressed;
    
    public int GetSelectedElementID()
    {
        return selectedDesignID;
    }
    
    public void SetSelectedElementID(int id)
    {
        selectedDesignID = id;
        RefreshUI();
    }
    
    protected virtual ScpLib GetLib()
    {
        throw new NotImplementedException();
    }
    
    public override void Open()
    {
        base.Open();
        RefreshUI();
    }
    
    public void Setup()
    {
        importedCategorySelectorFilter.Setup();
        // Clearing before subscribing keeps repeated Setup calls from stacking RefreshUI handlers;
        // the listener removals below do the same for the input field and the button.
        importedCategorySelectorFilter.onCategoryChange = null; //reset when current designer window is closed
        importedCategorySelectorFilter.onCategoryChange += RefreshUI;
        
        importedNameFilterInput.text = "";
        importedNameFilterInput.onValueChanged.RemoveAllListeners();
        importedNameFilterInput.onValueChanged.AddListener((string value) =>
        {
            RefreshUI();
        });

        // The create button is optional; Unity's object check skips it when it is unassigned.
        if (createNewElementBtn)
        {
            createNewElementBtn.onClick.RemoveAllListeners();
            createNewElementBtn.onClick.AddListener(CreateNewCompositeDesign);
        }
        RefreshUI();
    }

    public void RefreshUI()
    {
        // empty list
        foreach (Transform child in importedListParent)
        {
            // Destroy is deferred to the end of the frame, so removing children while iterating
            // the Transform does not disturb the loop.
            Destroy(child.gameObject);
        }

        // Apply filters
        // create filters from filter inputs
        List<int> designCategoryIDFilter = importedCategorySelectorFilter.GetSelectedCategoryIDs();
        string nameFilter = importedNameFilterInput.text;

        ScpLib currentLib = GetLib();
        if (currentLib == null)
        {
            Log.Warning("no lib found");
            return;
        }
        List<ScpLibElement> currentLibElements = currentLib.GetLibElements();

        for (int i = 0; i < currentLibElements.Count; i++)
        {
            // A null or empty category selection lets every element through; otherwise
            // HasCommonElement must succeed against the selected IDs.
            if (designCategoryIDFilter == null || designCategoryIDFilter.Count <= 0 || currentLibElements[i].GetDesignCategoryIDs().HasCommonElement(designCategoryIDFilter))
            { // category filter
                // string.Contains is ordinal and case-sensitive, so a filter of "wall" does not
                // match "Wall".
                if (nameFilter == "" || currentLibElements[i].GetElementName().Contains(nameFilter))
                { // name filter
                    GameObject newImportedElementListBtn = Instantiate(elementBtnPrefab, importedListParent);

                    // Copied to a local so that each button's closure keeps its own ID instead of
                    // sharing the loop variable.
                    int designId = currentLibElements[i].GetElementID();
                    newImportedElementListBtn.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        SelectImportedDesign(designId);
                    });
                    newImportedElementListBtn.GetComponentInChildren<TextMeshProUGUI>().text = currentLibElements[i].GetElementName();
                    if (designId == selectedDesignID)
                    {
                        newImportedElementListBtn.GetComponent<Image>().color = Color.green;
                    }
                }
            }
        }
    }
    
    public void SelectImportedDesign(int id)
    {
        onElementSelected?.Invoke(id);
    }
    
    public void CreateNewCompositeDesign()
    {
        onCreateElementPressed?.Invoke();
    }
}
