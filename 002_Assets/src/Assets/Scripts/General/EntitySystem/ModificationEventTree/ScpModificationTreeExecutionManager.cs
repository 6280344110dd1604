using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks a node graph once per event, highest priority first; within one priority level, nodes run
/// in the order they were queued. Each node runs at most once per event. All state belongs to the
/// instance and is cleared at the start of each event.
/// </summary>
public class ScpModificationTreeExecutionManager
{
    /// <summary>
    /// The None event sends no entity callback and always queues children, so every reachable node
    /// within the iteration cap is visited, and CleanChildrenDependencies still runs along the way.
    /// processedNodes is a HashSet, so the result order is not the processing order.
    /// </summary>
    public List<IScpEntity> GetEntitiesInTreeFromRoot()
    {
        //Process the modification event, in a simple way (no fancy optimization), we want to know which entities have been modified.
        ProcessModificationEvent(EModificationEventType.None);
        
        List<IScpEntity> entities = new List<IScpEntity>();
        foreach (var node in processedNodes)
        {
            if(node.GetAssociatedEntity() != null)
                entities.Add(node.GetAssociatedEntity());
        }

        return entities;
    }
    
    // Type of modification event that can be processed
    private enum EModificationEventType
    {
        Start,
        Update,
        End,
        Instant,
        /// <summary>
        /// No callback is sent for None; it is used only to collect the nodes reached.
        /// </summary>
        None
    }

    public ScpModificationTreeExecutionManager(ScpModificationEventNode rootNode)
    {
        _rootNode = rootNode;
    }
    
    /// Simple reworking of the modification event processing to prioritize nodes to process.
    /// Now, each level of the tree is processed in order, and the nodes are processed in the order of priority
    /// (if multiple nodes have the same priority, they are processed in the order of depth from the root node).

    // This layering allows us to make sure that every entity from one parent is connected before the children start
    // to be processed
    
    // Main function to start the modification event
    public void StartModification()
    {
        ProcessModificationEvent(EModificationEventType.Start);
    }

    public void UpdateModification()
    {
        ProcessModificationEvent(EModificationEventType.Update);
    }

    public void EndModification()
    {
        ProcessModificationEvent(EModificationEventType.End);
    }

    public void InstantModify() //This is the main function to instantly modify an entity
    {
        ProcessModificationEvent(EModificationEventType.Instant);
    }
    
    //Begin Processing specific type of modification event (instant, start, update, end)
    
    private ScpModificationEventNode _rootNode;
    /// <summary>
    /// Each priority holds two lists kept in step: sourceNodes[i] is the node that queued
    /// nodesToProcess[i]. Both are added to and removed from together.
    /// </summary>
    private Dictionary<int, (List<ScpModificationEventNode> nodesToProcess, List<ScpModificationEventNode> sourceNodes)> nodesToProcess = new Dictionary<int, (List<ScpModificationEventNode> nodesToProcess, List<ScpModificationEventNode> sourceNodes)>(); //Nodes are classified by priority (higher is better)
    private HashSet<ScpModificationEventNode> processedNodes = new HashSet<ScpModificationEventNode>();
    private void ProcessModificationEvent(EModificationEventType eventType)
    {
        if(_rootNode == null)
        {
            ScpLog.Error("ScpModificationTreeExecutionManager: Cannot process modification event, root node is null.");
            return;
        }
        
        ResetExecution();
        
        //Start by adding the root node. The root node is the one with the highest priority.
        TryAddNodeToProcess(_rootNode, null);

        //We limit the number of iterations to prevent infinite loops; if we reach this limit, we may have a problem in the tree structure.
        int iterations = 0;
        // Each pass handles one node, so beyond 1000 nodes the event stops without a log.
        while (iterations < 1000 && HasNodesToProcess())
        {
            iterations++;
            
            var node = PopHighestPriorityNode();
            var currentNode = node.currentNode; //The node that is being processed in this iteration
            var currentSourceNode = node.sourceNode; //The node that was processed before the current node (if the tree is a graph, the source node is one of the processed parents)
            
            //If the node is null, we have a problem in the tree structure, often due to a child find with no remaining nodes to process.
            if (currentNode == null)
            {
                ScpLog.Error("ScpModificationTreeExecutionManager: Node to process is null.");
                return;
            }
            
            // Children are queued only after their parent has run. During Update, an unchanged
            // entity keeps its children from being queued through this node, though another
            // processed parent can still queue them.
            if(ProcessNode(currentNode, currentSourceNode, eventType))
                TryAddingChildrenFromCurrentNodeInProcessingQueue(currentNode);
        }
    }
    
    private void ResetExecution()
    {
        //Reset the nodes to process and the processed nodes
        nodesToProcess.Clear();
        processedNodes.Clear();
    }

    private void TryAddingChildrenFromCurrentNodeInProcessingQueue(ScpModificationEventNode currentNode)
    {
        if(currentNode == null)
            return;
        
        // Runs before the children are queued. Only children not yet processed are cleaned, with
        // this node's entity as the argument.
        CleanChildrenDependencies(currentNode);
        
        foreach (var child in currentNode.GetChildren()) 
            TryAddNodeToProcess(child, currentNode);
    }
    
