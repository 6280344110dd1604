using UnityEngine;

/// <summary>
/// Linked column visual parameters 
/// </summary>
[System.Serializable]
public class LantavoLinkedColumnVisualParams
{
    public LantavoSimpleColumnVisualParams columnVisualParams;
    public LantavoSegmentVisualParams linkVisualParams;

    public LantavoLinkedColumnVisualParams(LantavoSimpleColumnVisualParams columnVisualParams, LantavoSegmentVisualParams linkVisualParams)
    {
        this.columnVisualParams = columnVisualParams;
        this.linkVisualParams = linkVisualParams ;
    }

    /// <summary>
    /// Clones the current instance of properties
    /// </summary>
    /// <returns></returns>
    public LantavoLinkedColumnVisualParams Clone()
    {
        return new LantavoLinkedColumnVisualParams(columnVisualParams.Clone(), linkVisualParams.Clone());
    }
}

/// <summary>
/// Contains all data necessary for linked column tool initialization.
/// </summary>
[System.Serializable]
public class LantavoLinkedColumnToolParams : LantavoToolParams
{
    public LantavoLinkedColumnVisualParams linkedColumnVisualParams;
    public LantavoMBEntity parentEntity;
    public bool shouldRegisterLinkedColumns = true;

    public LantavoLinkedColumnToolParams(LantavoLinkedColumnVisualParams linkedColumnVisualParams, LantavoMBEntity parentEntity, bool shouldRegisterLinkedColumns) : base()
    {
        this.linkedColumnVisualParams = linkedColumnVisualParams;
        this.parentEntity = parentEntity;
        this.shouldRegisterLinkedColumns = shouldRegisterLinkedColumns;
    }

    public LantavoLinkedColumnToolParams() : base()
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
