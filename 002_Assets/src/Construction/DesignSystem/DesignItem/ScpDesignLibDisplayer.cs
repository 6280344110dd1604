/*
 * Builds one button per library design, filtered by category and by name, and highlights the
 * button whose ID matches selectedDesignID. A click only forwards the design ID through
 * onElementSelected. The highlight changes only when a caller sets the selection with
 * SetSelectedElementID and then runs RefreshUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ScpDesignLibDisplayer : ScpOpenable
{
    [SerializeField] private Transform importedListParent;
    [SerializeField] private ScpDesignCategorySelector importedCategorySelectorFilter;
    [SerializeField] private TMP_InputField importedNameFilterInput;
    [SerializeField] private GameObject designItemBtnPrefab;

    /// <summary>
    /// -1 means nothing is selected.
    /// </summary>
    private int selectedDesignID = -1;

    public Action<int> onElementSelected;

    public int GetSelectedElementID()
    {
        return selectedDesignID;
    }

    public void SetSelectedElementID(int id)
    {
        selectedDesignID = id;
    }

    public void Setup()
    {
        importedCategorySelectorFilter.Setup();
        // Changing either filter rebuilds the whole list.
        importedCategorySelectorFilter.onCategoryChange += RefreshUI;

        importedNameFilterInput.text = "";
        importedNameFilterInput.onValueChanged.AddListener((string value) =>
        {
            RefreshUI();
        });

        RefreshUI();
    }

    public void RefreshUI()
    {
        // Cleanup
        foreach (Transform child in importedListParent)
        {
            // Destroy is deferred until the end of the frame, so the old buttons still exist while
            // the new ones are added.
            Destroy(child.gameObject);
        }

        ScpDesignItemLib designLib = ScpLibManager.GetLibOfType<ScpDesignItemLib>();

        // Fill
        List<int> selectedCategoryIDs = importedCategorySelectorFilter.GetSelectedCategoryIDs();
        string searchName = importedNameFilterInput.text;
        List<ScpLibElement> designs = designLib.GetLibElements();

        for (int i = 0; i < designs.Count; i++)
        {
            // A null or empty category filter lets every design through. Otherwise a design must
            // share at least one category with the filter.
            if (selectedCategoryIDs != null && selectedCategoryIDs.Count > 0
                && !UnityExtensions.HasCommonElement(designs[i].GetDesignCategoryIDs(), selectedCategoryIDs))
            {
                continue;
            }

            // A case-sensitive substring match. For example, "Tab" matches "Table" but not
            // "table". An empty search shows everything.
            if (searchName != "" && !designs[i].GetElementName().Contains(searchName))
            {
                continue;
            }

            GameObject designBtnGO = Instantiate(designItemBtnPrefab, importedListParent);
            // Copied into a local variable so that each button's closure keeps its own ID.
            int designId = designs[i].GetElementID();
            designBtnGO.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
            {
                SelectImportedDesign(designId);
            });
            designBtnGO.GetComponentInChildren<TextMeshProUGUI>().text = designs[i].GetElementName();
            if (designId == selectedDesignID)
            {
                designBtnGO.GetComponent<UnityEngine.UI.Image>().color = Color.green;
            }
        }
    }

    public void SelectImportedDesign(int id)
    {
        // Does nothing when no one is subscribed.
        onElementSelected?.Invoke(id);
    }
}
