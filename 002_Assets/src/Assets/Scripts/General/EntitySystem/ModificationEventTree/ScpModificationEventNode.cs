using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;

/// <summary>
/// A node links both ways: each entry in children lists this node among its parents, and the
/// reverse. AddChild and AddParentNode call each other, and each stops on its own Contains check,
/// so either one can be used to make a link.
/// </summary>
public class ScpModificationEventNode
{
    //PUBLIC
    public int GetNodeID() { return nodeID; } //Get the ID of this node

    /// <summary>
    /// With no parent list yet, a new empty list is returned and changes to it go nowhere.
    /// Otherwise the node's own list is returned, and editing it directly skips the matching child
    /// link.
    /// </summary>
    public List<ScpModificationEventNode> GetParentNodes() //Get the parent nodes of this node
    {
        if (parentNodes == null)
            return new List<ScpModificationEventNode>();
        return parentNodes;
    }
    
    public void AddParentNode(ScpModificationEventNode newParentNode) //Add a parent node to this node and add this node to the parent node's children
    {
        //We don't need to check if the parent is in the children list, because the newParentNode will check for us.

        if (newParentNode == null)
            return;
        if (parentNodes == null)
            parentNodes = new List<ScpModificationEventNode>();
        
        if (parentNodes.Contains(newParentNode))
            return;
        
        // Adding to parentNodes before calling AddChild matters: AddChild calls back into
        // AddParentNode, and the Contains check above is what ends that round trip.
        parentNodes.Add(newParentNode);
        //Add this node to the new parent's children if it doesn't already exist.
        newParentNode.AddChild(this);
    }
    
    public void RemoveParentNode(ScpModificationEventNode parentToRemove) //Remove a parent node from this node and remove this node from the parent node's children
    {
        if (parentToRemove == null || parentNodes == null || parentNodes.Contains(parentToRemove) == false)
            return;
        
        // Removed first for the same reason: RemoveChild calls RemoveParentNode(this) back, which
        // then returns on the Contains check.
        parentNodes.Remove(parentToRemove);
        //Remove this node from the previous parent's children
        parentToRemove.RemoveChild(this);
    }

    public IScpEntity GetAssociatedEntity() { return associatedEntity; } //Get the associated entity of this node

    public void SetAssociatedEntity(IScpEntity newAssociatedEntity) //Set the associated entity of this node
    {
        associatedEntity = newAssociatedEntity;
    }
    
    public bool IsEntityInParents(IScpEntity entity) //Check if the entity is in the parents of this node
    {
        return IsEntityInParents(entity, new HashSet<ScpModificationEventNode>());
    }

    /// <summary>
    /// The visited set ends the walk on cycles, such as the two-node loop AddBidirectionalChild
    /// creates. Parents are matched against the node returned by entity.GetModificationEventTree(),
    /// not against associatedEntity, and this node itself is not tested. entity must not be null
    /// once parentNodes is set.
    /// </summary>
    private bool IsEntityInParents(IScpEntity entity, HashSet<ScpModificationEventNode> visited)
    {
        if(parentNodes == null || !visited.Add(this))
            return false;
        
        if (parentNodes.Contains(entity.GetModificationEventTree()))
            return true;
        
        foreach (var node in parentNodes) //Check if the entity is in the parents of this node's parents
        {
            if (node.IsEntityInParents(entity, visited))
                return true;
        }

        return false;
    }

    public bool IsEntityInChildren(IScpEntity entity) //Check if the entity is in the children of this node
    {
        return IsEntityInChildren(entity, new HashSet<ScpModificationEventNode>());
    }

    /// <summary>
    /// Unlike the parent search, this node's own entity is tested, and before the visited check, so
    /// calling this on the entity's own node returns true.
    /// </summary>
    private bool IsEntityInChildren(IScpEntity entity, HashSet<ScpModificationEventNode> visited)
    {
        if(associatedEntity == entity) //If this node is the entity, return true.
            return true;
        if (!visited.Add(this))
            return false;
        foreach (var node in children) //Check if the entity is in the children of this node
        {
            if (node.IsEntityInChildren(entity, visited))
                return true;
        }

        return false;
    }
    
    // Getters/Setters for children
    public List<ScpModificationEventNode> GetChildren() { return children;  } //Get the children of this node
    public void AddChild(ScpModificationEventNode newChild) //Add a child to this node
    {
        //Don't bother adding this node / or a child if the new child is null or if the new child is already in the children list
        if (newChild == null || children.Contains(newChild))
            return;
        // Added before AddParentNode so the callback's AddChild(this) finds it and returns.
        children.Add(newChild);
        newChild.AddParentNode(this);
    }
    public void RemoveChild(ScpModificationEventNode childToRemove) //Remove a child from this node
    {
        if (childToRemove == null || children.Contains(childToRemove) == false) //If the child is null or not in the children list, return because we don't need to do anything
            return;
        
        children.Remove(childToRemove);
        childToRemove.RemoveParentNode(this);
    }

    public void ResetChildren() //Remove all children from this node
    {
        // Delete on a child unlinks it from this node, which removes children[i]; walking from the
        // end keeps lower indices valid. Delete also strips every other link of that child.
        for (var i = children.Count - 1; i >= 0; i--) //We are iterating from the end of the list to avoid any issues with the list being modified while iterating
        {
            children[i].Delete();
        }
    }
    
