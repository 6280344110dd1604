using System;
using System.Collections.Generic;
using System.Linq;
using ByteCobra.Logging;
using UnityEngine;

/// <summary>
/// currentID and the build timer are static, so every build in the process shares them.
/// </summary>
public static class ScpModificationTreeBuilder
{
    private static int currentID = 0;
        
    public static int GetNextID()
    {
        // Post-increment: the first ID after ResetID is 0.
        return currentID++;
    }

    private static void ResetID()
    {
        currentID = 0;
    }

    public static ScpModificationEventNode BuildModificationTreeFromEntity(IScpEntity startEntity,
        bool shouldApplyToEntities = true)
    {
        // Returns the node the entity already holds; nothing is built or changed here.
        return startEntity.GetModificationEventTree();
    }
    
    /// <summary>
    /// Builds the node graph for sourceEntity. IDs restart at 0, so they are unique only within one
    /// build. On any exception, including the time limit from CheckTime, the partial tree is logged
    /// and null is returned. The finally clears the timer, so CheckTime does nothing outside a
    /// build.
    /// </summary>
    private static ScpModificationEventNode BuildModificationTreeRecursiveFromEntity(IScpEntity sourceEntity, bool shouldApplyToEntity)
    {
        //We are starting to build the modification tree, we reset the ID
        ResetID();
        StartTimer();
        
        // Every entity pushed onto entityStack also gets an entry here. RemoveTreeDuplicates
        // indexes this map by stacked entities without a key check.
        var entityToNodeMap = new Dictionary<IScpEntity, List<ScpModificationEventNode>>();
        // Used as an ordered set: an entity seen again is moved to the end instead of being added
        // twice.
        var entityStack = new List<IScpEntity>();
        // The root gets priority 5, the same as the children created below, and
        // shouldApplyToEntity false.
        ScpModificationEventNode rootNode =
            ScpModificationEventNode.Create(null, sourceEntity, new List<ScpModificationEventNode>(), GetNextID(), 5, null,
                false);

        try
        {
            //Build the full tree from the root node
            BuildFullTreeFromRootNode(shouldApplyToEntity, rootNode, ref entityToNodeMap, ref entityStack);
            //Clean the tree from duplicates (if we have multiple nodes with the same entity in the tree)
            RemoveTreeDuplicates(rootNode, entityToNodeMap, entityStack);
            return rootNode;
        }
        catch (Exception e)
        {
            DebugPrintTree(rootNode);
            ScpLog.Error("Error while building the modification tree from entity: " + sourceEntity.GetEntityName() + "\n" + e.Message, LogCategories.LINKING);
        }
        finally
        {
            ResetTimer();
        }

        return null;
    }

    /// <summary>
    /// Depth first, with one fresh node per dependency, so one entity can get several nodes on
    /// different paths; RemoveTreeDuplicates merges them afterwards. Deep or looping dependency
    /// chains are cut off when CheckTime throws after MAX_BUILDING_TIME.
    /// </summary>
    private static void BuildFullTreeFromRootNode(bool shouldApplyToEntity, 
        ScpModificationEventNode currentNode, 
        ref Dictionary<IScpEntity, List<ScpModificationEventNode>> entityToNodeMap, 
        ref List<IScpEntity> entityStack, 
        bool shouldCleanDependencies = true)
    {
        //Check if we are not spending too much time building the tree (< 1 second)
        CheckTime();
        
        var currentEntity = currentNode.GetAssociatedEntity(); //The entity that is being processed
        IScpEntity parentEntity = null; //The parent entity
        
        //Get the dependent entities of the current node
        var cleanedEntities = GetCleanedDependentEntities(currentEntity, currentNode, parentEntity, shouldCleanDependencies);
        
        foreach (var dependantEntity in cleanedEntities)
        {
            // Create already adds childNode to currentNode's children through its parent list, so
            // AddChild then finds it and returns.
            var childNode = ScpModificationEventNode.Create(null, dependantEntity, currentNode,
                GetNextID(), 5, null, shouldApplyToEntity);
            currentNode.AddChild(childNode);
            
            if(entityToNodeMap.ContainsKey(dependantEntity) == false)
                entityToNodeMap[dependantEntity] = new List<ScpModificationEventNode>();
            
            //if the entity is already in the tree, remove the previous child node
            else if(entityToNodeMap[dependantEntity].Contains(childNode))
                entityToNodeMap[dependantEntity].Remove(childNode);
            
            entityToNodeMap[dependantEntity].Add(childNode);
            
            //if the entity is already in the stack, remove it
            if(entityStack.Contains(dependantEntity))
                entityStack.Remove(dependantEntity);
            
            entityStack.Add(dependantEntity);
            
            BuildFullTreeFromRootNode(shouldApplyToEntity, childNode, ref entityToNodeMap, ref entityStack);
        }
    }