    //We clean the dependencies of the children nodes to avoid processing nodes that are not in the tree.
    private void CleanChildrenDependencies(ScpModificationEventNode currentNode)
    {
        if (currentNode == null)
            return;
        
        var childrenNodes = GetNonProcessedChildrenNodes(currentNode);
        foreach (var node in childrenNodes)
        {
            node.GetAssociatedEntity()?.CleanDependencies(currentNode.GetAssociatedEntity());
        }
    }

    private List<ScpModificationEventNode> GetNonProcessedChildrenNodes(ScpModificationEventNode currentNode)
    {
        //Find the non processed children nodes of the current node
        var childrenNodes = new List<ScpModificationEventNode>();
        foreach (var child in currentNode.GetChildren())
        {
            if(processedNodes.Contains(child) == false)
                childrenNodes.Add(child);
        }
        
        return childrenNodes;
    }
    
    private void TryAddNodeToProcess(ScpModificationEventNode node, ScpModificationEventNode sourceNode)
    {
        //Filter out invalid nodes
        if (node == null || processedNodes.Contains(node)) //If the node is null or already processed, we don't need to process it.
            return;
        
        //Create a tuple with the node and the list that belongs to the same priority level
        if (!nodesToProcess.ContainsKey(node.GetPriority()))
        {
            nodesToProcess[node.GetPriority()] = 
                (new List<ScpModificationEventNode>() , new List<ScpModificationEventNode>());
        }
        
        //Add the node to the tuple
        var priorityNodesTuple = nodesToProcess[node.GetPriority()];
        var priorityNodesToProcess = priorityNodesTuple.nodesToProcess;
        var prioritySourceNodes = priorityNodesTuple.sourceNodes;
        
        //Add the node to the list of nodes to process, if it is not already in the list
        if (!priorityNodesToProcess.Contains(node))
        {
            // A node queued from two parents keeps the first source node it was queued with.
            priorityNodesToProcess.Add(node);
            prioritySourceNodes.Add(sourceNode);
        }
    }

    //Check if we have any nodes (with any priority) to process
    private bool HasNodesToProcess()
    {
        foreach (var nodesTuple in nodesToProcess.Values)
        {
            if (nodesTuple.nodesToProcess.Count > 0 ||
                nodesTuple.sourceNodes.Count > 0)
                return true;
        }

        return false;
    }
    
    // Get the highest priority node to process
    private (ScpModificationEventNode currentNode, ScpModificationEventNode sourceNode) PopHighestPriorityNode()
    {
        if (!HasNodesToProcess()) //If we don't have any nodes to process, return null
            return (null, null);
        
        //Iterate over the priority levels to find the highest one
        int highestPriority = int.MinValue;
        // Linear scan over the priority levels. Empty levels are removed below, so the highest key
        // normally has a node; the empty-list check below covers the other case.
        foreach (var priorityNodesTuple in nodesToProcess)
        {
            if (priorityNodesTuple.Key > highestPriority)
                highestPriority = priorityNodesTuple.Key;
        }
        
        if (highestPriority == int.MinValue) //If we didn't find any priority level, return null
            return (null, null);

        //Get the list of nodes with the highest priority
        var nodesTuple = nodesToProcess[highestPriority];
        var nodesList = nodesTuple.nodesToProcess;
        var sourceNodesList = nodesTuple.sourceNodes;

        //If the list is empty, we have a problem in the tree structure
        if (nodesList.Count == 0)
        {
            ScpLog.Error("ScpModificationTreeExecutionManager: No nodes to process for the highest priority.");
            return (null, null);
        }

        //Find the node
        var nodeToExecute = nodesList[0];
        var sourceNode = sourceNodesList[0];

        //Remove the node from the list
        nodesList.RemoveAt(0);
        sourceNodesList.RemoveAt(0);
        
        //If the list is empty, remove the priority level from the dictionary
        if (nodesList.Count == 0 && sourceNodesList.Count == 0)
        {
            nodesToProcess.Remove(highestPriority);
        }

        return (nodeToExecute, sourceNode);
    }
    
    //Modifications of the entity associated with the node
    private bool ProcessNode(ScpModificationEventNode node, ScpModificationEventNode sourceNode, EModificationEventType eventType)
    {
        //We return a bool to indicate if we should process the children of this node, during update we can choose to not process the children (if the entity didn't change)

        //Make sure we don't process the same node twice
        if (node == null || processedNodes.Contains(node))
            return false;
        
        // Update reads HasChangedSinceLastModification before sending OnUpdateModification and
        // needs a non-null entity; the other events skip a node without one. The node is marked
        // processed only after its callback returns.
        bool shouldProcessChildren = true;
        switch (eventType)
        {
            case EModificationEventType.Start:
                node.OnStartModification(sourceNode?.GetAssociatedEntity());
                break;
            case EModificationEventType.Update:
                shouldProcessChildren = node.GetAssociatedEntity().HasChangedSinceLastModification();
                node.OnUpdateModification(sourceNode?.GetAssociatedEntity());
                break;
            case EModificationEventType.End:
                node.OnEndModification(sourceNode?.GetAssociatedEntity());
                break;
            case EModificationEventType.Instant:
                node.OnInstantModification(sourceNode?.GetAssociatedEntity());
                break;
        }
        
        //Add the node to the processed nodes
        processedNodes.Add(node);

        return shouldProcessChildren;
    }

    //End Processing specific type of modification event
}
