/*
 * Groups the mesh tiles covered by one textured brick with the parameters used to place its
 * texture: id, size, rotation, mirroring and tiling. It also carries state added after
 * construction: visibility, an offset along the normal, and the surfaces that cut or intersect it.
 * The constructor claims each given tile by setting the tile's parent brick to itself, so a tile
 * passed to two bricks ends up pointing at the last one built. Only visibility, the offset and the
 * surface lists change after construction.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One textured brick of a tile mesh surface, made of one or more mesh tiles merged into one surface.
/// </summary>
public class TileMeshBrick
{
    //-------------- PROPERTIES --------------
    private List<MeshTile> meshTiles;
    private int textureID;
    private ScpSurface associatedSurface;
    private Vector2 brickSize;
    private float verticesRotation;
    private bool mirrorX;
    private bool mirrorY;
    private bool allowTiling;

    /// <summary>
    /// Starts visible. TileMeshSurface.TruncateWith hides a brick whose sphere area lies fully
    /// inside a truncating surface.
    /// </summary>
    private bool isVisible = true;
    private float normalSurfaceOffset = 0f;
    /// <summary>
    /// TruncateWith appends one entry for each truncating surface whose sphere area meets the
    /// brick's. Duplicates are not filtered.
    /// </summary>
    private List<ScpSurface> surfacesToTruncateWith = new List<ScpSurface>();
    /// <summary>
    /// Starts empty, and this class has no adder for it, so it is filled through the list returned
    /// by the getter.
    /// </summary>
    private List<ScpSurface> surfacesToIntersectWith = new List<ScpSurface>();

    //-------------- GETTERS/SETTERS --------------
    public int GetTextureID()
    {
        return textureID;
    }

    public ScpSurface GetAssociatedSurface()
    {
        return associatedSurface;
    }

    public Vector2 GetBrickSize()
    {
        return brickSize;
    }

    public float GetVerticesRotation()
    {
        return verticesRotation;
    }

    public bool GetMirrorX()
    {
        return mirrorX;
    }

    public bool GetMirrorY()
    {
        return mirrorY;
    }

    public bool GetAllowTiling()
    {
        return allowTiling;
    }

    public bool GetIsVisible()
    {
        return isVisible;
    }

    public void SetIsVisible(bool newIsVisible)
    {
        isVisible = newIsVisible;
    }

    public float GetNormalSurfaceOffset()
    {
        return normalSurfaceOffset;
    }

    public void SetNormalSurfaceOffset(float newNormalSurfaceOffset)
    {
        normalSurfaceOffset = newNormalSurfaceOffset;
    }

    public List<ScpSurface> GetSurfacesToTruncateWith()
    {
        // Returns the live list, not a copy.
        return surfacesToTruncateWith;
    }

    public void AddSurfaceToTruncateWith(ScpSurface surfaceToTruncateWith)
    {
        surfacesToTruncateWith.Add(surfaceToTruncateWith);
    }

    public List<ScpSurface> GetSurfacesToIntersectWith()
    {
        return surfacesToIntersectWith;
    }

    //-------------- FUNCTIONS --------------
    // brickSize is in tiles for grid fillers and in metres for row bricks
    public TileMeshBrick(List<MeshTile> meshTiles, int textureID, ScpSurface associatedSurface, Vector2 brickSize, float verticesRotation,
        bool mirrorX, bool mirrorY, bool allowTiling)
    {
        // The list is kept as given, so later changes to it by the caller show up here.
        this.meshTiles = meshTiles;
        this.textureID = textureID;
        this.associatedSurface = associatedSurface;
        this.brickSize = brickSize;
        this.verticesRotation = verticesRotation;
        this.mirrorX = mirrorX;
        this.mirrorY = mirrorY;
        this.allowTiling = allowTiling;

        // Only the parent link is set here; each tile's filled flag is left unchanged.
        foreach (MeshTile meshTile in meshTiles)
        {
            meshTile.SetParentBrickElement(this);
        }
    }
}