    /// <summary>
    /// Skips null, the entity itself, entities found by IsEntityInParents and entities
    /// ShouldSendModificationToChild rejects. Once any CleanDependencies call returns true, the
    /// flag stays set, later entities are no longer collected, and the list is rebuilt from a fresh
    /// GetModificationDependantEntities call with the same filters. Example: for A, B and C where
    /// cleaning B returns true, A is collected, B and C are not, and then the fresh query replaces
    /// the list.
    /// </summary>
    private static List<IScpEntity> GetCleanedDependentEntities(IScpEntity currentEntity, ScpModificationEventNode currentNode, IScpEntity parentEntity, bool shouldCleanDependencies)
    {
        //Get each entities in the dependencies of the current entity
        List<IScpEntity> dependencies = currentEntity.GetModificationDependantEntities();
        bool hasCleanedDependencies = false;
        
        //Clean the dependencies of the current entity (removing dependencies that are not valid anymore)
        List<IScpEntity> dependantEntities = new List<IScpEntity>();
        foreach (var entity in dependencies)
        {
            if (entity == null ||
                entity == currentEntity ||
                currentNode.IsEntityInParents(entity) ||
                !currentEntity.ShouldSendModificationToChild(entity)) //if is null/ current entity or is in the parent nodes
                continue; //We don't want to add it twice to avoid infinite loops
                
            // Cleaning still runs on every remaining entity after the flag is set.
            if(shouldCleanDependencies)
                hasCleanedDependencies |= entity.CleanDependencies(currentEntity);
            
            if(!hasCleanedDependencies)
                dependantEntities.Add(entity);
        }

        if (hasCleanedDependencies) //If we have cleaned the dependencies, then we need to get the new dependent entities as we might have deleted some dependencies
            dependantEntities = currentEntity.GetModificationDependantEntities()
                .Where(e => e != null &&
                            e != currentEntity &&
                            !currentNode.IsEntityInParents(e) &&
                            currentEntity.ShouldSendModificationToChild(e))
                .ToList();
        
        return dependantEntities;
    }

    /// <summary>
    /// Merges all nodes of one entity into a single node. Merging pushes entities again, so the
    /// loop is capped at 100000 passes, after which it logs an error and leaves the graph as it is.
    /// </summary>
    private static void RemoveTreeDuplicates(ScpModificationEventNode rootNode, 
        Dictionary<IScpEntity, List<ScpModificationEventNode>> entityToNodeMap, 
        List<IScpEntity> entityStack)
    {
        //Check if we are not spending too much time removing the duplicates (< 1 second)
        CheckTime();
        
        List<IScpEntity> startEntities = entityToNodeMap.Keys.ToList(); //Get the entities that are in the tree
        //For every entity, check if it is in the tree multiple times, then remove the children nodes if they belong to a different path in the tree including any sub-children
        int iterations = 0;
        while(entityStack.Count > 0 && iterations < 100000)
        {
            iterations++;
            var entity = entityStack.Pop();
            var nodes = entityToNodeMap[entity];
            
            // A list can be empty when earlier merges removed its nodes, or when the entity was
            // pushed again after its nodes were used.
            if(nodes.Count < 1)
                continue; //If there is no node for that entity, then we don't need to remove any duplicates
            
            //If there are multiple nodes for that entity, then we need to remove the children nodes that are in the tree multiple times
            var mainNode = nodes.Pop(); //The main node that we are going to keep / transfer the children to
            while (nodes.Count > 0)
            {
                //Add the children from every other node of the same entity to the main node (merging the paths)
                // And remove any duplicates
                var nodeToAdd = nodes.Pop();
                AddChildrenToNodeRecursively(mainNode, nodeToAdd, ref entityToNodeMap, ref entityStack);
            }
        }
        
        if(iterations >= 100000)
            Log.Error("Max iterations reached while removing duplicates from the modification tree");
    }