    /// <summary>
    /// The two nodes become parent and child of each other, which is a cycle, so any walk over
    /// children or parents must track visited nodes.
    /// </summary>
    public void AddBidirectionalChild(ScpModificationEventNode newChild) //Add a child to this node and add this node to the child node's children
    {
        AddChild(newChild);
        AddParentNode(newChild);
    }

    public void RemoveBidirectionalChild(ScpModificationEventNode childToRemove) //Remove a child from this node and remove this node from the child node's children
    {
        RemoveChild(childToRemove);
        RemoveParentNode(childToRemove);
    }

    public int GetPriority() //Get the priority of this node
    {
        return _priority;
    }

    /// <summary>
    /// The accepted range is 1 and above. SetProperties, and therefore Create, assign _priority
    /// without this check.
    /// </summary>
    public void SetPriority(int newPriority) //Set the priority of this node
    {
        if (newPriority < 1)
            throw new Exception("Priority must be greater than 0");
        _priority = newPriority;
    }

    public static ScpModificationEventNode Create(ScpModificationEventNode existingNode, IScpEntity associatedEntity, ScpModificationEventNode parentNode, int nodeID, int priority, List<ScpModificationEventNode> children = null, bool shouldApplyToEntity = true) //Create a new node with the given parameters
    {
        return Create(existingNode, associatedEntity, parentNode == null ? new List<ScpModificationEventNode>() : new List<ScpModificationEventNode>{ parentNode }, nodeID, priority, children, shouldApplyToEntity);
    }
    
    /// <summary>
    /// associatedEntity must not be null. A reused existingNode gets new lists from SetProperties,
    /// and nodes it was linked to before keep their side of those links.
    /// </summary>
    public static ScpModificationEventNode Create(ScpModificationEventNode existingNode, IScpEntity associatedEntity, List<ScpModificationEventNode> parentNodes, int nodeID, int priority, List<ScpModificationEventNode> children = null, bool shouldApplyToEntity = true) //Create a new node with the given parameters
    {
        if (associatedEntity == null)
        {
            throw new Exception("Cannot create a modification event node with a null associated entity");
        }

        if (existingNode == null)
            existingNode = new ScpModificationEventNode();
        
        //Assign the new node's parameters
        existingNode.SetProperties(nodeID, associatedEntity, parentNodes, children ?? new List<ScpModificationEventNode>() , shouldApplyToEntity, priority);
        // SetProperties stores parents only on this side, so this loop adds the back-links. Nodes
        // passed as children get no back-link to this node.
        foreach (var parent in existingNode.GetParentNodes())
            parent.AddChild(existingNode);
        //Initialize the node
        existingNode.Initialize();
        return existingNode;
    }

    //PRIVATE
    private int nodeID = -1;
    
    //Node structure
    private List<ScpModificationEventNode> parentNodes;
    /// <summary>
    /// children is never null; parentNodes stays null until SetProperties or AddParentNode sets it.
    /// </summary>
    private List<ScpModificationEventNode> children = new List<ScpModificationEventNode>();
    
    //Current node parameters
    private IScpEntity associatedEntity;
    private int _priority = 1; //Priority of this node in the tree; nodes with higher priority will be updated first
    private bool shouldApplyToEntity = true;
    
    public ScpModificationEventNode() {}

    public void SetProperties(int nodeID, IScpEntity associatedEntity, List<ScpModificationEventNode> parentNodes, List<ScpModificationEventNode> children, bool shouldApplyToEntity, int priority)
    {
        this.nodeID = nodeID;
        this.associatedEntity = associatedEntity;
        // The given lists are kept by reference, so later edits by the caller change this node's
        // links.
        this.parentNodes = parentNodes ?? new List<ScpModificationEventNode>();
        this.children = children ?? new List<ScpModificationEventNode>();
        this.shouldApplyToEntity = shouldApplyToEntity;
        this._priority = priority;
    }

    public void Initialize()
    {
    }

    public void Delete() //Remove all connections from this node
    {
        // Each RemoveParentNode drops parentNodes[0], so the loop ends when the list is empty.
        // parentNodes is read without a null check and must already be set.
        while (parentNodes.Count > 0)
        {
            RemoveParentNode(parentNodes[0]);
        }
        while (children.Count > 0)
        {
            RemoveChild(children[0]);
        }
    }

    //Handle Modifications of the entity
    public void OnStartModification(IScpEntity sourceEntity = null) //Send the start modification event
    {
        // A node without an entity ignores all four events. sourceEntity is null when the caller
        // has no source node.
        if (associatedEntity != null)
            associatedEntity.OnStartModification(sourceEntity);
    }
    
    public void OnUpdateModification(IScpEntity sourceEntity = null) //Send the update modification event
    {
        if (associatedEntity != null)
            associatedEntity.OnUpdateModification(sourceEntity);
    }
    
    public void OnEndModification(IScpEntity sourceEntity = null) //Send the end modification event
    {
        if (associatedEntity != null)
            associatedEntity.OnEndModification(sourceEntity);
    }
    
    public void OnInstantModification(IScpEntity sourceEntity = null) //Send the instant modification event
    {
        if (associatedEntity != null)
            associatedEntity.OnInstantModification(sourceEntity);
    }
}
