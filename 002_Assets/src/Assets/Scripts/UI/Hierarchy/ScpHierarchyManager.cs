/*
 * Keeps one tree of ScpHierarchyElement per EHierarchyType and rebuilds it from scene entities.
 * CreateHierarchyOfType builds a fresh tree from a root entity. UpdateHierarchyOfType takes the
 * root entity of the stored tree and passes the existing tree into BuildHierarchyFrom, which
 * reconciles it in place. At each element, BuildHierarchyFrom asks GetHierarchyChildrenEntitiesOf
 * for the children grouped by folder name, removes stale child elements, recurses into each child,
 * and creates folder elements when they are missing. The ALL value is rejected by has, get, set
 * and create, but clear and update expand it to every stored type.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using ByteCobra.Logging;

public class ScpHierarchyManager : MonoBehaviour
{
    public static ScpHierarchyManager GetRef()
    {
        return ScpSingletonManager.FindMBSingletonRef<ScpHierarchyManager>(true);
    }

    /// <summary>
    /// Holds one root element per type. ALL never becomes a key because SetHierarchyOfType rejects
    /// it. A value can still be null, since the setter does not check its element.
    /// </summary>
    private Dictionary<EHierarchyType, ScpHierarchyElement> hierarchies = new Dictionary<EHierarchyType, ScpHierarchyElement>();

    public bool HasHierarchyOfType(EHierarchyType hierarchyType)
    {
        if (hierarchyType == EHierarchyType.ALL)
        {
            Log.Warning("Hierarchy type ALL is not a valid type to check for hierarchy existence");
            return false;
        }
        // A key whose stored value is null counts as having no hierarchy.
        return hierarchies.ContainsKey(hierarchyType) && hierarchies[hierarchyType] != null;
    }

    public ScpHierarchyElement GetHierarchyOfType(EHierarchyType hierarchyType)
    {
        if (hierarchyType == EHierarchyType.ALL)
        {
            Log.Warning("Hierarchy type ALL is not a valid type to get a hierarchy");
            return null;
        }
        // An unknown type yields null instead of throwing.
        if (hierarchies.ContainsKey(hierarchyType))
        {
            return hierarchies[hierarchyType];
        }
        return null;
    }

    public void SetHierarchyOfType(ScpHierarchyElement hierarchyElement, EHierarchyType hierarchyType)
    {
        if (hierarchyType == EHierarchyType.ALL)
        {
            Log.Warning("Hierarchy type ALL is not a valid type to set a hierarchy");
            return;
        }
        // Setting an existing type replaces its tree outright.
        if (hierarchies.ContainsKey(hierarchyType))
        {
            hierarchies[hierarchyType] = hierarchyElement;
        }
        else
        {
            hierarchies.Add(hierarchyType, hierarchyElement);
        }
    }

    public void ClearHierarchyOfType(EHierarchyType hierarchyType)
    {
        if (hierarchyType == EHierarchyType.ALL)
        {
            // ALL clears every stored type at once.
            ClearHierarchies();
            return;
        }
        if (hierarchies.ContainsKey(hierarchyType))
        {
            hierarchies.Remove(hierarchyType);
        }
    }

    public void ClearHierarchies()
    {
        hierarchies.Clear();
    }

    /// <summary>
    /// Entry point method to create a hierarchy.
    /// </summary>
    public void CreateHierarchyOfType(IScpEntity rootEntity, EHierarchyType hierarchyType)
    {
        if (hierarchyType == EHierarchyType.ALL)
        {
            Log.Warning("Hierarchy type ALL is not a valid type to create a hierarchy");
            return;
        }
        // No existing element is passed here, so any tree already stored for this type is replaced
        // by a newly built one.
        ScpHierarchyElement hierarchyElement = BuildHierarchyFrom(rootEntity, hierarchyType);
        SetHierarchyOfType(hierarchyElement, hierarchyType);
    }

    /// <summary>
    /// Entry point method to regenerate the hierarchy based on changes in the scene.
    /// </summary>
    public ScpHierarchyElement UpdateHierarchyOfType(EHierarchyType hierarchyType)
    {
        if (hierarchyType == EHierarchyType.ALL)
        {
            // Iterates over a snapshot so that the loop does not depend on the SetHierarchyOfType
            // writes that each nested update makes to the dictionary. The ALL case always returns
            // null.
            foreach (var hierarchy in hierarchies.ToList())
            {
                UpdateHierarchyOfType(hierarchy.Key);
            }
            return null;
        }
        if (!HasHierarchyOfType(hierarchyType))
        { 
            return null;
        }
        // Rebuilds from the entity at the root of the stored tree, so the update tracks scene
        // changes below that same root.
        IScpEntity existingHierarchyEntity = GetHierarchyOfType(hierarchyType).GetAssociatedEntity();
        return UpdateHierarchyOfTypeFromEntity(existingHierarchyEntity, hierarchyType);
    }

    public ScpHierarchyElement UpdateHierarchyOfTypeFromEntity(IScpEntity rootEntity, EHierarchyType hierarchyType)
    {
        // With a null rootEntity, a tree for this type must already be stored so that its root
        // entity can be read.
        if (rootEntity == null)
        {
            rootEntity = GetHierarchyOfType(hierarchyType).GetAssociatedEntity();
        }
        ScpHierarchyElement existingHierarchyElement = GetHierarchyOfType(hierarchyType);
        // Passing the stored tree makes BuildHierarchyFrom reconcile it instead of starting over,
        // and the returned root is stored again.
        existingHierarchyElement = BuildHierarchyFrom(rootEntity, hierarchyType, existingHierarchyElement);
        SetHierarchyOfType(existingHierarchyElement, hierarchyType);
        return existingHierarchyElement;
    }

    /// <summary>
    /// Recursively builds a hierarchy from the given entity and its children. Also updates the existing hierarchy to match the entity.
    /// </summary>
    public ScpHierarchyElement BuildHierarchyFrom(IScpEntity associatedEntity, EHierarchyType hierarchyType, ScpHierarchyElement existingElement = null, ScpHierarchyElement parentElement = null)
    {
        Dictionary<string, List<IScpEntity>> hierarchyChildrenEntitiesOf = GetHierarchyChildrenEntitiesOf(associatedEntity, hierarchyType);
        // Counts entities across every folder. For example, a floor with two plain walls and one
        // wall with one opening gives "none": 2 and a wall-named folder with 2 entries, so the
        // count is 4 and hasChildren is true.
        bool hasChildren = hierarchyChildrenEntitiesOf.Values.SelectMany(x => x).Count() > 0;

        // The element returned by Create is used from here on, whether or not existingElement was
        // null.
        existingElement = ScpHierarchyElement.Create(existingElement, parentElement, associatedEntity, hasChildren);
        
        // Taken before "none" is removed, so the list also contains "none". RemoveUnusedChildren
        // uses it to keep folder elements whose name is still a key.
        List<string> folders = hierarchyChildrenEntitiesOf.Keys.ToList();
        // Both children getters seed "none", but other types get an empty dictionary with no
        // "none" key, which this indexer needs. So only LEVEL and COMPOSITE_EDITOR can be built.
        List<IScpEntity> rootEntities = hierarchyChildrenEntitiesOf["none"]; // "none" is the default folder if no filters applied
        // After this removal, the folder loop below visits only named folders.
        hierarchyChildrenEntitiesOf.Remove("none");

        // Stale children are pruned before recursing, so the lookups below only match elements
        // that still have an entity.
        RemoveUnusedChildren(existingElement, rootEntities, folders);

        foreach (var childEntity in rootEntities)
        {
            // The matching child, if any, becomes existingElement for the recursion, and the
            // current element becomes its parent. This reconciles the child's subtree in place.
            ScpHierarchyElement childElement = existingElement.GetChildWithEntity(childEntity);
            BuildHierarchyFrom(childEntity, hierarchyType, childElement, existingElement);
        }

        foreach ((string folder, List<IScpEntity> childrenEntities) in hierarchyChildrenEntitiesOf)
        {
            ScpHierarchyElement folderElement = existingElement.GetSubFolder(folder);
            if (folderElement == null)
            {
                // A folder missing from the current tree is created under the current element and
                // named after the folder key.
                folderElement = ScpHierarchyElement.Create(null, existingElement, folder);
            }
            // No folder names are kept inside a folder, so each child there survives only if its
            // entity is still in that folder's group.
            RemoveUnusedChildren(folderElement, childrenEntities, new List<string>());

            foreach (var childEntity in childrenEntities)
            {
                ScpHierarchyElement childElement = folderElement.GetChildWithEntity(childEntity);
                BuildHierarchyFrom(childEntity, hierarchyType, childElement, folderElement);
            }
        }

        return existingElement;
    }

    public void RemoveUnusedFolders(ScpHierarchyElement hierarchyElement, List<string> folders)
    {
        // The count and the list are read again on every pass because removal shrinks the list.
        for (int i = 0 ; i < hierarchyElement.GetChildrenElements().Count ; i++)
        {
            var childElement = hierarchyElement.GetChildrenElements()[i];

            if (!folders.Contains(childElement.GetFolderName()))
            {
                hierarchyElement.RemoveChildElement(childElement);
                // Steps back so the element that shifted into slot i is checked next. For example,
                // with [A, B, C], removing A at i = 0 sets i to -1, and the loop then reads B at
                // 0.
                i--;
            }
        }
    }

    public void RemoveUnusedChildren(ScpHierarchyElement hierarchyElement, List<IScpEntity> childrenEntities, List<string> folders)
    {
        for (int i = 0 ; i < hierarchyElement.GetChildrenElements().Count ; i++)
        {
            var childElement = hierarchyElement.GetChildrenElements()[i];

            // A folder element whose name is still listed is kept. Any other child is kept only if
            // its associated entity is among childrenEntities.
            if (childElement.IsFolder())
            {
                if (folders.Contains(childElement.GetFolderName()))
                {
                    continue;
                }
            }

            if (!childrenEntities.Contains(childElement.GetAssociatedEntity()))
            {
                hierarchyElement.RemoveChildElement(childElement);
                i--;
            }
        }
    }
    
    /// <summary>
    /// Given a parent entity, returns the children entities based on the hierarchy type.
    /// Children are either in their own category, or in a folder based on the pre-defined filters.
    /// </summary>
    public Dictionary<string, List<IScpEntity>> GetHierarchyChildrenEntitiesOf(IScpEntity parentEntity, EHierarchyType hierarchyType)
    {
        // Each type has its own rules for grouping children. Any other type gets an empty
        // dictionary.
        if (hierarchyType == EHierarchyType.LEVEL)
        {
            return GetLevelHierarchyChildrenEntitiesOf(parentEntity);
        }
        if (hierarchyType == EHierarchyType.COMPOSITE_EDITOR)
        {
            return GetCompositeEditorHierarchyChildrenEntitiesOf(parentEntity);
        }
        return new Dictionary<string, List<IScpEntity>>();
    }

    public Dictionary<string, List<IScpEntity>> GetLevelHierarchyChildrenEntitiesOf(IScpEntity parentEntity)
    {
        // "none" is always present, so callers can index it even when the parent has no children.
        Dictionary<string, List<IScpEntity>> children = new Dictionary<string, List<IScpEntity>> // Filtered by folder name
        {
            { "none", new List<IScpEntity>() }
        };

        if (parentEntity is ScpLevel level)
        {
            // A level's children are its building floors, all at the top level.
            children["none"].AddRange(level.GetBuildingFloors().Cast<IScpEntity>());
        }

        if (parentEntity is ScpBuildingFloor floor)
        {
            foreach (ScpWall wall in floor.GetWalls())
            {
                List<IScpEntity> linkedOpenings = new List<IScpEntity>();

                linkedOpenings.AddRange(wall.GetLinkedOpenings());

                // A wall with linked openings gets a folder named after the wall, holding the wall
                // first and then its openings. Walls that share a name share one folder.
                if (linkedOpenings.Count > 0)
                {
                    string parentName = wall.GetEntityName();

                    if (!children.ContainsKey(parentName))
                    {
                        children.Add(parentName, new List<IScpEntity>());
                    }
                    children[parentName].Add(wall);
                    children[parentName].AddRange(linkedOpenings);
                }
                else
                {
                    children["none"].Add(wall);
                }
            }

            foreach (ScpFloorObject floorObject in floor.GetFloorObjects())
            {
                children["none"].Add(floorObject);
            }

            foreach (ScpStair stair in floor.GetStairs())
            {
                children["none"].Add(stair);
            }

            foreach (ScpRoof roof in floor.GetRoofs())
            {
                children["none"].Add(roof);
            }

            foreach (ScpFreeColumn freeColumn in floor.GetFreeColumns())
            {
                children["none"].Add(freeColumn);
            }

            foreach (ScpPropsInstance propsInstance in floor.GetPropsInstances())
            {
                // Props are grouped by the name of their first design category. A missing design
                // item or an empty ID list puts the prop in "none", as does a category whose name
                // is "none".
                List<int> designCategoryIDs = propsInstance.GetDesignItem()?.GetDesignCategoryIDs() ?? new List<int>();
                ScpDesignCategoryLib designCategoryLib = ScpLibManager.GetDesignCategoryLib();
                string designCategoryName = designCategoryIDs.Count > 0 ? designCategoryLib.GetDesignCategoryByID(designCategoryIDs[0]).GetDesignCategoryName() : "none";

                if (!children.ContainsKey(designCategoryName))
                {
                    children.Add(designCategoryName, new List<IScpEntity>());
                }
                children[designCategoryName].Add(propsInstance);
            }
        }

        return children;
    }

    public Dictionary<string, List<IScpEntity>> GetCompositeEditorHierarchyChildrenEntitiesOf(IScpEntity parentEntity)
    {
        Dictionary<string, List<IScpEntity>> children = new Dictionary<string, List<IScpEntity>> // Filtered by folder name
        {
            { "none", new List<IScpEntity>() }
        };

        // Composite children all go into "none", so this hierarchy never creates folders.
        if (parentEntity is ScpCompositeDesignInstance compositeDesignInstance)
        {
            children["none"].AddRange(compositeDesignInstance.GetSubSegments());
            children["none"].AddRange(compositeDesignInstance.GetSubSurfaceObjects());
            children["none"].AddRange(compositeDesignInstance.GetSubSimpleColumns());
            children["none"].AddRange(compositeDesignInstance.GetSubLinkedColumns());
            children["none"].AddRange(compositeDesignInstance.GetSubChainedColumns());
            children["none"].AddRange(compositeDesignInstance.GetSubDesignSpawners());
        }

        return children;
    }
}
