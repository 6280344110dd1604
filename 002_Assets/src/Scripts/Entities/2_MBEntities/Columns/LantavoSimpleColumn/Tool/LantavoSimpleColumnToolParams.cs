using System;

[Serializable]
public class LantavoSimpleColumnToolParams : LantavoToolParams
{
    #region Fields

    public LantavoSimpleColumnVisualParams simpleColumnVisualParams;

    public EColumnPlacementMode placementMode;
    public LantavoMBEntity GetParentMbEntity()
    {
        if (placementMode == EColumnPlacementMode.FREE_COMPOSITE_DESIGN)
        {
            LantavoCompositeDesignEditor_old compositeDesignEditor = LantavoCompositeDesignEditor_old.GetRef();
            if (compositeDesignEditor == null)
            {
                return null;
            }

            return compositeDesignEditor.GetCompositeDesignInstance();
        }

        if(placementMode == EColumnPlacementMode.VERTICAL_WALL)
        {
            return LantavoLevelManager.GetCurrentBuildingFloor();
        }

        return null;
    }

    public bool shouldRegisterSimpleColumns = true;
    #endregion

    #region Constructors

    public LantavoSimpleColumnToolParams(LantavoSimpleColumnVisualParams simpleColumnVisualParams, bool shouldRegisterSimpleColumns, EColumnPlacementMode placementMode)
    {
        this.simpleColumnVisualParams = simpleColumnVisualParams;
        this.shouldRegisterSimpleColumns = shouldRegisterSimpleColumns;
        this.placementMode = placementMode;
    }

    public LantavoSimpleColumnToolParams()
    {

    }
    #endregion

    public override EToolName GetToolName()
    {
        return EToolName.SIMPLE_COLUMN;
    }
}
