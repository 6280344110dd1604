/*
 * Editor window for the design category library. It holds a searchable list of category buttons, a
 * properties panel showing the selected category's name, color and ID, and buttons to add, delete
 * and save categories. Awake wires every widget to its callback and draws the UI. After that, each
 * callback changes the library or selectedCategoryID and calls RefreshUI, which rebuilds the whole
 * button list and repaints the properties panel from the library. Edits change only the in-memory
 * library until the save button writes it out as JSON.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScpDesignCategoryImporter : ScpOpenable
{
    [SerializeField]
    TMP_InputField searchBar = default;

    [SerializeField]
    Button addBtn = default;

    [SerializeField]
    GameObject categoryListBtnPrefab = default;

    [SerializeField]
    Transform categoryListBtnParent = default;

    [SerializeField]
    GameObject categoryPropertiesWindow = default;

    [SerializeField]
    TMP_InputField categoryNameInputField = default;

    [SerializeField]
    Button categoryColorBtn = default;

    [SerializeField]
    FlexibleColorPicker categoryColorPicker = default;

    [SerializeField]
    Button deleteBtn = default;

    [SerializeField]
    TextMeshProUGUI idText = default;

    [SerializeField]
    Button saveBtn = default;

    /// <summary>
    /// Whether the color picker is shown. The color button toggles it, and selecting any category
    /// resets it to false.
    /// </summary>
    bool isPickingColor = false;

    protected override void Awake()
    {
        base.Awake();
        Setup();
        RefreshUI();
    }

    public override void Open()
    {
        base.Open();
        RefreshUI();

    }

    /// <summary>
    /// Supplies the picker's current color: the selected category's color, or white when nothing is
    /// selected.
    /// </summary>
    public Color GetColor()
    {
        if (selectedCategoryID == -1)
        {
            return Color.white;
        }

        return ScpLibManager.GetDesignCategoryLib().GetDesignCategoryByID(selectedCategoryID).GetDesignCategoryColor();
    }

    public void Setup()
    {
        SetupSaveBtn();
        SetupSearchBar();
        SetupAddBtn();
        SetupCategoryList();
        SetupCategoryProperties();
    }

    public void SetupSaveBtn()
    {
        saveBtn.onClick.RebindListener(SaveBtnCallback);
    }

    public void SetupSearchBar()
    {
        searchBar.onValueChanged.RemoveAllListeners();
        searchBar.onValueChanged.AddListener(SearchBarEditedCallback);
    }

    public void SetupAddBtn()
    {
        addBtn.onClick.RemoveAllListeners();
        addBtn.onClick.AddListener(AddBtnCallback);
    }

    public void SetupCategoryList()
    {

    }

    public void SetupCategoryListBtn(Button button, int categoryID)
    {
        button.onClick.RemoveAllListeners();
        // Each button captures its own categoryID, so clicking it selects that category. The
        // button's label and tint come from the library entry.
        button.onClick.AddListener(() => CategoryListBtnCallback(categoryID));

        var category = ScpLibManager.GetDesignCategoryLib().GetDesignCategoryByID(categoryID);

        button.GetComponentInChildren<TextMeshProUGUI>().text = category.GetDesignCategoryName();
        button.GetComponent<Image>().color = category.GetDesignCategoryColor();
    }

    public void SetupCategoryProperties()
    {
        categoryNameInputField.onValueChanged.RemoveAllListeners();
        categoryNameInputField.onValueChanged.AddListener(CategoryNameInputFieldEditedCallback);

        categoryColorBtn.onClick.RemoveAllListeners();
        categoryColorBtn.onClick.AddListener(CategoryColorBtnCallback);

        deleteBtn.onClick.RemoveAllListeners();
        deleteBtn.onClick.AddListener(DeleteBtnCallback);

        categoryColorPicker.onColorChange.RemoveAllListeners();
        categoryColorPicker.onColorChange.AddListener(CategoryColorInputFieldEditedCallback);
        // The picker reads its color through GetColor, so it follows whichever category is
        // selected.
        categoryColorPicker.getColorDelegate = GetColor;
    }

    public void SaveBtnCallback()
    {
        ScpLibManager.GetDesignCategoryLib().SaveDesignCategoryLib();
    }

    public void AddBtnCallback()
    {
        var lib = ScpLibManager.GetDesignCategoryLib();

        // GetNextID is one past the highest ID ever added, and removal never lowers it, so IDs are
        // not reused. For example, with 0, 1 and 2 added it returns 3, and it still returns 3
        // after 2 is deleted.
        var designCategory = new ScpDesignCategory(lib.GetNextID(), "New Category", Color.white);

        lib.AddScpDesignCategory(designCategory);

        // Selecting the new category opens its properties, and the refresh adds its button to the
        // list.
        SelectCategory(designCategory.GetDesignCategoryID());
    }

    public void CategoryColorBtnCallback()
    {
        isPickingColor = !isPickingColor;
        RefreshUI();
    }

    public void CategoryListBtnCallback(int categoryID)
    {
        SelectCategory(categoryID);
    }

    public void SearchBarEditedCallback(string text)
    {
        RefreshUI();
    }

    public void CategoryNameInputFieldEditedCallback(string text)
    {
        var category = ScpLibManager.GetDesignCategoryLib().GetDesignCategoryByID(selectedCategoryID);

        // The rename goes straight into the library entry, and RefreshUI then rebuilds the list so
        // the button shows the new name.
        category.SetDesignCategoryName(text);
        RefreshUI();
    }

    public void CategoryColorInputFieldEditedCallback(Color color)
    {
        var category = ScpLibManager.GetDesignCategoryLib().GetDesignCategoryByID(selectedCategoryID);

        category.SetDesignCategoryColor(color);
        RefreshUI();
    }

    public void DeleteBtnCallback()
    {
        var lib = ScpLibManager.GetDesignCategoryLib();
        var category = lib.GetDesignCategoryByID(selectedCategoryID);
        lib.RemoveScpDesignCategory(category);

        // Selecting -1 hides both the properties panel and the color picker.
        SelectCategory(-1);
    }

    public void SelectCategory(int categoryID)
    {
        selectedCategoryID = categoryID;
        // Switching category always closes the color picker.
        isPickingColor = false;
        RefreshUI();
    }

    public void RefreshUI()
    {
        RefreshCategoryList();
        RefreshCategoryProperties();
    }

    /// <summary>
    /// Buttons created by the last RefreshCategoryList. All of them are destroyed and recreated on
    /// every refresh.
    /// </summary>
    List<GameObject> categoryListBtns = new List<GameObject>();

    public void RefreshCategoryList()
    {
        // Destroy all buttons
        for (int i = 0; i < categoryListBtns.Count; i++)
        {
            Destroy(categoryListBtns[i]);
        }
        categoryListBtns.Clear();

        var categories = ScpLibManager.GetDesignCategoryLib().GetDesignCategorys();
        var searchText = searchBar.text;

        // Keeps the categories whose name contains the search text as an ordinal, case-sensitive
        // substring. For example, "Wall" matches "Walls" but not "wall".
        if(searchText != "")
        {
            var filteredCategories = new List<ScpDesignCategory>();
            for (int i = 0; i < categories.Count; i++)
            {
                if(categories[i].GetDesignCategoryName().Contains(searchText))
                {
                    filteredCategories.Add(categories[i]);
                }
            }
            // From here categories points at the filtered copy, so the library's own list is never
            // altered.
            categories = filteredCategories;
        }

        // Create all buttons
        for (int i = 0; i < categories.Count; i++)
        {
            var button = Instantiate(categoryListBtnPrefab, categoryListBtnParent);
            categoryListBtns.Add(button);
            SetupCategoryListBtn(button.GetComponent<Button>(), categories[i].GetDesignCategoryID());
        }
    }

    /// <summary>
    /// -1 means no category is selected.
    /// </summary>
    int selectedCategoryID = -1;

    public void RefreshCategoryProperties()
    {
        // Both panels are toggled before the early return, so they update even when nothing is
        // selected.
        categoryPropertiesWindow.SetActive(selectedCategoryID != -1);
        categoryColorPicker.gameObject.SetActive(isPickingColor);
        if (selectedCategoryID == -1)
        {
            return;
        }

        var category = ScpLibManager.GetDesignCategoryLib().GetDesignCategoryByID(selectedCategoryID);

        categoryNameInputField.text = category.GetDesignCategoryName();
        categoryColorBtn.GetComponent<Image>().color = category.GetDesignCategoryColor();
        idText.text = "ID: " + category.GetDesignCategoryID();
    }
}
