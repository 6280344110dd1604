/*
 * Serializable record of one design category's ID, name and color. The ID can be set only through
 * the constructor. The name and color have setters, which the category importer calls while the
 * user edits.
 */
using UnityEngine;

[System.Serializable]
public class ScpDesignCategory
{
    [SerializeField]
    private int designCategoryID = -1;

    [SerializeField]
    private string designCategoryName = "";

    [SerializeField]
    private Color designCategoryColor = Color.green;

    public int GetDesignCategoryID()
    {
        return designCategoryID;
    }

    public string GetDesignCategoryName()
    {
        return designCategoryName;
    }

    public void SetDesignCategoryName(string newName)
    {
        designCategoryName = newName;
    }

    public Color GetDesignCategoryColor()
    {
        return designCategoryColor;
    }

    public void SetDesignCategoryColor(Color newColor)
    {
        designCategoryColor = newColor;
    }

    /// <summary>
    /// The importer's add button calls this with the library's next free ID, a placeholder name and
    /// white.
    /// </summary>
    public ScpDesignCategory(int designCategoryID, string designCategoryName, Color designCategoryColor)
    {
        this.designCategoryID = designCategoryID;
        this.designCategoryName = designCategoryName;
        this.designCategoryColor = designCategoryColor;
    }
}
