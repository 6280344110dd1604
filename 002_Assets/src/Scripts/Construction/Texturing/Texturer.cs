/*
 * Static helpers that build UV coordinates for brick and face meshes and create or process
 * Texture2D images on the CPU. The UV path reads a texture item's four corners, reorders them with
 * Rotate4Corners and Mirror4Corners, and then either appends them to a UV list or maps each
 * polygon point into them through a rectangle-relative basis. The Apply methods instead overwrite
 * existing UV slots with pixel corners converted to the 0-1 range. The image helpers crop,
 * downscale, normalise height maps, convert packed normals and fill polygons pixel by pixel. Each
 * of these calls Apply on the textures it creates, except AddPolygonInTexture, which leaves that
 * to its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ByteCobra.Logging;
using Habrador_Computational_Geometry;
using UnityEngine;


public static class Texturer
{
    /// <summary>
    /// Input bundle for the CreateTexture(TextureDrawInfos) overload: the size and background
    /// colour of the new texture, and the polygons painted over it in list order, so later polygons
    /// overwrite earlier ones where they overlap.
    /// </summary>
    public class TextureDrawInfos
    {
        public Vector2Int textureSize;
        public Color defaultColor;
        public List<TexturePolygon> polygons;
    }
    
    /// <summary>
    /// A filled shape in pixel coordinates. Only points and color are read by the painting methods
    /// in this class.
    /// </summary>
    public class TexturePolygon {
        public Vector2Int[] points;
        public Color color;
        public bool isFull;
    
        public TexturePolygon(Vector2Int[] points, Color color, bool isFull = true)
        {
            this.points = points;
            this.color = color;
            this.isFull = isFull;
        }
    }
    
    public class TextureRectangle : TexturePolygon {
        /// <summary>
        /// Corners are passed in the order bottom-left, bottom-right, top-right, top-left. With y
        /// pointing up this traces the rectangle counter-clockwise.
        /// </summary>
        public TextureRectangle(Vector2Int bottomLeft, Vector2Int topRight, Color color, bool isFull = true) : base(new[] {
            bottomLeft,
            new Vector2Int(topRight.x, bottomLeft.y),
            topRight,
            new Vector2Int(bottomLeft.x, topRight.y),
        }, color, isFull)
        {

        }
    }
    
    

    /// <summary>
    /// Returns coordinates in UV space (0 to 1)
    /// </summary>
    public static Vector2 ConvertPixelsToUVCoordinates(int x, int y, int textureWidth, int textureHeight)
    {
        // Float division, so pixel 64 in a 256-wide texture gives 0.25. A texture size of zero
        // gives infinity or NaN and does not throw.
        return new Vector2((float)x / textureWidth, (float)y / textureHeight);
    }
    
    public static Vector2 ConvertUVCoordinatesToPixels(Vector2 uvCoordinates, int textureWidth, int textureHeight)
    {
        // Inverse of the method above. The result stays a float and is not rounded to whole
        // pixels.
        return new Vector2(uvCoordinates.x * textureWidth, uvCoordinates.y * textureHeight);
    }

    /// <summary>
    /// Returns UV coordinates in the top left, top right, bottom left, bottom right order
    /// </summary>
    public static Vector2[] GetUVRectangleFromPixels(int x, int y, int width, int height, int textureWidth, int textureHeight)
    {
        // Entries are (x,y), (x+w,y), (x,y+h), (x+w,y+h). Example: x=0, y=0, w=64, h=32 on a
        // 256x128 texture gives (0,0), (0.25,0), (0,0.25), (0.25,0.25).
        return new Vector2[] {
            ConvertPixelsToUVCoordinates(x, y, textureWidth, textureHeight),
            ConvertPixelsToUVCoordinates(x + width, y, textureWidth, textureHeight),
            ConvertPixelsToUVCoordinates(x, y + height, textureWidth, textureHeight),
            ConvertPixelsToUVCoordinates(x + width, y + height, textureWidth, textureHeight)
        };
    }

    /// <summary>
    /// Give the rect width and heigth by giving 4 points of 2 dimensional bounding rectangle that are in clockwise order.
    /// </summary>
    private static (Vector2, Vector2) GetRectDimensionsAndOrigin(List<Vector2> rect2DBorderPoints)
    {
        // Index 0 and index 2 are taken as starting guesses for opposite corners. This relies on
        // the caller having ordered the four points clockwise first.
        Vector2 minPoint = rect2DBorderPoints[0];
        Vector2 maxPoint = rect2DBorderPoints[2];
        foreach(Vector2 point in rect2DBorderPoints)
        {
            // A point replaces the minimum when it is smaller in either axis by more than the
            // 0.0001 tolerance argument. Example: (0,0),(0,2),(3,2),(3,0) keeps min (0,0) and max
            // (3,2), and returns size (3,2) with origin (0,0).
            if(point.x.IsLessThan(minPoint.x, 0.0001f) || point.y.IsLessThan(minPoint.y, 0.0001f))
            {
                minPoint = point;
            }
            if(point.x.IsGreaterThan(maxPoint.x, 0.0001f) || point.y.IsGreaterThan(maxPoint.y, 0.0001f))
            {
                maxPoint = point;
            }
        }
        // Returns (size, origin), where size is the max corner minus the min corner.
        return (maxPoint - minPoint, minPoint);
    }

    /// <summary>
    /// Useful to compute a point inside re rectangle: for example you have a polygon inside a bounding rectangle and you want to map the polygons's point positions inside the 4 corners of your texture portion
    /// </summary>
    public static Vector2 GetRectRelativeCoordinates(Vector2 point, Vector2 rectDimensions, Vector2 rectOrigin)
    {
        // Example: origin (2,1), size (4,2) and point (4,2) give (0.5,0.5). Points outside the
        // rectangle give values below 0 or above 1. A zero size gives infinity or NaN.
        Vector2 relativeCoords = point - rectOrigin;
        float x = relativeCoords.x / rectDimensions.x;
        float y = relativeCoords.y / rectDimensions.y;
        return new Vector2(x, y);
    }

    public static Vector2 GetRelativeUVCoordinateFromRelativeRectCoords(List<Vector2> uvCoordinates, Vector2 relativeRectCoords, bool bAllowTiling, Vector2 rectSize)
    {
        // we use vector linear transformations to compute the UV coordinates
        Vector2 baseRectUV = uvCoordinates[0];
        // Corner 0 is the basis origin. The step from corner 0 to corner 3 is the x axis, and the
        // step to corner 1 is the y axis, so the corner order produced by rotation and mirroring
        // decides the texture's orientation.
        Vector2 widthRectUV = uvCoordinates[3] - baseRectUV;
        Vector2 heightRectUV = uvCoordinates[1] - baseRectUV;

        // Without tiling, relative coordinate 1 reaches the far corner of the texture region. With
        // tiling, each axis is stretched by rectSize, so the region repeats once per unit of
        // rectangle size. Example: corners 0=(0,0), 1=(0,0.5), 3=(0.5,0) and relative point
        // (0.5,1) give (0.25,0.5). With rectSize (2,1) they give (0.5,0.5).
        if(bAllowTiling)
        {
            widthRectUV *= rectSize.x;
            heightRectUV *= rectSize.y;
        }

        // i.e we want to write the relativeRectCoords vector in a different basis so we use our widthRectUV and heightRectUV as the new basis vectors
        Vector2 newVector = relativeRectCoords.x * widthRectUV + relativeRectCoords.y * heightRectUV;
        return baseRectUV + newVector;

        /*
        relative rect coordinates
        (0, 1)              (1,1)
            ↑                 •    
            |                      
            |                      
            |                      
            |                      
            |                      
            0------------------→
        (0,0)              (1,0)
             
        
        β = (1,0), (0,1)
        
        uv coordinates

                
                •(0,1)

        (1,0)   •(0,0)

        γ = (1, 0), (0, 1) 

        <=>

                •(βUVy.x)
        (βUVx.x)•(0, 0)

        γ = (βUVx.x, βUVy.x), (βUVx.y, βUVy.y)
        
        The problem => containing rectangle can be bigger than the tile size (here we have a fix tile size)
        the solution: we have to scale our basis vectors to the rect size

        solution => υ = (sizeX * βUVx.x, sizeY * βUVy.x), (sizeX * βUVx.y, sizeY * βUVy.y)
        */
    }

    /// <summary>
    /// Use to "paint" a polygon in UV mapping with a texture item for the polygon that represents a brick
    /// a texture can tile when we apply it on a brick inside a wall
    /// </summary>
    public static void PaintPolygonBrickUVMapWithTextureItem(List<Vector2> polygon2DBorderPoints, List<Vector2> brick2DRectBorderPoints, ref List<Vector2> mainUV, int textureItemID, float verticesRotation, bool mirrorX, bool mirrorY, bool bAllowTiling)
    {
        // A plain Exception is thrown for any null argument, before anything is changed.
        if(brick2DRectBorderPoints == null || polygon2DBorderPoints == null || mainUV == null)
        {
            throw new Exception("Invalid parameters");
        }
        ScpProfiler.StartMeasurement("reorder to be clockwise");
        // Reorders the caller's brick list in place, so the caller sees the new order. This must
        // happen before GetRectDimensionsAndOrigin, which reads indices 0 and 2 as opposite
        // corners.
        GeometryHelper.ReorderRectToBeClockwise(brick2DRectBorderPoints);
        ScpProfiler.EndCurrentMeasurement();
        // The texture lookup comes after the profiler section above has closed, so a missing item
        // does not leave a measurement open.
        ScpTextureItem texture = ScpLibManager.GetTextureLib().GetTextureItemByID(textureItemID);
        if(texture == null)
        {
            throw new Exception("Texture item not found");
        }
        Vector2[] texturePixelCoords = texture.Get4TextureCorners();

        ScpProfiler.StartMeasurement("rotate and mirror");
        // Rotation runs before mirroring. Swapping the order gives a different corner order when
        // both are applied.
        Vector2[] texturePixelCoordsRotated = Rotate4Corners(texturePixelCoords, verticesRotation);
        texturePixelCoordsRotated = Mirror4Corners(texturePixelCoordsRotated, mirrorX, mirrorY);
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("get rect dimensions and origin");
        (Vector2 rectDimensions, Vector2 rectOrigin) = GetRectDimensionsAndOrigin(brick2DRectBorderPoints);
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("paint uv");
        // for each point in the polygon, compute the UV coordinates and add them to the mainUV list
        for (int i = 0; i < polygon2DBorderPoints.Count; i++)
        {
            Vector2 relativeRectCoords = GetRectRelativeCoordinates(polygon2DBorderPoints[i], rectDimensions, rectOrigin);
            // The corner array is copied into a new list on every iteration. Tiling scales by the
            // brick's own size, in the same units as the border points.
            Vector2 textureCoords = GetRelativeUVCoordinateFromRelativeRectCoords(texturePixelCoordsRotated.ToList(), relativeRectCoords, bAllowTiling, rectDimensions);
            // Appends rather than overwrites, so mainUV grows by one entry per polygon point, in
            // polygon order. Callers must keep this in step with the vertex list they add.
            mainUV.Add(textureCoords);
        }
        ScpProfiler.EndCurrentMeasurement();
    }

    /// <summary>
    /// Requires exactly four brick corners, but only their count is checked. The UVs added are the
    /// texture item's corners after rotation and mirroring, whatever the brick's shape.
    /// </summary>
    public static void PaintRectBrickUVMapWithTextureItem(List<ScpWorldPoint> brick4Corners, ref List<Vector2> mainUV, int textureItemID, float verticesRotation, bool mirrorX, bool mirrorY)
    {
        if(brick4Corners == null || brick4Corners.Count != 4 || mainUV == null)
        {
            throw new Exception();
        }

        ScpTextureItem texture = ScpLibManager.GetTextureLib().GetTextureItemByID(textureItemID);
        if(texture == null)
        {
            throw new Exception();
        }

        Vector2[] texturePixelCoords = texture.Get4TextureCorners();
        int textureWidthInPixels = texture.GetMaterialRef().mainTexture.width;
        int textureHeightInPixels = texture.GetMaterialRef().mainTexture.height;

        Vector2[] texturePixelCoordsRotated = Rotate4Corners(texturePixelCoords, verticesRotation);
        texturePixelCoordsRotated = Mirror4Corners(texturePixelCoordsRotated, mirrorX, mirrorY);

        // Appends exactly four UVs, in the rotated and mirrored corner order.
        for (int i = 0; i < 4; i++)
        {
            Vector2 uvCoordinates = texturePixelCoordsRotated[i];
            mainUV.Add(uvCoordinates);
        }
    }
    
    /// <summary>
    /// Rotation in degrees: the corners are shifted by one position for each started 90° step
    /// </summary>
    private static Vector2[] Rotate4Corners(Vector2[] corners, float rotation)
    {
        // Works on a copy, so the caller's array is never changed. Indices 0 to 3 are assumed to
        // exist.
        Vector2[] newCorners = new Vector2[corners.Length];
        corners.CopyTo(newCorners, 0);

        // Each pass moves every corner one slot toward index 0 and subtracts 90. Example: 90 gives
        // one shift, 100 gives two (100, then 10, then -80), and 180 gives [c2,c3,c0,c1]. Zero or
        // negative rotation gives no shift.
        while(rotation > 0)
        {
            Vector2 temp = newCorners[0];
            newCorners[0] = newCorners[1];
            newCorners[1] = newCorners[2];
            newCorners[2] = newCorners[3];
            newCorners[3] = temp;

            rotation -= 90;
        }

        return newCorners;
    }

    private static Vector2[] Mirror4Corners(Vector2[] cornersOriginal, bool mirrorX, bool mirrorY)
    {
        Vector2[] newCorners = new Vector2[cornersOriginal.Length];
        cornersOriginal.CopyTo(newCorners, 0);

        // Mirroring in x swaps slots 0 and 3, and slots 1 and 2.
        if(mirrorX)
        {
            Vector2 temp = newCorners[0];
            Vector2 temp2 = newCorners[1];
            newCorners[0] = newCorners[3];
            newCorners[1] = newCorners[2];

            newCorners[2] = temp2;
            newCorners[3] = temp;
        }
        // Mirroring in y swaps slots 0 and 1, and slots 3 and 2. With both flags, [c0,c1,c2,c3]
        // becomes [c2,c3,c0,c1], the same as a 180° rotation.
        if(mirrorY)
        {
            Vector2 temp = newCorners[0];
            Vector2 temp2 = newCorners[3];
            newCorners[0] = newCorners[1];
            newCorners[3] = newCorners[2];

            newCorners[1] = temp;
            newCorners[2] = temp2;
        }

        return newCorners;
    }



    /// <summary>
    /// Use to apply any 2D projected texture on a 3D face. The details of the texture will be conserved (keeps right angles)
    /// </summary>
    public static void ApplyRectTextureToFaceInUV(Vector2[] texture4Corners, ref Vector2[] mainUV, int startVertexIndex, int textureWidth, int textureHeight)
    {
        if(texture4Corners == null || texture4Corners.Length < 4 || mainUV == null || mainUV.Length < 4)
        {
            throw new Exception();
        }
        
        // Corner coordinates are cast to int before conversion, so fractional pixel positions are
        // truncated. Example: 10.7 becomes 10.
        Vector2[] uvCoords = new Vector2[] {
            ConvertPixelsToUVCoordinates((int)texture4Corners[0].x, (int)texture4Corners[0].y, textureWidth, textureHeight),
            ConvertPixelsToUVCoordinates((int)texture4Corners[1].x, (int)texture4Corners[1].y, textureWidth, textureHeight),
            ConvertPixelsToUVCoordinates((int)texture4Corners[2].x, (int)texture4Corners[2].y, textureWidth, textureHeight),
            ConvertPixelsToUVCoordinates((int)texture4Corners[3].x, (int)texture4Corners[3].y, textureWidth, textureHeight)
        };

        // Overwrites four consecutive existing slots starting at startVertexIndex. The length
        // check above covers only four slots from index 0, not the offset.
        for (int i = 0; i < 4; i++)
        {
            mainUV[startVertexIndex + i] = uvCoords[i];
        }
        
    }

    public static void ApplyTriTextureToFaceInUV(Vector2[] texture3Corners, ref Vector2[] mainUV, int startTriangleIndex, int[] triangles, int textureWidth, int textureHeight)
    {
        if(texture3Corners == null || texture3Corners.Length < 3 || mainUV == null || mainUV.Length < 3)
        {
            throw new Exception();
        }

        Vector2[] uvCoords = new Vector2[] {
            ConvertPixelsToUVCoordinates((int)texture3Corners[0].x, (int)texture3Corners[0].y, textureWidth, textureHeight),
            ConvertPixelsToUVCoordinates((int)texture3Corners[1].x, (int)texture3Corners[1].y, textureWidth, textureHeight),
            ConvertPixelsToUVCoordinates((int)texture3Corners[2].x, (int)texture3Corners[2].y, textureWidth, textureHeight)
        };

        for (int i = 0; i < 3; i++)
        {
            // Writes go through the triangle index buffer, so a vertex shared with a face written
            // later takes that later face's UV.
            mainUV[triangles[startTriangleIndex + i]] = uvCoords[i];
        }
        
    }


    public static Texture2D CropTexture(Texture2D originalTexture, Vector2[] texureCorners)
    {
        // The corners are read as UV fractions. Index 0 is used as the low corner and index 2 as
        // the high corner, so both pixel coordinates grow from 0 to 2.
        Vector2 topLeft = texureCorners[0];
        Vector2 bottomRight = texureCorners[2];
        Vector2Int topLeftInPixels = new((int)(topLeft.x * originalTexture.width), (int)(topLeft.y * originalTexture.height));
        // Example: a 256-wide texture with x from 0.25 to 0.5 gives pixels 64 up to, but not
        // including, 128, so the crop is 64 pixels wide.
        Vector2Int bottomRightInPixels = new((int)(bottomRight.x * originalTexture.width), (int)(bottomRight.y * originalTexture.height));

        Vector2Int croppedTextureSize = bottomRightInPixels - topLeftInPixels;
        Texture2D croppedTexture = new(croppedTextureSize.x, croppedTextureSize.y);

        for (int y = topLeftInPixels.y; y < bottomRightInPixels.y; y++)
        {
            for (int x = topLeftInPixels.x; x < bottomRightInPixels.x; x++)
            {
                Color pixel = originalTexture.GetPixel(x, y);
                int croppedPixelCoordinatesX = x - topLeftInPixels.x;
                int croppedPixelCoordinatesY = y - topLeftInPixels.y;
                croppedTexture.SetPixel(croppedPixelCoordinatesX, croppedPixelCoordinatesY, pixel);
            }
        }

        // Apply uploads the SetPixel changes. Without it the GPU copy of the new texture would not
        // show the cropped pixels.
        croppedTexture.Apply();
        return croppedTexture;
    }

    public static Texture2D DownscaleTexture(Texture2D originalTexture, Vector2Int downscaleTextureTo)
    {
        // Returns null after logging when asked to enlarge on either axis. This also keeps every
        // averaging block at least one pixel wide, so count is never zero.
        if(downscaleTextureTo.x > originalTexture.width || downscaleTextureTo.y > originalTexture.height)
        {
            Log.Error("Texturer:DownscaleTexture: downscale texture size is bigger than the original texture size");
            return null;
        }

        Texture2D downscaledTexture = new(downscaleTextureTo.x, downscaleTextureTo.y);

        for (int x = 0; x < downscaleTextureTo.x; x++)
        {
            for (int y = 0; y < downscaleTextureTo.y; y++)
            {
                float r = 0;
                float g = 0;
                float b = 0;
                float a = 0;
                int count = 0;

                // Block bounds come from integer division. Example: a 10-pixel source shrunk to 3
                // gives source ranges 0-2, 3-5 and 6-9 for x = 0, 1 and 2, so blocks can differ in
                // size by one pixel.
                for (int dx = x * originalTexture.width / downscaleTextureTo.x; dx < (x + 1) * originalTexture.width / downscaleTextureTo.x; dx++)
                {
                    for (int dy = y * originalTexture.height / downscaleTextureTo.y; dy < (y + 1) * originalTexture.height / downscaleTextureTo.y; dy++)
                    {
                        Color pixel = originalTexture.GetPixel(dx, dy);
                        r += pixel.r;
                        g += pixel.g;
                        b += pixel.b;
                        a += pixel.a;
                        count++;
                    }
                }

                // This is a plain box average of every channel, alpha included.
                Color averageColor = new(r / count, g / count, b / count, a / count);
                downscaledTexture.SetPixel(x, y, averageColor);
            }
        }

        downscaledTexture.Apply();
        return downscaledTexture;
    }

    public static Texture2D CreateContrastedHeightMap(Texture2D originalHeightMap)
    {
        if(originalHeightMap == null)
        {
            return null;
        }
        // start with the highest possible min and the lowest possible max
        float minValue = 1;
        float maxValue = 0;

        // find the min and max values
        for (int x = 0; x < originalHeightMap.width; x++)
        {
            for (int y = 0; y < originalHeightMap.height; y++)
            {
                float value = originalHeightMap.GetPixel(x, y).r;
                if(value < minValue)
                {
                    minValue = value;
                }
                if(value > maxValue)
                {
                    maxValue = value;
                }
            }
        }

        // create a new texture
        Texture2D contrastedHeightMap = new(originalHeightMap.width, originalHeightMap.height);

        // apply the min and max values to the new texture
        for (int x = 0; x < originalHeightMap.width; x++)
        {
            for (int y = 0; y < originalHeightMap.height; y++)
            {
                // Stretches red so the minimum maps to 0 and the maximum to 1. Example: min 0.2,
                // max 0.6 and value 0.4 give 0.5. A flat map, where max equals min, becomes all
                // black instead of dividing by zero.
                float value = maxValue > minValue ? (originalHeightMap.GetPixel(x, y).r - minValue) / (maxValue - minValue) : 0f;
                // The three-argument Color constructor gives alpha 1, so any alpha in the source
                // is dropped.
                contrastedHeightMap.SetPixel(x, y, new Color(value, value, value));
            }
        }

        contrastedHeightMap.Apply();
        return contrastedHeightMap;
    }

    public static Texture2D UnpackNormalMap(Texture2D normalMap)
    {
        Texture2D unpackedNormalMap = new(normalMap.width, normalMap.height);

        for (int x = 0; x < normalMap.width; x++)
        {
            for (int y = 0; y < normalMap.height; y++)
            {
                Color packedNormal = normalMap.GetPixel(x, y);
                // Turns a packed normal into a unit vector, then back into a plain RGB colour.
                // This produces a texture that reads directly as a normal.
                Color unpackedNormal = EncodeNormalVector(ConvertPackedNormalColorToNormal(packedNormal));
                unpackedNormalMap.SetPixel(x, y, unpackedNormal);
            }
        }

        unpackedNormalMap.Apply();
        return unpackedNormalMap;
    }

    public static Color ConvertPackedNormalColorToUnpackedNormalColor(Color packedNormalColor)
    {
        return EncodeNormalVector(ConvertPackedNormalColorToNormal(packedNormalColor));
    }
    
    public static Vector3 ConvertPackedNormalColorToNormal(Color packedNormalColor)
    {
        Vector3 unpackedNormal;
        // X comes from alpha and Y from green, each mapped from 0..1 to -1..1.
        unpackedNormal.x = packedNormalColor.a * 2.0f - 1.0f;
        unpackedNormal.y = packedNormalColor.g * 2.0f - 1.0f;
        // Z is rebuilt so the vector has length 1. Clamp01 stops the square root from receiving a
        // negative value when x² + y² is slightly above 1.
        unpackedNormal.z = Mathf.Sqrt(1.0f - Mathf.Clamp01(unpackedNormal.x * unpackedNormal.x + unpackedNormal.y * unpackedNormal.y));
        return unpackedNormal;
    }

    public static Vector3 DecodeNormalMapColor(Color color)
    {
        // Red, blue and green become x, y and z in that order, then each is mapped from 0..1 to
        // -1..1.
        Vector3 normal = new Vector3(color.r, color.b, color.g);
        return 2.0f * normal - Vector3.one;
    }

    public static Color EncodeNormalVector(Vector3 normal)
    {
        // Normalises first so any input length maps into the colour range. Each component is then
        // mapped from -1..1 to 0..1, so (0,0,1) becomes (0.5,0.5,1).
        normal = Vector3.Normalize(normal);
        Vector3 color = (normal + Vector3.one) / 2.0f;
        return new Color(color.x, color.y, color.z);
    }
    
    public static Texture2D ResetHeightMapFloorToZero(Texture2D heightMap)
    {
        // start with the highest possible min
        float minValue = 1;

        // find the min value
        for (int x = 0; x < heightMap.width; x++)
        {
            for (int y = 0; y < heightMap.height; y++)
            {
                float value = heightMap.GetPixel(x, y).r;
                if(value < minValue)
                {
                    minValue = value;
                }
            }
        }

        // When the minimum is already exactly 0, the same texture instance is returned rather than
        // a copy. Callers must not assume they own a new texture.
        if(minValue == 0)
        {
            return heightMap;
        }
        
        // create a new texture
        Texture2D contrastedHeightMap = new Texture2D(heightMap.width, heightMap.height);

        // subtract the min value in the new texture
        for (int x = 0; x < heightMap.width; x++)
        {
            for (int y = 0; y < heightMap.height; y++)
            {
                Color color = heightMap.GetPixel(x, y);
                // Example: minimum 0.1 and pixel (0.4,0.4,0.4) give (0.3,0.3,0.3). Alpha is kept
                // from the source.
                color.r -= minValue;
                color.g -= minValue;
                color.b -= minValue;
                contrastedHeightMap.SetPixel(x, y, color);
            }
        }

        contrastedHeightMap.Apply();
        return contrastedHeightMap;
    }

    public static Texture2D CreateTexture(TextureDrawInfos textureDrawInfos)
    {
        return CreateTexture(textureDrawInfos.textureSize, textureDrawInfos.defaultColor, textureDrawInfos.polygons);
    }

    public static Texture2D CreateTexture(Vector2Int textureSize, Color defaultColor, List<TexturePolygon> polygons)
    {
        // The background is filled and applied first. The polygons are then drawn in list order
        // and applied once at the end.
        Texture2D texture = CreateTexture(textureSize, defaultColor);
        foreach (TexturePolygon polygon in polygons)
        {
            AddPolygonInTexture(texture, polygon.points, polygon.color);
        }

        texture.Apply();
        
        return texture;
    }
    
    public static Texture2D CreateTexture(Vector2Int textureSize, Color defaultColor)
    {
        Texture2D texture = new Texture2D(textureSize.x, textureSize.y);
        // Every pixel is set one by one with SetPixel.
        for (int i = 0; i < textureSize.x; i++)
        {
            for (int j = 0; j < textureSize.y; j++)
            {
                texture.SetPixel(i, j, defaultColor);
            }
        }

        texture.Apply();
        return texture;
    }

    /// <summary>
    /// this will ADD a polygon to the texture, keep in mind that if you want to "remove a polygon" you have to "fill" it with a black or transparent color and this will just paint a shape in black that will prevent other shapes to be painted at that location
    /// I.E. the result : 5 white loaf of breads painted on a black background
    /// </summary>
    public static void AddPolygonInTexture(Texture2D texture, Vector2Int[] points, Color color)
    {
        // Sets pixels without calling Apply. The texture keeps the change only on the CPU side
        // until the caller applies it, as CreateTexture does.
        List<Vector2Int> pixels = GetPixelsInsidePolygon(points);
        foreach (Vector2Int pixel in pixels)
        {
            texture.SetPixel(pixel.x, pixel.y, color);
        }
    }

    public static List<Vector2Int> GetPixelsInsidePolygon(Vector2Int[] points)
    {
        List<Vector2Int> pixels = new List<Vector2Int>();
        // Min and Max throw on an empty point array, so at least one point is required.
        int minX = points.Min(point => point.x);
        int maxX = points.Max(point => point.x);
        int minY = points.Min(point => point.y);
        int maxY = points.Max(point => point.y);
        
        // The inclusive bounding box is scanned, and each integer point is tested against the
        // polygon with a 0.0001 tolerance. Cost grows with the box area, not the polygon area.
        for (int x = minX; x <= maxX; x++)
        {
            for (int y = minY; y <= maxY; y++)
            {
                if(GeometryHelper.IsPointInsidePolygon(points.ToList(), new Vector2Int(x, y), 0.0001f))
                {
                    pixels.Add(new Vector2Int(x, y));
                }
            }
        }
        return pixels;
    }
    
    public static void PaintPolygonOnTexture(Texture2D texture, Vector2Int[] polygonBorderPoints, Color colorToPaintWith)
    {
        List<Vector2Int> pixelCoords = GetPixelsInsidePolygon(polygonBorderPoints);
        // Unlike AddPolygonInTexture, this path calls Apply at the end through
        // PaintPixelsOnTexture.
        PaintPixelsOnTexture(texture, pixelCoords.ToArray(), colorToPaintWith);
    }

    public static void PaintPixelsOnTexture(Texture2D texture, Vector2Int[] pixels, Color colorToPaintWith)
    {
        foreach (Vector2Int pixel in pixels)
        {
            texture.SetPixel(pixel.x, pixel.y, colorToPaintWith);
        }
        // Applies once after all pixels are set, so a caller painting many shapes triggers one
        // upload per call.
        texture.Apply();
    }
}
