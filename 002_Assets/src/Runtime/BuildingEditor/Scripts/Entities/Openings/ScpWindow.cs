/*
 * Defines the window kind of surface opening and its factory. The window supplies its own
 * inspector descriptor, gizmo and key infos. New factory params start from the default window
 * height and base offset, while the key-infos constructor rebuilds params for an existing window.
 * The shared surface-opening factory then builds the entity from those params.
 */
using UnityEngine;

public class ScpWindow : ScpSurfaceOpening
{
    public override ScpInspectorDescriptor GetInspectorDescriptor()
    {
        return new ScpWindowInspectorDescriptor(this);
    }


    public override ScpSurfaceOpeningGizmo CreateOpeningGizmo(ScpOpeningVisualParams openingVisualParams, ScpSurfaceOpeningTool tool, EGizmoMode gizmoMode)
    {
        // The as-cast yields null when there is no current gizmo or it is not a window gizmo, and
        // that value is handed to the generic Create as the existing gizmo.
        ScpWindowGizmo windowGizmo = GetGizmo() as ScpWindowGizmo;
        return ScpSurfaceOpeningGizmo.Create<ScpWindowGizmo>(windowGizmo, tool, transform, this, gizmoMode, openingVisualParams);
    }

    public override ScpEntityKeyInfos GetKeyInfos()
    {

        // _parentWall is dereferenced directly, so key infos can only be taken once the window has
        // a parent wall.
        return ScpSurfaceOpeningKeyInfos.Create(GetEntityID(), openingHeight, baseHeightOffset, true, openingBaseSegment.GetKeyInfos() as Scp3DSegmentKeyInfos, _parentWall.GetEntityID(), GetFrameCompositeDesignID(), GetInsideCompositeDesignID());
    }

    public override string GetDefaultEntityName()
    {
        // The name is "Window" followed by the entity ID; for example, ID 12 gives "Window12".
        return "Window" + GetEntityID().ToString();
    }
}

[System.Serializable]
public class ScpWindowFactoryParams : ScpSurfaceOpeningFactoryParams<ScpWindow, ScpSurfaceOpeningKeyInfos>
{
    public ScpWindowFactoryParams() : base()
    {
        this.baseHeightOffset = ScpSurfaceOpening.DEFAULT_WINDOW_BASE_HEIGHT_OFFSET;
        this.openingHeight = ScpSurfaceOpening.DEFAULT_WINDOW_HEIGHT;
    }
    public ScpWindowFactoryParams(ScpSurfaceOpeningKeyInfos keyInfos, ScpWindow existingWindow) : base(keyInfos, existingWindow)
    {
    }
}

public class ScpWindowFactory : ScpSurfaceOpeningFactory<ScpWindow, ScpWindowFactoryParams, ScpSurfaceOpeningKeyInfos>
{
    public ScpWindowFactory(ScpWindowFactoryParams windowParams) : base(windowParams) { }

    protected override bool AreFactoryParamsValid()
    {
        if (!base.AreFactoryParamsValid())
        {
            return false;
        }
        return true;
    }

    protected override void SetupEntityProperties()
    {
        base.SetupEntityProperties();
    }

    protected override void CleanExistingEntity()
    {
        base.CleanExistingEntity();
    }

}
