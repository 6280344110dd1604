/*
 * Edits the name, description and categories of one composite design in a window, and lets the
 * user delete it. Setup wires the two input fields, the category selector and the delete button to
 * handlers. Each handler writes to the held design, raises onPropertiesChanged or
 * onDeletedCompositeDesign, then calls RefreshUI. RefreshUI hides the window while no design is
 * held and otherwise copies the design's fields back into the widgets. Setup must run before edits
 * can reach a design, because the listeners only exist after it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScpCompositeDesignPropertiesDisplayer : ScpOpenable
{
    [Header("COMPOSITE DESIGN PROPERTIES DISPLAYER")]
    [SerializeField]
    TextMeshProUGUI designIDText = default;

    [SerializeField]
    TMP_InputField designNameInput = default;

    [SerializeField]
    TMP_InputField designDescriptionInput = default;

    [SerializeField]
    ScpDesignCategorySelector designCategorySelector = default;

    [SerializeField]
    Button designDeleteBtn = default;

    public System.Action onDeletedCompositeDesign;
    public System.Action onPropertiesChanged;

    /// <summary>
    /// The design being edited. Null means there is nothing to show, and every handler returns
    /// early in that case.
    /// </summary>
    ScpCompositeDesignKeyInfos compositeDesign = default;

    public ScpCompositeDesignKeyInfos GetCompositeDesign()
    {
        return compositeDesign;
    }

    public void SetCompositeDesign(ScpCompositeDesignKeyInfos design)
    {
        compositeDesign = design;
        // Setting a design, including null, immediately repaints the widgets from it.
        RefreshUI();
    }

    public override void Open()
    {
        base.Open();
        RefreshUI();
    }

    public void Setup()
    {
        // Setup name input
        designNameInput.text = "";
        designNameInput.onValueChanged.AddListener((string value) =>
        {
            OnDesignNameChanged(value);
        });

        // Setup description input
        designDescriptionInput.text = "";
        designDescriptionInput.onValueChanged.AddListener((string value) =>
        {
            OnDesignDescriptionChanged(value);
        });

        // Setup category selector
        designCategorySelector.Setup();
        designCategorySelector.onCategoryChange += OnDesignCategoryChanged;

        // Setup delete btn
        designDeleteBtn.onClick.AddListener(OnDesignDeleteBtnClicked);
    }

    public void RefreshUI()
    {
        // Visibility follows the held design: a null design hides the window and skips all the
        // widget updates below.
        window.SetActive(compositeDesign != null);
        if (compositeDesign == null)
        {
            return;
        }
        
        // Set ID
        designIDText.text = "ID: " + compositeDesign.GetCompositeDesignID();

        // Set name
        designNameInput.text = compositeDesign.GetCompositeDesignName();

        // Set description
        designDescriptionInput.text = compositeDesign.GetCompositeDesignDescription();

        // Set category selector
        designCategorySelector.SetSelectedCategoryIDs(compositeDesign.GetDesignCategoryIDs());
    }

    public void OnDesignNameChanged(string value)
    {
        if (compositeDesign == null)
        {
            return;
        }

        compositeDesign.SetCompositeDesignName(value);
        onPropertiesChanged?.Invoke();
        RefreshUI();
    }

    public void OnDesignDescriptionChanged(string value)
    {
        if (compositeDesign == null)
        {
            return;
        }

        compositeDesign.SetCompositeDesignDescription(value);
        onPropertiesChanged?.Invoke();
        RefreshUI();
    }

    public void OnDesignCategoryChanged()
    {
        if (compositeDesign == null)
        {
            return;
        }

        // The selector's ID list is copied into a new list before it is stored on the design.
        compositeDesign.SetDesignCategoryIDs(new List<int>(designCategorySelector.GetSelectedCategoryIDs()));
        onPropertiesChanged?.Invoke();
        RefreshUI();
    }

    public void OnDesignDeleteBtnClicked()
    {
        if (compositeDesign == null)
        {
            return;
        }

        ScpLibManager.GetCompositeDesignLib().RemoveCompositeDesign(compositeDesign);
        onDeletedCompositeDesign?.Invoke();
        RefreshUI();
    }
}
