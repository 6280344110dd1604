/*
 * Base MonoBehaviour for surface fillers, with one virtual step that splits a surface into mesh
 * tiles and another that lays bricks over a tile mesh surface. Both throw unless a subclass
 * overrides them.
 */
using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScpSurfaceFiller : MonoBehaviour
{
    public virtual List<MeshTile> DivideSurfaceIntoTiles(ScpSurface surface, ScpSurfaceFillingParam fillingParam, float textureScaleModifier)
    {
        throw new NotImplementedException();
    }

    public virtual void FillTileMeshSurfaceWithSurfaceBricks(TileMeshSurface tileMeshSurface, ScpSurfaceFillingParam fillingParam)
    {
        throw new NotImplementedException();
    }
}
