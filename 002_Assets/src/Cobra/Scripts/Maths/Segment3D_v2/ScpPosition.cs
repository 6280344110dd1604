/*
 * Stores a position local to an optional origin entity and multiplies it per axis by a rescale
 * factor whenever it is read. With no origin entity, the world position equals the rescaled local
 * position.
 */
using UnityEngine;

public class ScpPosition
{
    // Local
    private Vector3 _localPosition;

    /// <summary>
    /// Applied only when reading and never stored into _localPosition; it defaults to one. Example:
    /// local (2, 1, 4) with factor (0.5, 1, 2) reads as (1, 1, 8).
    /// </summary>
    private Vector3 _rescaleFactor;
    private ScpMBEntity _transformOriginMBEntity;
    // ---------- Local ----------
    public Vector3 GetLocalPosition() { return Vector3.Scale(this._localPosition, this._rescaleFactor); }

    /// <summary>
    /// Scaling happens before TransformPoint, so the factor acts in the origin's local space and
    /// the origin's own transform is applied afterwards.
    /// </summary>
    public Vector3 GetWorldPosition()
    {
        Vector3 rescaledPosition = Vector3.Scale(_localPosition, _rescaleFactor);

        if (_transformOriginMBEntity == null) return rescaledPosition;

        return _transformOriginMBEntity.transform.TransformPoint(rescaledPosition);
    }

    // ---------- Other ----------
    public ScpMBEntity GetTransformOriginMBEntity() { return _transformOriginMBEntity; }

    public ScpPosition()
    {
        _localPosition = Vector3.zero;
        this._transformOriginMBEntity = null;
        this._rescaleFactor = Vector3.one;
    }

    public ScpPosition(Vector3 localPosition, ScpMBEntity transformOriginMBEntity = null, bool bIsPositionLocal = true)
    {
        // A world input is converted with InverseTransformPoint only when bIsPositionLocal is
        // false and an origin exists; with no origin the value is stored as given.
        if (bIsPositionLocal || transformOriginMBEntity == null)
            _localPosition = localPosition;
        else
            _localPosition = transformOriginMBEntity.transform.InverseTransformPoint(localPosition);

        this._transformOriginMBEntity = transformOriginMBEntity;
        this._rescaleFactor = Vector3.one;
    }

    public ScpPosition(Vector3 localPosition, Vector3 rescaleFactor, ScpMBEntity transformOriginMBEntity = null, bool bIsPositionLocal = true)
    {
        // The rescale factor is not divided out during conversion, so a world input reads back at
        // the same world point only when the factor is one.
        if (bIsPositionLocal || transformOriginMBEntity == null)
            _localPosition = localPosition;
        else
            _localPosition = transformOriginMBEntity.transform.InverseTransformPoint(localPosition);

        this._transformOriginMBEntity = transformOriginMBEntity;
        this._rescaleFactor = rescaleFactor;
    }
}
