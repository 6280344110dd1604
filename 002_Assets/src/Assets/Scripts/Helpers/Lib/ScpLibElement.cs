/*
 * Base record for every library entry: an ID, a name, a description and a list of category IDs,
 * all serialized by Unity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ScpLibElement
{
    [SerializeField] private string elementName = "";
    /// <summary>
    /// -1 means no ID yet; ScpTextureGeometryDataLib.AddLibElement replaces it with the next maxID.
    /// </summary>
    [SerializeField] private int elementID = -1;
    [SerializeField] private string designItemDescription = "";
    [SerializeField] private List<int> designItemCategoryIDs = new List<int>();

    public ScpLibElement(int elementID, string elementName, string designItemDescription, List<int> designItemCategoryIDs)
    {
        this.elementID = elementID;
        this.elementName = elementName;
        this.designItemDescription = designItemDescription;
        // The list is stored by reference, and GetDesignCategoryIDs returns that same list, so a
        // caller that changes it changes the element.
        this.designItemCategoryIDs = designItemCategoryIDs;
    }
    
    public int GetElementID()
    {
        return elementID;
    }

    public void SetElementID(int id)
    {
        elementID = id;
    }
    
    public string GetElementName()
    {
        return elementName;
    }

    public void SetElementName(string newName)
    {
        elementName = newName;
    }
    
    public string GetDesignDescription()
    {
        return designItemDescription;
    }
    
    public void SetDesignDescription(string description)
    {
        designItemDescription = description;
    }
    
    public List<int> GetDesignCategoryIDs()
    {
        return designItemCategoryIDs;
    }

    public void SetDesignCategoryIDs(List<int> categoryIDs)
    {
        designItemCategoryIDs = categoryIDs;
    }
}
