/*
 * Optional reference to a surface filling param in its library, built from an element, from its
 * ID, or empty. All of its behavior comes from the generic base.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UIElements;

public class ScpOptionalSurfaceFillingParam : ScpOptionalLibElement<ScpSurfaceFillingParam, ScpSurfaceFillingParamLib>
{
    public ScpOptionalSurfaceFillingParam(ScpSurfaceFillingParam libElement) : base(libElement)
    {
    }

    public ScpOptionalSurfaceFillingParam(int libElementID) : base(libElementID)
    {
    }
    
    public ScpOptionalSurfaceFillingParam() : base()
    {
    }
}
