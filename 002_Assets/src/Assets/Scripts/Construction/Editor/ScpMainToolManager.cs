/*
 * Supplies the main construction tool manager with its default tool parameter set: seven
 * serialized params objects, filled in the inspector, returned in a fixed order by the
 * GetDefaultToolParams override.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpMainToolManager : ScpToolManager
{
    #region Attributes

    [SerializeField] private ScpWallToolParams wallToolParams;
    [SerializeField] private ScpSurfaceOpeningToolParams openingToolParams;
    [SerializeField] private ScpFloorObjectToolParams floorObjectToolParams;
    [SerializeField] private ScpFreeColumnToolParams freeColumnToolParams;
    [SerializeField] private ScpStairToolParams stairToolParams;
    [SerializeField] private ScpRoofToolParams roofToolParams;
    [SerializeField] private ScpPropsToolParams propsToolParams;
    #endregion
    
    /// <summary>
    /// A new list is built on each call, so changing the returned list leaves the fields untouched,
    /// though the params objects in it are the serialized instances themselves.
    /// </summary>
    public override List<ScpToolParams> GetDefaultToolParams()
    {
	    List<ScpToolParams> toolParams = new();
	    
	    toolParams.Add(wallToolParams);
	    toolParams.Add(openingToolParams);
	    toolParams.Add(floorObjectToolParams);
	    toolParams.Add(freeColumnToolParams);
	    toolParams.Add(stairToolParams);
	    toolParams.Add(roofToolParams);
	    toolParams.Add(propsToolParams);
	    
	    return toolParams;
    }
}
