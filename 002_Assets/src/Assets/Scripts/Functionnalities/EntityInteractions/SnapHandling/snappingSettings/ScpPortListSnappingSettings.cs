/*
 * Combines several snapping settings and keeps one result. Each child setting is run on its own
 * copy of the input position, and the results are compared by how far they move that position. The
 * position and target are written only when at least one child snaps. Start and end of a
 * modification are forwarded to every child in list order, so each child sees the same lifecycle
 * as this object.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Combines snapping settings. FIRST: the first settings of the list that snaps wins (the list is in priority order);
/// CLOSEST: the snap that moves the position the least; FURTHEST: the one that moves it the most.
/// </summary>
public class ScpPortListSnappingSettings : ScpSnappingSettings
{
    private ESnappingPriorityMode _priorityMode;
    private List<ScpSnappingSettings> _snappingSettingsList;

    public ScpPortListSnappingSettings(ESnappingPriorityMode priorityMode, List<ScpSnappingSettings> snappingSettingsList)
    {
        _priorityMode = priorityMode;
        _snappingSettingsList = snappingSettingsList;
    }

    public override bool ApplySnapping(IScpEntity entityToSnap, ref Vector3 pos, out ISnappingTarget snappingTarget)
    {
        // Stays null when nothing snaps, and pos is then left unchanged.
        snappingTarget = null;

        bool hasSnapped = false;
        float bestDistance = 0f;
        Vector3 bestPosition = pos;
        foreach (ScpSnappingSettings snappingSettings in _snappingSettingsList)
        {
            // Every child starts from the original position, so snaps are not chained and each
            // distance is measured from the unsnapped point.
            Vector3 snappedPosition = pos;
            if (!snappingSettings.ApplySnapping(entityToSnap, ref snappedPosition, out ISnappingTarget target))
            {
                continue;
            }
            float distance = Vector3.Distance(pos, snappedPosition);
            // The first success is always taken. A later one replaces it only when strictly
            // better, so ties keep the earlier entry: in CLOSEST mode, distances 0.3, 0.1, 0.1
            // keep the second entry.
            if (!hasSnapped || IsBetterDistance(distance, bestDistance))
            {
                hasSnapped = true;
                bestDistance = distance;
                bestPosition = snappedPosition;
                snappingTarget = target;
            }
            // Children that fail before the first success are skipped by the continue above, so
            // FIRST returns the first child in list order that snaps.
            if (_priorityMode == ESnappingPriorityMode.FIRST)
            {
                break;
            }
        }

        if (hasSnapped)
        {
            pos = bestPosition;
        }
        return hasSnapped;
    }

    private bool IsBetterDistance(float distance, float bestDistance)
    {
        // FIRST also uses the smaller-is-better rule, but it never compares two results, because
        // the loop stops at its first success.
        if (_priorityMode == ESnappingPriorityMode.FURTHEST)
        {
            return distance > bestDistance;
        }
        return distance < bestDistance;
    }

    public override void OnStartModification(IScpEntity entityToSnap)
    {
        foreach (ScpSnappingSettings snappingSettings in _snappingSettingsList)
        {
            snappingSettings.OnStartModification(entityToSnap);
        }
    }

    public override void OnEndModification()
    {
        foreach (ScpSnappingSettings snappingSettings in _snappingSettingsList)
        {
            snappingSettings.OnEndModification();
        }
    }
}