    /// <summary>
    /// If entityToAdd is the parent's entity or is found by IsEntityInParents, nodeToAdd is dropped
    /// from the map and its children are moved under parentNode. Otherwise nodeToAdd goes under
    /// parentNode, moves to the end of its map list, its entity is queued again, and its children
    /// go under it.
    /// </summary>
    private static void AddChildrenToNodeRecursively(ScpModificationEventNode parentNode,
        ScpModificationEventNode nodeToAdd,
        ref Dictionary<IScpEntity, List<ScpModificationEventNode>> entityToNodeMap,
        ref List<IScpEntity> entityStack)
    {
        //Convention: we are looking for fist different parents and add them even if they have the same entity, all the children with the same entity are added at the same time
        //and all same entity related nodes are getting their parents updated to the first different parent
        var entityToAdd = nodeToAdd.GetAssociatedEntity();
        var parentEntity = parentNode.GetAssociatedEntity();
        
        if(entityToAdd == null || parentEntity == null)
        {
            ScpLog.Warning("Cannot add children to a node with a null entity");
            return;
        }
        
        var currentParent = parentNode;
        if (entityToAdd == parentEntity || parentNode.IsEntityInParents(entityToAdd))
        {
            //The node is already in the tree, so we remove it from the parent, and remove it from the entity to node map
            nodeToAdd.AddParentNode(null); //We remove the parent node

            // entityToNodeMap must have an entry for entityToAdd, or the indexer throws.
            var entityNodes = entityToNodeMap[entityToAdd];
            if(entityNodes.Contains(nodeToAdd))
                entityNodes.Remove(nodeToAdd);
        }
        else
        {
            //We add the node to the parent
            nodeToAdd.AddParentNode(parentNode);
                    
            if(entityToNodeMap[entityToAdd].Contains(nodeToAdd)) //If the node is already in the map, we remove it because it will be added back, and we want to have it at the end of the list to transfer the remaining children to it
                entityToNodeMap[entityToAdd].Remove(nodeToAdd);
            
            entityToNodeMap[entityToAdd].Add(nodeToAdd); //Add the node to the map to handle duplicates
            
            //Add the entity to the stack
            if(entityStack.Contains(entityToAdd))
                entityStack.Remove(entityToAdd);
            
            entityStack.Add(entityToAdd);
                    
            currentParent = nodeToAdd; //We are going to add the children to this node
        }
        
        //Recursively call this function for each children of the node
        for (int i = nodeToAdd.GetChildren().Count - 1; i >= 0; i--)
        {
            // Only AddParentNode is called here, so links are added but never removed; a child
            // keeps its old parent and also gains currentParent.
            var childNode = nodeToAdd.GetChildren()[i];
            AddChildrenToNodeRecursively(currentParent, childNode, ref entityToNodeMap, ref entityStack);
        }
    }
    
    //Management of the building of the tree

    private static float startBuildingTime = -1;
    /// <summary>
    /// Seconds, compared against Time.realtimeSinceStartup, which is unscaled real time.
    /// </summary>
    private const float MAX_BUILDING_TIME = 1.0f; //The maximum time the building the tree is allowed to take
    private static void StartTimer()
    {
        startBuildingTime = Time.realtimeSinceStartup;
    }
    
    private static void CheckTime()
    {
        // -1 means no build is running, so calls outside a build never throw. Test mode skips the
        // limit entirely.
        if (startBuildingTime < 0) //Timer is set to -1 when the timer is reset
            return;
        //If we are in test mode, we don't want to check the time because the test mode is used to test the tree building process
        if (ScpStateManager.IsInTestMode())
            return;
        var time = Time.realtimeSinceStartup - startBuildingTime;
        if (time > MAX_BUILDING_TIME)
        {
            throw new System.Exception("Modification tree building took too long: " + time + " seconds. Resetting the timer.");
        }
    }
    
    private static void ResetTimer()
    {
        startBuildingTime = -1;
    }
    
    public static void DebugPrintTree(ScpModificationEventNode rootNode)
    {
        string treeString = GetTreeString(rootNode);
        ScpLog.Info("EXEC MODIFICATION TREE:\n" + treeString, LogCategories.UNDO);
    }

    private static string GetTreeString(ScpModificationEventNode rootNode)
    {
        string treeString = "";
        GetTreeStringRecursive(rootNode, 0, ref treeString);
        return treeString;
    }
    
    /// <summary>
    /// The depth cap of 30 is what ends recursion on cyclic links. Each branch that passes the cap
    /// logs a warning and appends a separator. Example: a two-node cycle prints 31 lines, at depths
    /// 0 to 30.
    /// </summary>
    private static void GetTreeStringRecursive(ScpModificationEventNode currentNode, int depth, ref string treeString)
    {
        if (depth > 30)
        {
            ScpLog.Warning("Max depth reached while printing the modification tree");
            treeString += "\n=====\n";
            return;
        }
            
        if (currentNode == null)
            return;

        string depthStr = "";
        for (int i = 0; i < depth; i++)
            depthStr += "|  ";

        treeString += depthStr + "* " + currentNode.GetAssociatedEntity()?.GetEntityName() + "\n";
        foreach (var childNode in currentNode.GetChildren())
        {
            GetTreeStringRecursive(childNode, depth + 1, ref treeString);
        }
    }

    /// <summary>
    /// Same walk as GetTreeStringRecursive, but this one throws at the depth cap instead of
    /// truncating.
    /// </summary>
    private static void DebugPrintTreeRecursive(ScpModificationEventNode currentNode, int depth)
    {
        if (depth > 30)
        {
            throw new SystemException("Max depth reached while printing the modification tree");
        }
        
        if (currentNode == null)
            return;

        string depthStr = "";
        for (int i = 0; i < depth; i++)
            depthStr += "|  ";

        Log.Debug(depthStr + "* " + currentNode.GetAssociatedEntity()?.GetDefaultEntityName());
        foreach (var childNode in currentNode.GetChildren())
        {
            DebugPrintTreeRecursive(childNode, depth + 1);
        }
    }
    
