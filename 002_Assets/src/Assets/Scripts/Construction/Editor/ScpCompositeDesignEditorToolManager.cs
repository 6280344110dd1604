using System.Collections.Generic;
using UnityEngine;

public class ScpCompositeDesignEditorToolManager : ScpToolManager
{
    #region Attributes

    [SerializeField] private ScpCompositeDesignToolParams compositeDesignToolParams;
	[SerializeField] private ScpCompositeSegmentToolParams compositeSegmentToolParams;
	[SerializeField] private ScpDesignSpawnerToolParams designSpawnerToolParams;
	[SerializeField] private ScpDesignItemSpawnerToolParams _designItemSpawnerToolParams;
	[SerializeField] private ScpCompositeDesignSpawnerToolParams _compositeDesignSpawnerToolParams;
    [SerializeField] private ScpSimpleColumnToolParams simpleColumnToolParams;
    [SerializeField] private ScpCompositeColumnToolParams compositeDesignColumnToolParams;
    [SerializeField] private ScpLinkedColumnToolParams linkedColumnToolParams;
    [SerializeField] private ScpChainedColumnToolParams chainedColumnToolParams;
	[SerializeField] private ScpSurfaceObjectToolParams surfaceObjectToolParams;
	

	#endregion
	
    /// <summary>
    /// The order of this list is the order in which CreateTools creates and hands over the tools.
    /// </summary>
    public override List<ScpToolParams> GetDefaultToolParams()
    {
	    List<ScpToolParams> toolParams = new();
	    
	    toolParams.Add(compositeDesignToolParams);
	    toolParams.Add(compositeSegmentToolParams);
	    toolParams.Add(_designItemSpawnerToolParams);
	    toolParams.Add(_compositeDesignSpawnerToolParams);
	    toolParams.Add(compositeDesignColumnToolParams);
	    toolParams.Add(linkedColumnToolParams);
	    toolParams.Add(chainedColumnToolParams);
	    toolParams.Add(surfaceObjectToolParams);
	    
	    return toolParams;
    }

    //-------------- TOOLS --------------

    /// <summary>
    /// Creates the composite design editor's tools from their params and hands them to the scene's tool manager, where the
    /// editor looks them up (opening the editor's level resets that manager and starts only its own tools).
    /// </summary>
    public void CreateTools()
    {
        // One tool is created per entry, keyed by the tool name its params report.
        foreach (ScpToolParams toolParams in GetDefaultToolParams())
        {
            ScpTool tool = CreateTool(toolParams.GetToolName());
            // The tool is taken off this manager before being added to the shared manager, so only
            // one manager holds it.
            RemoveTool(tool);
            ScpToolManager.GetRef().AddTool(tool);
        }
    }
}
