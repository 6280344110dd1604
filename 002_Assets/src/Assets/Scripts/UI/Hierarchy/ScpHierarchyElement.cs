using System.Collections.Generic;

/// <summary>
/// One node of a hierarchy built by the ScpHierarchyManager: either an entity (a folder too when it has children)
/// or a folder grouping entities under a name.
/// </summary>
public class ScpHierarchyElement
{
    private IScpEntity associatedEntity = null;
    private string folderName = null;
    private bool isFolder = false;

    private List<ScpHierarchyElement> childrenElements = new List<ScpHierarchyElement>();

    //-------------- CREATION --------------

    /// <summary>
    /// Updates the existing element (or makes a new one) for the entity, and attaches it to the parent.
    /// </summary>
    public static ScpHierarchyElement Create(ScpHierarchyElement existingElement, ScpHierarchyElement parentElement, IScpEntity entity, bool hasChildren)
    {
        ScpHierarchyElement hierarchyElement = existingElement ?? new ScpHierarchyElement();
        hierarchyElement.associatedEntity = entity;
        hierarchyElement.folderName = null;
        hierarchyElement.isFolder = hasChildren;
        parentElement?.AddChildElement(hierarchyElement);
        return hierarchyElement;
    }

    /// <summary>
    /// Updates the existing element (or makes a new one) for the folder, and attaches it to the parent.
    /// </summary>
    public static ScpHierarchyElement Create(ScpHierarchyElement existingElement, ScpHierarchyElement parentElement, string folderName)
    {
        ScpHierarchyElement hierarchyElement = existingElement ?? new ScpHierarchyElement();
        hierarchyElement.associatedEntity = null;
        hierarchyElement.folderName = folderName;
        hierarchyElement.isFolder = true;
        parentElement?.AddChildElement(hierarchyElement);
        return hierarchyElement;
    }

    //-------------- GETTERS --------------

    public bool IsFolder()
    {
        return isFolder;
    }

    public IScpEntity GetAssociatedEntity()
    {
        return associatedEntity;
    }

    public string GetFolderName()
    {
        return folderName;
    }

    public List<ScpHierarchyElement> GetChildrenElements()
    {
        return childrenElements;
    }

    public ScpHierarchyElement GetChildWithEntity(IScpEntity entity)
    {
        return childrenElements.Find(childElement => childElement.associatedEntity != null && childElement.associatedEntity == entity);
    }

    public ScpHierarchyElement GetSubFolder(string subFolderName)
    {
        return childrenElements.Find(childElement => childElement.associatedEntity == null && childElement.folderName == subFolderName);
    }

    //-------------- CHILDREN --------------

    private void AddChildElement(ScpHierarchyElement childElement)
    {
        if (!childrenElements.Contains(childElement))
        {
            childrenElements.Add(childElement);
        }
    }

    public void RemoveChildElement(ScpHierarchyElement childElement)
    {
        childrenElements.Remove(childElement);
    }
}
