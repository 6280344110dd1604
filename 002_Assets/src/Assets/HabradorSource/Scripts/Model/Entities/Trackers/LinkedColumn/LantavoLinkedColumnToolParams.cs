using UnityEngine;

/// <summary>
/// Linked column visual parameters 
/// </summary>
[System.Serializable]
public class ScpLinkedColumnVisualParams
{
    /// <summary>
    /// One set of column visuals is shared by both columns. linkVisualParams styles the segment
    /// joining them.
    /// </summary>
    public ScpSimpleColumnVisualParams columnVisualParams;
    public ScpSegmentVisualParams linkVisualParams;

    public ScpLinkedColumnVisualParams(ScpSimpleColumnVisualParams columnVisualParams, ScpSegmentVisualParams linkVisualParams)
    {
        this.columnVisualParams = columnVisualParams;
        this.linkVisualParams = linkVisualParams ;
    }

    /// <summary>
    /// Clones the current instance of properties
    /// </summary>
    /// <returns></returns>
    public ScpLinkedColumnVisualParams Clone()
    {
        // Both members are cloned through their own Clone, so neither member may be null.
        return new ScpLinkedColumnVisualParams(columnVisualParams.Clone(), linkVisualParams.Clone());
    }
}

/// <summary>
/// Contains all data necessary for linked column tool initialization.
/// </summary>
[System.Serializable]
public class ScpLinkedColumnToolParams : ScpToolParams
{
    public ScpLinkedColumnVisualParams linkedColumnVisualParams;
    public ScpMBEntity parentEntity;
    /// <summary>
    /// Only the parameterless constructor keeps this default of true. The other constructor always
    /// overwrites it.
    /// </summary>
    public bool shouldRegisterLinkedColumns = true;

    public ScpLinkedColumnToolParams(ScpLinkedColumnVisualParams linkedColumnVisualParams, ScpMBEntity parentEntity, bool shouldRegisterLinkedColumns) : base()
    {
        this.linkedColumnVisualParams = linkedColumnVisualParams;
        this.parentEntity = parentEntity;
        this.shouldRegisterLinkedColumns = shouldRegisterLinkedColumns;
    }

    public ScpLinkedColumnToolParams() : base()
    {

    }

    /// <summary>
    /// Gets the type of tool that is associated with this data type
    /// </summary>
    /// <returns></returns>
    public override EToolName GetToolName()
    {
        return EToolName.LINKED_COLUMN;
    }
}
