/*
 * Snaps a position to the first physics hit along a ray, filtered by a layer mask. On a miss it
 * runs optional fallback constraints on the same ray and the current position.
 */
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;

public class ScpRayCastingPositionConstraint : ScpPositionConstraint
{
    private LayerMask _layerMask;
    private List<ScpPositionConstraint> _onRayCastFailConstraints = null;

    public ScpRayCastingPositionConstraint(LayerMask layerMask, List<ScpPositionConstraint> onRayCastFailConstraints = null)
    {
        _layerMask = layerMask;
        _onRayCastFailConstraints = onRayCastFailConstraints;
    }

    public override Vector3 ApplyConstraint(Vector3 position)
    {
        // Without a ray, one is cast from the perspective camera along its forward axis, and the
        // given position becomes the fallback value.
        CameraController cam = CameraController.GetRef(ECameraMode.PERSPECTIVE);
        Ray ray = new Ray(cam.transform.position, cam.transform.forward);
        return ApplyConstraint(ray, position);
    }

    public override Vector3 ApplyConstraint(Ray ray, Vector3 currentPosition)
    {
        if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, _layerMask))
        {
            return hit.point;
        }
        else
        {
            if (_onRayCastFailConstraints != null)
            {
                foreach (ScpPositionConstraint constraint in _onRayCastFailConstraints)
                {
                    // Each fallback sees the same ray and the previous fallback's output. With no
                    // fallbacks, the current position is returned.
                    currentPosition = constraint.ApplyConstraint(ray, currentPosition);
                }
            }

            return currentPosition;
        }
    }
}
