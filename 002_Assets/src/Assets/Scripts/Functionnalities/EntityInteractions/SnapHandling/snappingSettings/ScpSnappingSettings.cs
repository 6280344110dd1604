/*
 * Default snapping settings that never snap: pos stays unchanged, no target is returned, and the
 * modification hooks do nothing until a subclass overrides them.
 */
using UnityEngine;

public class ScpSnappingSettings
{
    public virtual bool ApplySnapping(IScpEntity entityToSnap, ref Vector3 pos, out ISnappingTarget snappingTarget)
    {
        snappingTarget = null;
        return false;
    }

    public virtual void OnStartModification(IScpEntity entityToSnap) { }
    public virtual void OnEndModification() { }
}