    /// <summary>
    /// Runs a None-event pass of the execution manager. That pass sends no modification events but
    /// still calls CleanDependencies on child entities.
    /// </summary>
    public static List<IScpEntity> GetEntitiesFromTree(ScpModificationEventNode rootNode)
    {
        var treeExecutionManager = new ScpModificationTreeExecutionManager(rootNode);
        return treeExecutionManager.GetEntitiesInTreeFromRoot();
    }

    private static void GetEntitiesFromTreeRecursive(ScpModificationEventNode currentNode, List<IScpEntity> entities)
    {
        // There is no visited set, so shared nodes are added once per path, and cycles fill the
        // list up to the 1000-entry cap. Null entities are added as well.
        if (entities.Count > 1000)
        {
            Log.Error("Max depth reached while getting entities from the modification tree");
            return;
        }
        
        if (currentNode == null)
            return;
        
        entities.Add(currentNode.GetAssociatedEntity());
        
        foreach (var childNode in currentNode.GetChildren())
        {
            GetEntitiesFromTreeRecursive(childNode, entities);
        }
    }
    
    /// <summary>
    /// Get all entities that are dependent on the given entity and in the same tree.
    /// </summary>
    /// <param name="sourceEntity"> The entity that we want to get the modification dependent entities from.</param>
    /// <returns>List of all the entities that are dependent on the given entity's modification.</returns>
    public static HashSet<IScpEntity> GetModificationDependentEntities(IScpEntity sourceEntity)
    {
        // Walks entity dependencies directly, not the node graph. The set is checked before each
        // push, so each entity is expanded once and cycles end. sourceEntity is in the result. A
        // null dependency enters the set once, and its stack entry is skipped at the null check.
        HashSet<IScpEntity> entities = new HashSet<IScpEntity>();
        Stack<ScpEntityDependency> entityStack = new Stack<ScpEntityDependency>();
        
        entityStack.Push(new ScpEntityDependency(null, sourceEntity));
        entities.Add(sourceEntity);
        
        while (entityStack.Count > 0)
        {
            var entityToProcess = entityStack.Pop();
            
            if (entityToProcess.entity == null)
                continue;

            var modificationDependentEntities = entityToProcess.entity.GetModificationDependantEntities();
            
            foreach (var entity in modificationDependentEntities)
            {
                if (entities.Contains(entity))
                    continue;

                entities.Add(entity);
                entityStack.Push(new ScpEntityDependency(entityToProcess.entity, entity));
            }
        }
        
        return entities;
    }
    
    /// <summary>
    /// This struct is used to store the parent and child entities of a node in the iteration process;
    /// it helps to keep track of the proper structure of the tree,
    /// as we don't have access and it would be too complex to keep track of the parent-child relationship outside the node.
    /// </summary>
    private struct ScpEntityDependency
    {
        public IScpEntity parentEntity;
        public IScpEntity entity;
        
        public ScpEntityDependency(IScpEntity parentEntity, IScpEntity entity)
        {
            this.parentEntity = parentEntity;
            this.entity = entity;
        }
    }
    
    /// <summary>
    /// Check if the given entity is dependent on the given source entity's modification (in the same modification tree)
    /// </summary>
    /// <param name="entity"> The entity that we want to check if it is dependent on the source entity.</param>
    /// <param name="sourceEntity"> We get the dependent entities from the source entity.</param>
    /// <returns> True if the entity is dependent on the source entity, false otherwise.</returns>
    public static bool IsEntityModificationDependantOfThis(IScpEntity entity, IScpEntity sourceEntity)
    {
        //If the entity is null, we can't check if it is dependent on the source entity, return false.
        if(entity == null)
            return false;
        
        //If the entity is the same as the source entity, then it is dependent on itself, of course, return true.
        if(entity == sourceEntity)
            return true;
        
        if(sourceEntity.GetModificationEventTree() == null)
        {
            ScpLog.Error("Source entity has no modification event tree: " + sourceEntity.GetEntityName());
            return false;
        }
        
        // Here entity is neither null nor sourceEntity, and sourceEntity must not be null. Each
        // call runs a full None-event pass, including its CleanDependencies calls and its
        // 1000-node cap.
        var treeExecutionManager = new ScpModificationTreeExecutionManager(sourceEntity.GetModificationEventTree());
        
        if (treeExecutionManager.GetEntitiesInTreeFromRoot().Contains(entity))
            return true;
        
        return false;
    }
}
