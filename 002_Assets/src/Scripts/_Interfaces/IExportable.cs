/*
 * Contract for exportable objects: a child list forming a tree, before and after export hooks, an
 * origin reset, and world transform getters.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IExportable
{
    List<IExportable> GetChildren();
    string GetName();
    void BeforeExport();
    void AfterExport();
    Transform GetTransform(); 
    void ResetOrigin(); 
    Vector3 GetWorldPosition();
    Quaternion GetWorldRotation();
    Vector3 GetWorldScale();
}
