/*
 * Lets the user pick a set of design category IDs. Selected categories appear as buttons that
 * remove them when clicked. Typing in the search field shows buttons for matching categories that
 * are not yet selected, and clicking one adds it. Every change rebuilds both button groups from
 * selectedCategoryIDs and the library. AddCategory and RemoveCategory raise onCategoryChange after
 * the rebuild. SetSelectedCategoryIDs keeps the caller's list itself rather than a copy, so later
 * adds and removes change that list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScpDesignCategorySelector : MonoBehaviour
{
    [SerializeField]
    TMP_InputField searchInput = default;

    [SerializeField]
    Transform selectedCategoryParent = default;

    [SerializeField]
    GameObject selectedCategoryPrefab = default;

    [SerializeField]
    Transform categoryListParent = default;

    [SerializeField]
    GameObject categoryListPrefab = default;

    List<GameObject> selectedCategoryObjects = new List<GameObject>();
    List<GameObject> categoryListObjects = new List<GameObject>();

    /// <summary>
    /// IDs in selection order. AddCategory adds no duplicates, but a list passed to
    /// SetSelectedCategoryIDs is kept as given.
    /// </summary>
    List<int> selectedCategoryIDs = new List<int>();
    /// <summary>
    /// True while the search field holds text. The result list is shown only then.
    /// </summary>
    bool isSearching = false;

    public System.Action onCategoryChange = default;

    public List<int> GetSelectedCategoryIDs()
    {
        return selectedCategoryIDs;
    }

    public void SetSelectedCategoryIDs(List<int> categoryIDs)
    {
        selectedCategoryIDs = categoryIDs;
        RefreshUI();
    }

    protected void Start()
    {
        Setup();
    }

    public void Setup()
    {
        SetupSearchInput();

        // Init ui
        OnSearchInputChanged("");
    }

    public void SetupSearchInput()
    {
        searchInput.onValueChanged.AddListener((string value) =>
        {
            OnSearchInputChanged(value);
        });
    }

    public void SetupSelectedCategoryBtn(Button button, int categoryID)
    {
        button.onClick.AddListener(() =>
        {
            OnSelectedCategoryBtnPressed(categoryID);
        });
        SetupCategoryBtn(button, categoryID);
    }

    public void SetupUnselectedCategoryBtn(Button button, int categoryID)
    {
        button.onClick.AddListener(() =>
        {
            OnCategoryBtnPressed(categoryID);
        });
        SetupCategoryBtn(button, categoryID);
    }

    public void SetupCategoryBtn(Button button, int categoryID)
    {
        var category = ScpLibManager.GetDesignCategoryLib().GetDesignCategoryByID(categoryID);

        // An ID that is not found in the library leaves the button with the prefab's text and
        // color.
        if (category == null)
        {
            return;
        }

        button.GetComponentInChildren<TextMeshProUGUI>().text = category.GetDesignCategoryName();
        button.GetComponent<Image>().color = category.GetDesignCategoryColor();
    }

    public void AddCategory(int categoryID)
    {
        // Adding an ID that is already selected does nothing and raises no event.
        if (selectedCategoryIDs.Contains(categoryID))
        {
            return;
        }

        selectedCategoryIDs.Add(categoryID);
        RefreshUI();
        onCategoryChange?.Invoke();
    }

    public void RemoveCategory(int categoryID)
    {
        if (!selectedCategoryIDs.Contains(categoryID))
        {
            return;
        }

        selectedCategoryIDs.Remove(categoryID);
        RefreshUI();
        onCategoryChange?.Invoke();
    }

    public void OnSearchInputChanged(string value)
    {
        isSearching = value != "";
        RefreshUI();
    }

    public void OnSelectedCategoryBtnPressed(int categoryID)
    {
        RemoveCategory(categoryID);
    }

    public void OnCategoryBtnPressed(int categoryID)
    {
        // Clearing the search first lets the input's change listener hide the result list, and
        // then the category is added.
        searchInput.text = "";
        AddCategory(categoryID);
    }

    public void RefreshUI()
    {
        RefreshSelectedCategory();
        RefreshCategoryList();
    }

    public void RefreshSelectedCategory()
    {
        // Destroy btns
        foreach (var selectedCategoryObject in selectedCategoryObjects)
        {
            Destroy(selectedCategoryObject);
        }
        selectedCategoryObjects.Clear();

        // Create all selected category btns
        foreach (var categoryID in selectedCategoryIDs)
        {
            var selectedCategoryObject = Instantiate(selectedCategoryPrefab, selectedCategoryParent);
            SetupSelectedCategoryBtn(selectedCategoryObject.GetComponent<Button>(), categoryID);
            selectedCategoryObjects.Add(selectedCategoryObject);
        }
    }

    public void RefreshCategoryList()
    {
        categoryListParent.gameObject.SetActive(isSearching);

        foreach (var categoryListObject in categoryListObjects)
        {
            Destroy(categoryListObject);
        }
        categoryListObjects.Clear();

        if (!isSearching)
        {
            return;
        }

        var categories = ScpLibManager.GetDesignCategoryLib().GetDesignCategorys();
        var searchText = searchInput.text;

        // Uses the same ordinal, case-sensitive substring match as the importer's category list.
        if(searchText != "")
        {
            var filteredCategories = new List<ScpDesignCategory>();
            for (int i = 0; i < categories.Count; i++)
            {
                if (categories[i].GetDesignCategoryName().Contains(searchText))
                {
                    filteredCategories.Add(categories[i]);
                }
            }
            categories = filteredCategories;
        }

        foreach (var category in categories)
        {
            var categoryID = category.GetDesignCategoryID();

            // Categories that are already selected are left out of the results, so a category is
            // never offered twice.
            if (selectedCategoryIDs.Contains(categoryID))
            {
                continue;
            }

            var categoryListObject = Instantiate(categoryListPrefab, categoryListParent);
            SetupUnselectedCategoryBtn(categoryListObject.GetComponent<Button>(), categoryID);
            categoryListObjects.Add(categoryListObject);
        }
    }
}
