/*
 * Settings for the simple column tool: the gizmo visuals, the placement mode and whether created
 * columns are registered. Through the placement mode it also picks which entity new columns are
 * placed under.
 */
using System;

[Serializable]
public class ScpSimpleColumnToolParams : ScpToolParams
{
    #region Fields

    public ScpSimpleColumnVisualParams simpleColumnVisualParams;

    public EColumnPlacementMode placementMode;
    public ScpMBEntity GetParentMbEntity()
    {
        // FREE_COMPOSITE_DESIGN gives the composite design instance being edited, or null when no
        // editor is found. VERTICAL_WALL gives the current building floor. Any other mode gives
        // null.
        if (placementMode == EColumnPlacementMode.FREE_COMPOSITE_DESIGN)
        {
            ScpCompositeDesignEditor_old compositeDesignEditor = ScpCompositeDesignEditor_old.GetRef();
            if (compositeDesignEditor == null)
            {
                return null;
            }

            return compositeDesignEditor.GetCompositeDesignInstance();
        }

        if(placementMode == EColumnPlacementMode.VERTICAL_WALL)
        {
            return ScpLevelManager.GetCurrentBuildingFloor();
        }

        return null;
    }

    public bool shouldRegisterSimpleColumns = true;
    #endregion

    #region Constructors

    public ScpSimpleColumnToolParams(ScpSimpleColumnVisualParams simpleColumnVisualParams, bool shouldRegisterSimpleColumns, EColumnPlacementMode placementMode)
    {
        this.simpleColumnVisualParams = simpleColumnVisualParams;
        this.shouldRegisterSimpleColumns = shouldRegisterSimpleColumns;
        this.placementMode = placementMode;
    }

    /// <summary>
    /// This constructor leaves simpleColumnVisualParams null and placementMode at the enum's zero
    /// value. shouldRegisterSimpleColumns keeps its default of true.
    /// </summary>
    public ScpSimpleColumnToolParams()
    {

    }
    #endregion

    public override EToolName GetToolName()
    {
        return EToolName.SIMPLE_COLUMN;
    }
}
