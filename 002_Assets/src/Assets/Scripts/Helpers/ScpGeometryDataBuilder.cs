/*
 * Turns a cropped normal map and height map into a flat triangulated mesh description. Each pixel
 * is first grouped by flood fill into a zone of similar normal colour. Zones are then merged by
 * height bands, the border stretches two zones share are simplified once, and each zone's polygon
 * is rebuilt from those shared pieces and triangulated into normalised vertices with heights.
 * Pixel and corner grids are built first and linked to each other; the flood fill writes each
 * pixel's zone and each corner's edge flags, and later steps read that shared state. Steps must
 * run in the order CreateGeometryDataForTextureItem calls them.
 */
using System.Collections.Generic;
using System.Linq;
using ByteCobra.Logging;
using UnityEngine;
using Unity.Mathematics;
using System;
using UnityEngine.Rendering;

public static class ScpGeometryDataBuilder
{
    /// <summary>
    /// One texel of the working grid. It links to its four neighbours and its four corner objects,
    /// and records the zone the flood fill put it in.
    /// </summary>
    public class ScpPixelData
    {
        public Vector2Int pixelPosition;
        public Color pixelColor;
        /// <summary>
        /// Null means not yet claimed. The flood fill takes only pixels whose zone is null, and
        /// MergeZones sets it back to null so its pixels can be claimed again.
        /// </summary>
        public ScpPixelZone pixelZone = null;

        public ScpPixelData[] pixelNeighbours = new ScpPixelData[4]; // Pixel neighbours : Left, Top, Right, Bottom 
        public ScpPixelCorner[] pixelCorners = new ScpPixelCorner[4]; // Pixel corners : Bottom-Left, Top-Left, Top-Right, Bottom-Right

        /// <summary>
        /// Set from the height map's red channel, then overwritten in BuildPixelDataFromTexture
        /// with the top of the next height slice, or 0 for the lowest slice.
        /// </summary>
        public float pixelHeight;

        /// <summary>
        /// Returns the side this pixel shares with the given neighbour, with its two corners taken
        /// in the BL, TL, TR, BR ring order. For the right neighbour it is TR→BR. That order lets
        /// TryApplyExpansionOnZone find the side as a from→to pair in a zone's border. A pixel that
        /// is not one of the four neighbours gives null.
        /// </summary>
        public ScpZoneEdge GetCornerEdgeTo(ScpPixelData pixelTo)
        {
            ScpPixelCorner cornerFrom, cornerTo;
            if (pixelTo == pixelNeighbours[0])
            {
                cornerFrom = pixelCorners[0];
                cornerTo = pixelCorners[1];
            }
            else if (pixelTo == pixelNeighbours[1])
            {
                cornerFrom = pixelCorners[1];
                cornerTo = pixelCorners[2];
            }
            else if (pixelTo == pixelNeighbours[2])
            {
                cornerFrom = pixelCorners[2];
                cornerTo = pixelCorners[3];
            }
            else if (pixelTo == pixelNeighbours[3])
            {
                cornerFrom = pixelCorners[3];
                cornerTo = pixelCorners[0];
            }
            else
            {
                return null;
            }

            return new ScpZoneEdge(cornerFrom, cornerTo);
        }

        public ScpPixelData(Vector2Int newPixelPosition, Color newPixelColor, float newPixelHeight)
        {
            pixelPosition = newPixelPosition;
            pixelColor = newPixelColor;
            pixelHeight = newPixelHeight;
        }
    }

    /// <summary>
    /// A grid point between pixels; corner (i,j) is the lower-left corner of pixel (i,j). Zone
    /// borders are rings of these shared objects, so edge flags set on one corner are seen by every
    /// zone that touches it.
    /// </summary>
    public class ScpPixelCorner
    {
        public Vector2Int cornerPosition;
        public ScpPixelCorner[] cornerNeighbours = new ScpPixelCorner[4]; // Corner neighbours : Left, Top, Right, Bottom
        /// <summary>
        /// Parallel to cornerNeighbours: slot k tells whether some zone border currently runs from
        /// this corner to neighbour k.
        /// </summary>
        public bool[] hasEdgeToNeighbour = new bool[4]; // Has edge to neighbour : Left, Top, Right, Bottom

        public ScpPixelData[] pixelDatas = new ScpPixelData[4]; // Pixel datas : Bottom-Left, Top-Left, Top-Right, Bottom-Right
        /// <summary>
        /// Highest quantized height of the up to four pixels around the corner, never below 0. It
        /// is set by UpdateHeight once pixel heights are final.
        /// </summary>
        public float cornerHeight;

        /// <summary>
        /// Looks the neighbour up by reference and returns the flag in the matching slot. A corner
        /// that is not a neighbour gives false.
        /// </summary>
        public bool HasEdgeToNeighbour(ScpPixelCorner neighbour)
        {
            for (int i = 0; i < cornerNeighbours.Length; i++)
            {
                if (cornerNeighbours[i] == neighbour)
                {
                    return hasEdgeToNeighbour[i];
                }
            }

            return false;
        }

        /// <summary>
        /// Number of border edges meeting here, 0 to 4. Three or more marks a point where borders
        /// of several zones meet, which FindCommonBorderSections uses to start and break sections.
        /// </summary>
        public int GetEdgesCount()
        {
            int count = 0;
            foreach (var hasEdge in hasEdgeToNeighbour)
            {
                if (hasEdge)
                {
                    count++;
                }
            }

            return count;
        }

        public void ResetEdges()
        {
            for (int i = 0; i < hasEdgeToNeighbour.Length; i++)
            {
                hasEdgeToNeighbour[i] = false;
            }
        }

        /// <summary>
        /// Sets the flag in every slot holding that neighbour; a corner that is not a neighbour
        /// changes nothing.
        /// </summary>
        public void SetEdgeToNeighbour(ScpPixelCorner neighbour, bool hasEdge)
        {
            for (int i = 0; i < cornerNeighbours.Length; i++)
            {
                if (cornerNeighbours[i] == neighbour)
                {
                    hasEdgeToNeighbour[i] = hasEdge;
                }
            }
        }

        /// <summary>
        /// Starts at 0 and keeps the largest surrounding pixel height, so missing off-grid pixels
        /// and negative heights both leave it at 0. Example: surrounding heights 0, 0.4 and 0.8
        /// plus one missing pixel give 0.8.
        /// </summary>
        public void UpdateHeight()
        {
            cornerHeight = 0;
            foreach (var pixelData in pixelDatas)
            {
                if (pixelData != null && pixelData.pixelHeight > cornerHeight)
                {
                    cornerHeight = pixelData.pixelHeight;
                }
            }
        }

        public ScpPixelCorner(Vector2Int newCornerPosition)
        {
            cornerPosition = newCornerPosition;
        }
    }

    /// <summary>
    /// The set of colours a zone has accepted, used to decide whether a further colour may join it.
    /// </summary>
    public class ScpColorRange
    {
        private List<Color> colorsInRange = new List<Color>();
        public float maxColorRange;

        /// <summary>
        /// A colour fits only if its RGBA Euclidean distance to every stored colour is at most
        /// maxColorRange, so each added colour narrows what fits; with nothing stored, anything
        /// fits. Example: with range 0.1 and (0.5,0.5,1,1) stored, (0.55,0.5,1,1) is 0.05 away and
        /// fits, while (0.7,0.5,1,1) is 0.2 away and does not.
        /// </summary>
        public bool IsColorInRange(Color color)
        {
            foreach (var colorInRange in colorsInRange)
            {
                if (Vector4.Distance(colorInRange, color) > maxColorRange)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Skips colours that AlmostEqual one already stored. This keeps the list, and the cost of
        /// IsColorInRange, from growing with every pixel of a uniform area.
        /// </summary>
        public void AddColorToRange(Color newColor)
        {
            foreach (var colorInRange in colorsInRange)
            {
                if (colorInRange.AlmostEqual(newColor))
                {
                    return;
                }
            }

            colorsInRange.Add(newColor);
        }

        public ScpColorRange(float newMaxColorRange)
        {
            colorsInRange = new List<Color>();
            maxColorRange = newMaxColorRange;
        }
    }

    /// <summary>
    /// Holds the settings for one texture's geometry generation in a single object; the constructor
    /// only copies each argument into its field.
    /// </summary>
    public class ScpTextureGeometryDataGenerationParams
    {
        public Texture2D normalMapTexture;
        public Texture2D heightMapTexture;
        public float colorDeltaRangePerZone;
        public int heightSlicesCount;
        public float simplifyTolerance;
        public int smallZoneThreshold;
        public string textureName;
        public int textureID;
        public Vector2[] texture4Corners;
        public Vector2Int downscaleTo;
        public bool shouldGenerateDebugData;

        public ScpTextureGeometryDataGenerationParams(Texture2D newNormalMapTexture,
            Texture2D newHeightMapTexture,
            float newColorDeltaRangePerZone,
            int newHeightSlicesCount,
            float newSimplifyTolerance,
            int newSmallZoneThreshold,
            string newTextureName,
            int newTextureID,
            Vector2[] newTexture4Corners,
            Vector2Int newDownscaleTo,
            bool newShouldGenerateDebugData)
        {
            normalMapTexture = newNormalMapTexture;
            heightMapTexture = newHeightMapTexture;
            colorDeltaRangePerZone = newColorDeltaRangePerZone;
            heightSlicesCount = newHeightSlicesCount;
            simplifyTolerance = newSimplifyTolerance;
            smallZoneThreshold = newSmallZoneThreshold;
            textureName = newTextureName;
            textureID = newTextureID;
            texture4Corners = newTexture4Corners;
            downscaleTo = newDownscaleTo;
            shouldGenerateDebugData = newShouldGenerateDebugData;
        }
    }

    #region Scp Pixel Zones

    /// <summary>
    /// A connected set of pixels plus its outline. borderCorners is a closed ring of corners, with
    /// the last joining back to the first, and the flood fill updates it as pixels are added.
    /// </summary>
    public class ScpPixelZone
    {
        public List<ScpPixelData> pixelDatas = new List<ScpPixelData>();
        /// <summary>
        /// For the seed pixel the ring is BL, TL, TR, BR, and TryApplyExpansionOnZone keeps it in
        /// this walking direction, so edges are looked up as ordered from→to pairs.
        /// </summary>
        public List<ScpPixelCorner> borderCorners = new List<ScpPixelCorner>();
        public ScpColorRange colorRange;
        /// <summary>
        /// Stretches of the border shared with one other zone or with the texture edge.
        /// FindCommonBorderSections rebuilds them, and each section is listed on both zones it
        /// separates.
        /// </summary>
        public List<ScpCommonBorderSection> commonBorders = new List<ScpCommonBorderSection>();

        /// <summary>
        /// Stays 0 unless MergeZonesInHeightSlice assigns the slice number; the debug height-slice
        /// texture reads it.
        /// </summary>
        public int heightSliceIndex;

        /// <summary>
        /// Counts this zone's border corners that also lie on the other border. Two zones touching
        /// only diagonally share one corner and are not counted as neighbours. Each Contains call
        /// scans the other list, so the cost grows with the product of both border lengths.
        /// </summary>
        public bool HasAtLeastTwoCommonCornersWithZone(ScpPixelZone otherZone)
        {
            int count = 0;
            foreach (var pixelCorner in borderCorners)
            {
                if (otherZone.borderCorners.Contains(pixelCorner))
                {
                    count++;
                }
            }

            return count >= 2;
        }

        public bool HasAlreadyCommonBorderWithZone(ScpPixelZone otherZone)
        {
            foreach (var commonBorder in commonBorders)
            {
                if (commonBorder.IsBetween(this, otherZone))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when a section already lies between this zone and otherZone and contains both
        /// corners anywhere in its points, not necessarily as an adjacent pair. This stops the same
        /// stretch from being created again from the neighbour's side.
        /// </summary>
        public bool HasAlreadyCommonBorderWithZone(ScpPixelZone otherZone, ScpPixelCorner corner1,
            ScpPixelCorner corner2)
        {
            foreach (var commonBorder in commonBorders)
            {
                if (commonBorder.IsTheSame(this, otherZone, corner1, corner2))
                {
                    return true;
                }
            }

            return false;
        }

        public ScpCommonBorderSection GetCommonBorderFromEdge(ScpPixelCorner corner1, ScpPixelCorner corner2)
        {
            foreach (var commonBorder in commonBorders)
            {
                if (commonBorder.ContainsEdge(corner1, corner2))
                {
                    return commonBorder;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies the ring and drops the inner points of every known section while keeping their
        /// endpoints. What remains is the uncovered part of the border plus the junctions between
        /// sections. List.Remove drops only the first matching occurrence.
        /// </summary>
        public List<ScpPixelCorner> GetBorderPointsNotInCommonBorders()
        {
            List<ScpPixelCorner> borderPoints = new List<ScpPixelCorner>(borderCorners);

            foreach (var commonBorder in commonBorders)
            {
                for (int i = 1; i < commonBorder.borderPoints.Count - 1; i++)
                {
                    borderPoints.Remove(commonBorder.borderPoints[i]);
                }
            }

            return borderPoints;
        }

        /// <summary>
        /// Finds the edge as an ordered pair in the ring, wrapping from last to first. The reversed
        /// pair is not matched, and an absent edge gives (-1, -1).
        /// </summary>
        public (int, int) GetZoneBorderEdgeIndexes(ScpPixelCorner cornerFrom, ScpPixelCorner cornerTo)
        {
            for (int i = 0; i < borderCorners.Count; i++)
            {
                if (borderCorners[i] == cornerFrom && borderCorners[(i + 1) % borderCorners.Count] == cornerTo)
                {
                    return (i, (i + 1) % borderCorners.Count);
                }
            }

            return (-1, -1);
        }

        /// <summary>
        /// Marks every ring edge, including the closing one, on both of its corners. GetEdgesCount
        /// relies on these flags later.
        /// </summary>
        public void SetBorderCornersConnexions()
        {
            for (int i = 0; i < borderCorners.Count; i++)
            {
                ScpPixelCorner cornerFrom = borderCorners[i];
                ScpPixelCorner cornerTo = borderCorners[(i + 1) % borderCorners.Count];

                cornerFrom.SetEdgeToNeighbour(cornerTo, true);
                cornerTo.SetEdgeToNeighbour(cornerFrom, true);
            }
        }

        /// <summary>
        /// Clears the same flags. They live on the shared corner objects, so an edge this zone
        /// shares with a neighbour is cleared for that neighbour too.
        /// </summary>
        public void ResetBorderconnexions()
        {
            for (int i = 0; i < borderCorners.Count; i++)
            {
                ScpPixelCorner cornerFrom = borderCorners[i];
                ScpPixelCorner cornerTo = borderCorners[(i + 1) % borderCorners.Count];

                cornerFrom.SetEdgeToNeighbour(cornerTo, false);
                cornerTo.SetEdgeToNeighbour(cornerFrom, false);
            }
        }

        public string GetZoneBorderString()
        {
            string zoneBorderString = "Borders: ";
            foreach (var pixelCorner in borderCorners)
            {
                zoneBorderString += pixelCorner.cornerPosition + " ";
            }

            return zoneBorderString;
        }

        public string GetZonePixelsString()
        {
            string zonePixelsString = "Pixels: ";
            foreach (var pixelData in pixelDatas)
            {
                zonePixelsString += pixelData.pixelPosition + " ";
            }

            return zonePixelsString;
        }

        public string GetZoneString()
        {
            return GetZonePixelsString() + " \n " + GetZoneBorderString();
        }

        public void DebugBorder(Color color, int duration)
        {
            for (int i = 0; i < borderCorners.Count; i++)
            {
                Vector3 from = new Vector3(borderCorners[i].cornerPosition.x, borderCorners[i].cornerPosition.y, 0);
                Vector3 to = new Vector3(borderCorners[(i + 1) % borderCorners.Count].cornerPosition.x,
                    borderCorners[(i + 1) % borderCorners.Count].cornerPosition.y, 0);

                Debug.DrawLine(from, to, color, duration);
            }
        }

        /// <summary>
        /// The seed colour goes into the range at once, so the first neighbour test compares
        /// against it.
        /// </summary>
        public ScpPixelZone(Color startColor, float colorMaxRange)
        {
            colorRange = new ScpColorRange(colorMaxRange);
            colorRange.AddColorToRange(startColor);
        }

        /// <summary>
        /// With range 0 and white stored, only colours at distance 0 from white fit.
        /// </summary>
        public ScpPixelZone()
        {
            colorRange = new ScpColorRange(0);
            colorRange.AddColorToRange(Color.white);
        }
    }

    public class ScpZoneEdge
    {
        public ScpPixelCorner cornerFrom, cornerTo;

        /// <summary>
        /// Scales the step to unit length by integer division and returns (zone on the left of the
        /// walk, zone on the right); either is null where the pixel is off the grid. Example: from
        /// (3,2) to (4,2) the step is (1,0), giving the zones of pixel (3,2) above and pixel (3,1)
        /// below. For the seed ring's edge BL→TL, the left side is outside and the right side is
        /// the zone. Steps not along one axis give (null, null).
        /// </summary>
        public (ScpPixelZone, ScpPixelZone) GetEdgeZones()
        {
            Vector2Int direction = cornerTo.cornerPosition - cornerFrom.cornerPosition;
            // For an axis-aligned step of any length the cast magnitude equals that length, so
            // (2,0) becomes (1,0). A zero-length edge divides by zero.
            direction /= (int)direction.magnitude;

            if (direction == new Vector2Int(1, 0)) // Right
            {
                return (cornerFrom.pixelDatas[2]?.pixelZone, cornerFrom.pixelDatas[3]?.pixelZone);
            }
            else if (direction == new Vector2Int(0, 1)) // Top
            {
                return (cornerFrom.pixelDatas[1]?.pixelZone, cornerFrom.pixelDatas[2]?.pixelZone);
            }
            else if (direction == new Vector2Int(-1, 0)) // Left
            {
                return (cornerFrom.pixelDatas[0]?.pixelZone, cornerFrom.pixelDatas[1]?.pixelZone);
            }
            else if (direction == new Vector2Int(0, -1)) // Bottom
            {
                return (cornerFrom.pixelDatas[3]?.pixelZone, cornerFrom.pixelDatas[0]?.pixelZone);
            }

            return (null, null);
        }

        public ScpZoneEdge(ScpPixelCorner newCornerFrom, ScpPixelCorner newCornerTo)
        {
            cornerFrom = newCornerFrom;
            cornerTo = newCornerTo;
        }
    }

    /// <summary>
    /// One pending flood-fill step: growing the zone from pixelFrom into its neighbour pixelTo
    /// across the shared edge cornerEdge, which was a border edge when the step was queued.
    /// </summary>
    public class ScpZoneBorderExpansion
    {
        public ScpPixelData pixelFrom, pixelTo;
        public ScpZoneEdge cornerEdge;

        /// <summary>
        /// Returns the two corners of pixelTo on the far side from pixelFrom, in ring order.
        /// Example: growing right into pixelTo gives its TR then BR, and the crossed edge TL→BL of
        /// pixelTo becomes TL, TR, BR, BL in the ring. If pixelFrom is not a neighbour, the result
        /// is (null, null).
        /// </summary>
        public (ScpPixelCorner, ScpPixelCorner) GetExpansionNewCorners()
        {
            if (pixelFrom == pixelTo.pixelNeighbours[0])
            {
                return (pixelTo.pixelCorners[2], pixelTo.pixelCorners[3]);
            }
            else if (pixelFrom == pixelTo.pixelNeighbours[1])
            {
                return (pixelTo.pixelCorners[3], pixelTo.pixelCorners[0]);
            }
            else if (pixelFrom == pixelTo.pixelNeighbours[2])
            {
                return (pixelTo.pixelCorners[0], pixelTo.pixelCorners[1]);
            }
            else if (pixelFrom == pixelTo.pixelNeighbours[3])
            {
                return (pixelTo.pixelCorners[1], pixelTo.pixelCorners[2]);
            }

            return (null, null);
        }

        public ScpZoneBorderExpansion(ScpPixelData newPixelFrom, ScpPixelData newPixelTo, ScpZoneEdge newCornerEdge)
        {
            pixelFrom = newPixelFrom;
            pixelTo = newPixelTo;
            cornerEdge = newCornerEdge;
        }
    }

    /// <summary>
    /// A run of consecutive border corners separating zone1 from zone2; a null zone means the run
    /// follows the texture edge. Points are in the order the creating zone walked them.
    /// </summary>
    public class ScpCommonBorderSection
    {
        public ScpPixelZone zone1, zone2;
        /// <summary>
        /// Consecutive points are grid neighbours as built. If the first and last points coincide,
        /// the section is a closed loop.
        /// </summary>
        public List<ScpPixelCorner> borderPoints = new List<ScpPixelCorner>();

        /// <summary>
        /// The simplified form: consecutive segments whose end corner is the next one's start. An
        /// empty list means the section is not simplified yet.
        /// </summary>
        public List<ScpEdgeSimplification> edgeSimplifications = new List<ScpEdgeSimplification>();

        public bool IsBetween(ScpPixelZone newZone1, ScpPixelZone newZone2)
        {
            return (zone1 == newZone1 && zone2 == newZone2) || (zone1 == newZone2 && zone2 == newZone1);
        }

        /// <summary>
        /// Accepts the zones in either order and both corners anywhere in the points. Each stored
        /// zone is tested separately, so a section whose zones are both one of the two given zones
        /// also matches.
        /// </summary>
        public bool IsTheSame(ScpPixelZone newZone1, ScpPixelZone newZone2, ScpPixelCorner newCorner1,
            ScpPixelCorner newCorner2)
        {
            if (zone1 != newZone1 && zone1 != newZone2)
            {
                return false;
            }

            if (zone2 != newZone1 && zone2 != newZone2)
            {
                return false;
            }

            if (!borderPoints.Contains(newCorner1) || !borderPoints.Contains(newCorner2))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares positions of consecutive pairs in either direction. The loop stops before the
        /// last point, so the closing pair of a loop is not tested.
        /// </summary>
        public bool ContainsEdge(ScpPixelCorner corner1, ScpPixelCorner corner2)
        {
            for (int i = 0; i < borderPoints.Count - 1; i++)
            {
                ScpPixelCorner from = borderPoints[i];
                ScpPixelCorner to = borderPoints[(i + 1) % borderPoints.Count];

                if ((from.cornerPosition == corner1.cornerPosition && to.cornerPosition == corner2.cornerPosition) ||
                    from.cornerPosition == corner2.cornerPosition && to.cornerPosition == corner1.cornerPosition)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A two-point section has one edge that is both first and last, so only the stored
        /// direction counts; for longer sections either direction of the first edge counts.
        /// RebuildZoneBorder uses this to tell a forward walk from a reverse one.
        /// </summary>
        public bool IsFirstEdge(ScpPixelCorner corner1, ScpPixelCorner corner2)
        {
            if (borderPoints.Count == 2)
            {
                return borderPoints[0].cornerPosition == corner1.cornerPosition &&
                       borderPoints[1].cornerPosition == corner2.cornerPosition;
            }

            return (borderPoints[0].cornerPosition == corner1.cornerPosition &&
                    borderPoints[1].cornerPosition == corner2.cornerPosition) ||
                   (borderPoints[0].cornerPosition == corner2.cornerPosition &&
                    borderPoints[1].cornerPosition == corner1.cornerPosition);
        }

        /// <summary>
        /// Reports which of the two corners comes first; it also returns false when neither is
        /// present.
        /// </summary>
        public bool IsCornerBeforeOther(ScpPixelCorner pixelCorner1, ScpPixelCorner pixelCorner2)
        {
            for (int i = 0; i < borderPoints.Count; i++)
            {
                if (borderPoints[i] == pixelCorner1)
                {
                    return true;
                }

                if (borderPoints[i] == pixelCorner2)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the first and last positions match; the list must not be empty.
        /// </summary>
        public bool IsClosedLoop()
        {
            return borderPoints[0].cornerPosition == borderPoints[^1].cornerPosition;
        }

        /// <summary>
        /// When the segment start points do not form a clockwise polygon, reverses the order of the
        /// segments, but not the points inside them.
        /// </summary>
        public void ReorderSimplificationsToBeClockwise()
        {
            List<Vector2> simplificationStarts = new List<Vector2>();
            foreach (var simplification in edgeSimplifications)
            {
                simplificationStarts.Add(simplification.edgePoints[0].cornerPosition);
            }

            if (!GeometryHelper.IsPolygonClockwise(simplificationStarts))
            {
                edgeSimplifications.Reverse();
            }
        }

        public string GetCommonBorderString()
        {
            string commonBorderString = "Zone1: " + zone1?.GetZonePixelsString() + " \n Zone2: " +
                                        zone2?.GetZonePixelsString() + " \n BorderPoints: ";
            foreach (var borderPoint in borderPoints)
            {
                commonBorderString += borderPoint.cornerPosition + " ";
            }

            return commonBorderString;
        }

        public ScpCommonBorderSection()
        {
            zone1 = null;
            zone2 = null;
            borderPoints = new List<ScpPixelCorner>();
        }

        /// <summary>
        /// Registers the section on each non-null zone, once if both zones are the same. Because of
        /// this, FindCommonBorderSections clears the zone lists before building so no stale
        /// sections remain.
        /// </summary>
        public ScpCommonBorderSection(ScpPixelZone newZone1, ScpPixelZone newZone2, List<ScpPixelCorner> newBorderPoints)
        {
            zone1 = newZone1;
            zone2 = newZone2;
            borderPoints = newBorderPoints;

            if (zone1 != null)
                zone1.commonBorders.Add(this);
            if (zone2 != null && zone2 != zone1)
                zone2.commonBorders.Add(this);
        }

        /// <summary>
        /// Draws the open polyline; the loop stops before the last point, so no closing line is
        /// drawn.
        /// </summary>
        public void DebugBorder(Color color, float duration)
        {
            for (int i = 0; i < borderPoints.Count - 1; i++)
            {
                Vector3 from = new Vector3(borderPoints[i].cornerPosition.x, borderPoints[i].cornerPosition.y, 0);
                Vector3 to = new Vector3(borderPoints[(i + 1) % borderPoints.Count].cornerPosition.x,
                    borderPoints[(i + 1) % borderPoints.Count].cornerPosition.y, 0);

                Debug.DrawLine(from, to, color, duration);
            }
        }
    }

    /// <summary>
    /// One straight piece of a simplified border. edgePoints keeps every original corner the piece
    /// replaces, while only its first and last points end up in the mesh.
    /// </summary>
    public class ScpEdgeSimplification
    {
        public List<ScpPixelCorner> edgePoints = new List<ScpPixelCorner>();

        /// <summary>
        /// With fewer than two points, any next point counts as aligned. Otherwise the step to the
        /// new point must equal the previous step exactly; border steps are unit grid steps, so
        /// this means continuing in the same direction.
        /// </summary>
        public bool IsCornerPointAlignedWithLast(ScpPixelCorner nextCorner)
        {
            if (edgePoints.Count <= 1)
            {
                return true;
            }

            ScpPixelCorner lastPoint = edgePoints[^2];
            ScpPixelCorner cornerPoint = edgePoints[^1];
            Vector2Int directionToLast = cornerPoint.cornerPosition - lastPoint.cornerPosition;
            Vector2Int directionToNext = nextCorner.cornerPosition - cornerPoint.cornerPosition;

            return directionToLast == directionToNext;
        }

        /// <summary>
        /// Skips the other piece's first point because it is expected to equal this piece's last
        /// point.
        /// </summary>
        public void MergeWith(ScpEdgeSimplification otherEdgeSimplification)
        {
            for (int i = 1; i < otherEdgeSimplification.edgePoints.Count; i++)
            {
                edgePoints.Add(otherEdgeSimplification.edgePoints[i]);
            }
        }

        /// <summary>
        /// Tests only the straight chords from first to last point of each piece, which are the
        /// lines the mesh will use.
        /// </summary>
        public bool IntersectsWith(ScpEdgeSimplification otherEdgeSimplification)
        {
            Vector2 otherStartPoint = otherEdgeSimplification.edgePoints[0].cornerPosition;
            Vector2 otherEndPoint = otherEdgeSimplification.edgePoints[^1].cornerPosition;

            Vector2 startPoint = edgePoints[0].cornerPosition;
            Vector2 endPoint = edgePoints[^1].cornerPosition;

            if (GeometryHelper.DiagonalIntersectWithPolygonEdge(startPoint, endPoint, otherStartPoint, otherEndPoint))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Against a section that is already simplified, tests this chord against each of its
        /// chords. Against one not yet simplified, tests the chord against its full list of corner
        /// positions.
        /// </summary>
        public bool IntersectWith(ScpCommonBorderSection commonBorderSection)
        {
            if (commonBorderSection.edgeSimplifications.Count > 0)
            {
                foreach (var commonBorderSectionEdgeSimplification in commonBorderSection.edgeSimplifications)
                {
                    if (IntersectsWith(commonBorderSectionEdgeSimplification))
                    {
                        return true;
                    }
                }

                return false;
            }

            List<Vector2> commonBorderSectionPoints = new List<Vector2>();
            foreach (ScpPixelCorner pixelCorner in commonBorderSection.borderPoints)
            {
                commonBorderSectionPoints.Add(pixelCorner.cornerPosition);
            }


            Vector2 startPoint = edgePoints[0].cornerPosition;
            Vector2 endPoint = edgePoints[^1].cornerPosition;

            if (GeometryHelper.IsSegmentCuttingPolygon(commonBorderSectionPoints, startPoint, endPoint))
            {
                return true;
            }

            return false;
        }

        public string GetEdgeString()
        {
            string edgeString = "Edge: ";
            foreach (var edgePoint in edgePoints)
            {
                edgeString += edgePoint.cornerPosition + " ";
            }

            return edgeString;
        }

        /// <summary>
        /// Cuts at Count/2, and both halves share the middle point. Example: five points 0..4 keep
        /// 0, 1, 2 here and return 2, 3, 4. Fewer than two points give null.
        /// </summary>
        public ScpEdgeSimplification SplitEdge()
        {
            if (edgePoints.Count < 2)
            {
                return null;
            }

            int splitIndex = edgePoints.Count / 2;
            List<ScpPixelCorner> secondHalfPoints = new List<ScpPixelCorner>();
            for (int i = splitIndex; i < edgePoints.Count; i++)
            {
                secondHalfPoints.Add(edgePoints[i]);
            }

            // The second half was copied above before this removal, so the shared point survives
            // in both halves.
            edgePoints.RemoveRange(splitIndex + 1, edgePoints.Count - splitIndex - 1);

            return new ScpEdgeSimplification(secondHalfPoints);
        }

        public ScpEdgeSimplification()
        {
            edgePoints = new List<ScpPixelCorner>();
        }

        public ScpEdgeSimplification(List<ScpPixelCorner> newEdgePoints)
        {
            edgePoints = newEdgePoints;
        }

        public void DebugBorder(Color color, float duration)
        {
            Vector3 from = new Vector3(edgePoints[0].cornerPosition.x, edgePoints[0].cornerPosition.y, 0);
            Vector3 to = new Vector3(edgePoints[^1].cornerPosition.x, edgePoints[^1].cornerPosition.y, 0);

            Debug.DrawLine(from, to, color, duration);
        }
    }

    /// <summary>
    /// A zone outline as plain positions for triangulation. verticesHeights holds the matching
    /// corner height at the same index.
    /// </summary>
    public class ScpZoneBorder
    {
        public List<Vector2Int> borderPoints = new List<Vector2Int>();
        public List<float> verticesHeights = new List<float>();

        public string GetZoneBorderString()
        {
            string zoneBorderString = "";
            foreach (var pixelCorner in borderPoints)
            {
                zoneBorderString += pixelCorner + " ";
            }

            return zoneBorderString;
        }

        public void DebugBorders(Color color, float duration)
        {
            DebugBorders(color, duration, Vector3.zero);
        }

        public void DebugBorders(Color color, float duration, Vector3 offset)
        {
            for (int i = 0; i < borderPoints.Count; i++)
            {
                Vector2Int from = borderPoints[i];
                Vector2Int to = borderPoints[(i + 1) % borderPoints.Count];

                Vector3 fromPosition = new Vector3(from.x, from.y, 0);
                Vector3 toPosition = new Vector3(to.x, to.y, 0);

                Debug.DrawLine(fromPosition + offset, toPosition + offset, color, duration);
            }
        }
    }

    #endregion

    /// <summary>
    /// Creates one pixel object per texel of the normal map, reading the height map at the same
    /// coordinates. It then links the four neighbours, with null past the edge, and snaps each
    /// height to a slice. The height map must be at least as large as the normal map.
    /// </summary>
    public static ScpPixelData[,] BuildPixelDataFromTexture(Texture2D normalMapTexture, Texture2D heightMapTexture,
        int heightSlicesCount = 2)
    {
        Vector2Int textrureSize = new Vector2Int(normalMapTexture.width, normalMapTexture.height);
        ScpPixelData[,] pixelDatas = new ScpPixelData[textrureSize.x, textrureSize.y];
        float maxHeight = 0;

        for (int i = 0; i < textrureSize.x; i++)
        {
            for (int j = 0; j < textrureSize.y; j++)
            {
                Color pixelColor = normalMapTexture.GetPixel(i, j);
                // Height comes from the red channel only.
                float pixelHeight = heightMapTexture.GetPixel(i, j).r;
                Color heightColor = pixelColor;
                pixelDatas[i, j] = new ScpPixelData(new Vector2Int(i, j), heightColor, pixelHeight);

                if (pixelHeight > maxHeight)
                {
                    maxHeight = pixelHeight;
                }
            }
        }

        for (int i = 0; i < pixelDatas.GetLength(0); i++)
        {
            for (int j = 0; j < pixelDatas.GetLength(1); j++)
            {
                ScpPixelData pixelData = pixelDatas[i, j];

                pixelData.pixelNeighbours[0] = i > 0 ? pixelDatas[i - 1, j] : null;
                pixelData.pixelNeighbours[1] = j < textrureSize.y - 1 ? pixelDatas[i, j + 1] : null;
                pixelData.pixelNeighbours[2] = i < textrureSize.x - 1 ? pixelDatas[i + 1, j] : null;
                pixelData.pixelNeighbours[3] = j > 0 ? pixelDatas[i, j - 1] : null;
            }
        }


        // Slices split 0..maxHeight evenly. Slice 0 maps to 0; every other slice maps to the top
        // of the slice above it. Example: maxHeight 0.8 and 2 slices give a distance of 0.4, so
        // heights 0.3, 0.5 and 0.8 become 0, 0.8 and 1.2.
        float heightSliceDistance = maxHeight / heightSlicesCount;
        foreach (var pixelData in pixelDatas)
        {
            int heightSliceIndex = Mathf.FloorToInt(pixelData.pixelHeight / heightSliceDistance);
            if (heightSliceIndex == 0)
            {
                pixelData.pixelHeight = 0;
            }
            else
            {
                pixelData.pixelHeight = heightSliceDistance * (heightSliceIndex +1);
            }
        }

        return pixelDatas;
    }

    /// <summary>
    /// Builds a (w+1)×(h+1) corner grid, links each corner to its four neighbours and to the up to
    /// four pixels around it, takes corner heights from those pixels, and gives each pixel its four
    /// corners. Example: 2×2 pixels give 3×3 corners, and only corner (1,1) touches all four
    /// pixels. Pixel heights must already be final because UpdateHeight reads them here.
    /// </summary>
    public static ScpPixelCorner[,] BuildCornerDataFromPixelData(ScpPixelData[,] pixelData)
    {
        ScpPixelCorner[,] cornerDatas = new ScpPixelCorner[pixelData.GetLength(0) + 1, pixelData.GetLength(1) + 1];

        for (int i = 0; i < cornerDatas.GetLength(0); i++)
        {
            for (int j = 0; j < cornerDatas.GetLength(1); j++)
            {
                cornerDatas[i, j] = new ScpPixelCorner(new Vector2Int(i, j));
            }
        }

        for (int i = 0; i < cornerDatas.GetLength(0); i++)
        {
            for (int j = 0; j < cornerDatas.GetLength(1); j++)
            {
                ScpPixelCorner pixelCorner = cornerDatas[i, j];

                pixelCorner.cornerNeighbours[0] = i > 0 ? cornerDatas[i - 1, j] : null;
                pixelCorner.cornerNeighbours[1] = j < cornerDatas.GetLength(1) - 1 ? cornerDatas[i, j + 1] : null;
                pixelCorner.cornerNeighbours[2] = i < cornerDatas.GetLength(0) - 1 ? cornerDatas[i + 1, j] : null;
                pixelCorner.cornerNeighbours[3] = j > 0 ? cornerDatas[i, j - 1] : null;

                // Corner (i,j) sits at the lower-left of pixel (i,j), so its BL pixel is
                // (i-1,j-1), TL is (i-1,j), TR is (i,j) and BR is (i,j-1). Off-grid slots stay
                // null.
                pixelCorner.pixelDatas[0] = i > 0 && j > 0 ? pixelData[i - 1, j - 1] : null;
                pixelCorner.pixelDatas[1] = i > 0 && j < pixelData.GetLength(1) ? pixelData[i - 1, j] : null;
                pixelCorner.pixelDatas[2] = i < pixelData.GetLength(0) && j < pixelData.GetLength(1)
                    ? pixelData[i, j]
                    : null;
                pixelCorner.pixelDatas[3] = i < pixelData.GetLength(0) && j > 0 ? pixelData[i, j - 1] : null;

                pixelCorner.UpdateHeight();
            }
        }

        // set pixel datas corners
        for (int i = 0; i < pixelData.GetLength(0); i++)
        {
            for (int j = 0; j < pixelData.GetLength(1); j++)
            {
                ScpPixelData pixel = pixelData[i, j];

                // The same convention seen from the pixel: corners (i,j), (i,j+1), (i+1,j+1) and
                // (i+1,j) form its ring BL, TL, TR, BR.
                pixel.pixelCorners[0] = cornerDatas[i, j];
                pixel.pixelCorners[1] = cornerDatas[i, j + 1];
                pixel.pixelCorners[2] = cornerDatas[i + 1, j + 1];
                pixel.pixelCorners[3] = cornerDatas[i + 1, j];
            }
        }

        return cornerDatas;
    }

    /// <summary>
    /// Entry point for one sub-texture. It crops both maps to texture4Corners and optionally
    /// downscales and unpacks them. It then runs zone building, height merging, border
    /// simplification, outline rebuild and triangulation in that order. Debug textures are attached
    /// only when shouldGenerateDebugData is set.
    /// </summary>
    public static ScpTextureGeometryData CreateGeometryDataForTextureItem(Texture2D normalMapTexture,
        Texture2D heightMapTexture,
        ScpGeometryDataParams geometryDataParams,
        string textureName,
        int textureID,
        Vector2[] texture4Corners,
        bool isNormalPacked,
        bool shouldGenerateDebugData = false)
    {
        // texture4Corners are UV fractions, with index 0 and 2 used as the low and high corners.
        // Example: a 1024-wide map with x from 0.25 to 0.75 gives 512 pixels.
        Vector2Int textureSizePx = new Vector2Int(
            (int)((normalMapTexture.width * (texture4Corners[2].x - texture4Corners[0].x))),
            (int)((normalMapTexture.height * (texture4Corners[2].y - texture4Corners[0].y)))
        );

        var downscaleSize = geometryDataParams.GetDownscaleTextureTo();
        // Downscaling applies only when a non-zero target is smaller than the crop on both axes.
        // Otherwise downscaleSize is zeroed, which later steps read as no downscaling.
        if (downscaleSize != new Vector2Int(0, 0) && downscaleSize.x < textureSizePx.x && downscaleSize.y < textureSizePx.y)
        {
            textureSizePx = downscaleSize;
        }
        else
        {
            downscaleSize = new Vector2Int(0, 0);
        }

        normalMapTexture = Texturer.CropTexture(normalMapTexture, texture4Corners);
        heightMapTexture = Texturer.CropTexture(heightMapTexture, texture4Corners);

        if (downscaleSize != new Vector2Int(0, 0))
        {
            normalMapTexture = Texturer.DownscaleTexture(normalMapTexture, downscaleSize);
            heightMapTexture = Texturer.DownscaleTexture(heightMapTexture, downscaleSize);
        }

        if (isNormalPacked)
        {
            normalMapTexture = Texturer.UnpackNormalMap(normalMapTexture);
        }

        heightMapTexture = Texturer.ResetHeightMapFloorToZero(heightMapTexture);

        List<ScpPixelZone> pixelZones = null;
        ScpTextureGeometryData geometryData = null;
        string debugErrorString = "";
        
        // Compute zones
        var pixelDatas = BuildPixelDataFromTexture(normalMapTexture, heightMapTexture, geometryDataParams.GetHeightSlicesCount());

        var pixelCorners = BuildCornerDataFromPixelData(pixelDatas);

        // Every pixel gets exactly one zone from this call; these zones are colour groups before
        // any height merging.
        pixelZones = GetAllPixelZonesBorders(pixelDatas,
            pixelCorners,
            geometryDataParams.GetColorDeltaRangePerZone(),
            false);

        // Finds sections on the raw colour zones. The call on the merged zones below clears their
        // lists and builds them again.
        FindCommonBorderSections(pixelZones, false);

        var simplifiedPixelZones = SimplifyZonesWithHeightSlices(pixelZones,
            geometryDataParams.GetHeightSlicesCount(),
            geometryDataParams.GetSmallZoneThreshold(),
            textureSizePx);
        FindCommonBorderSections(simplifiedPixelZones);

        float resolutionWidth = downscaleSize.x == 0 ? textureSizePx.x : downscaleSize.x;
        // The tolerance is a percentage of the working width. Example: width 512 and a setting of
        // 2 give 10.24 pixels. Both branches yield textureSizePx.x, since textureSizePx was set to
        // downscaleSize when downscaling.
        float simplifyTolerance = resolutionWidth * geometryDataParams.GetSimplifyTolerance() / 100.0f;
        SimplifyCommonBordersOn(simplifiedPixelZones, simplifyTolerance); 

        List<ScpZoneBorder> zoneBorders = RebuildZonesBorders(simplifiedPixelZones);
        geometryData = BuildGeometryDataFromZones(zoneBorders,
            textureSizePx,
            textureName,
            textureID,
            geometryDataParams.GetElementID(),
            true);
        
        // Generate debug data
        if (shouldGenerateDebugData)
        {
            if (geometryData == null)
            {
                geometryData = new ScpTextureGeometryData(-1,
                    textureName + "_Geometry",
                    textureID,
                    new Vector2[0],
                    new float[0],
                    new int[0],
                    geometryDataParams.GetElementID(),
                    new List<int>(), "");
            }

            GenerateDebugDataForGeometryData(normalMapTexture, heightMapTexture, geometryData, pixelZones, simplifiedPixelZones, textureSizePx, texture4Corners, debugErrorString);
        }

        return geometryData;
    }

    /// <summary>
    /// Concatenates every zone outline into one vertex list and one triangle list. Vertices on
    /// shared borders are repeated once per zone rather than shared.
    /// </summary>
    private static ScpTextureGeometryData BuildGeometryDataFromZones(List<ScpZoneBorder> zoneBorders,
        Vector2Int subTexturePixelCount, string textureName, int textureID, int geometryDataParamsID,
        bool shouldDebug = false)
    {
        List<Vector2> vertices = new List<Vector2>();
        List<float> heights = new List<float>();   
        List<int> triangles = new List<int>();
        var pointOffset = 0;
        foreach (var zoneBorder in zoneBorders)
        {
            if (shouldDebug)
            {
                var zoneBorderString = "zone border points: \n";
                foreach (var zoneBorderPoint in zoneBorder.borderPoints)
                {
                    zoneBorderString += zoneBorderPoint.x + ", " + zoneBorderPoint.y + "\n";
                }
                Log.Debug(zoneBorderString);
            }
            // Indices from Triangulate refer to this zone's own points. A count that is not a
            // multiple of 3 makes the whole zone be skipped with a warning; pointOffset is then
            // unchanged, so later zones still index correctly.
            List<int> zoneTriangles = GeometryHelper.Triangulate(zoneBorder.borderPoints);
            if (zoneTriangles.Count % 3 != 0)
            {
                var errorString = "Vertices: ";
                for (var i = 0; i < zoneBorder.borderPoints.Count; i++)
                {
                    var vertex = new Vector3(zoneBorder.borderPoints[i].x, zoneBorder.borderPoints[i].y, 0);
                    var vertex2 = new Vector3(zoneBorder.borderPoints[(i + 1) % zoneBorder.borderPoints.Count].x,
                        zoneBorder.borderPoints[(i + 1) % zoneBorder.borderPoints.Count].y, 0);
                    if (shouldDebug)
                    {
                        Debug.DrawLine(vertex, vertex2, Color.red, 10);
                    }

                    errorString += vertex.x + ", " + vertex.y + "\n";
                    
                }
                Log.Warning(
                    "ScpGeometryDataBuilder:BuildGeometryDataFromZones: zone triangles count is not a multiple of 3: " +
                    zoneTriangles.Count + "\n" + errorString);
                continue;
            }

            foreach (var vertex in zoneBorder.borderPoints)
            {
                // Corner positions run from 0 to size, so dividing by the pixel count maps them
                // into 0..1, and the clamp holds them there.
                Vector2 vertexNormalized = new Vector2(
                    Mathf.Clamp((float)vertex.x / subTexturePixelCount.x, 0f, 1f),
                    Mathf.Clamp((float)vertex.y / subTexturePixelCount.y, 0f, 1f)
                );
                vertices.Add(vertexNormalized);
            }

            for (int i = 0; i < zoneBorder.borderPoints.Count; i++)
            {
                var height = zoneBorder.verticesHeights[i];
                var point = vertices[pointOffset + i];
                // Points within DEFAULT_EPSILON of any side of the unit square get height 0, so
                // the mesh rim sits at the floor whatever the corner height was.
                if (point.x.AlmostEqual(0, UnityExtensions.DEFAULT_EPSILON) || point.x.AlmostEqual(1, UnityExtensions.DEFAULT_EPSILON) ||
                    point.y.AlmostEqual(0, UnityExtensions.DEFAULT_EPSILON) || point.y.AlmostEqual(1, UnityExtensions.DEFAULT_EPSILON))
                {
                    height = 0f;
                }
                heights.Add(height);
            }

            List<int> zoneTrianglesWithOffset = new List<int>();
            foreach (int vertexIndex in zoneTriangles)
            {
                // Shifting by pointOffset makes the indices refer to the combined list. Example:
                // after a first zone of 5 points, index 0 of the second zone becomes 5.
                zoneTrianglesWithOffset.Add(vertexIndex + pointOffset);
                triangles.Add(vertexIndex + pointOffset);
            }

            pointOffset += zoneBorder.borderPoints.Count;
        }

        var geometryData = new ScpTextureGeometryData(
            -1,
            textureName + "_Geometry",
            textureID,
            vertices.ToArray(),
            heights.ToArray(),
            triangles.ToArray(),
            geometryDataParamsID,
            new List<int>(), "");
        if (shouldDebug)
        {
            geometryData.DebugTriangulation(10f);
        }

        return geometryData;
    }

    /// <summary>
    /// Builds the debug images from the working maps and both zone lists, then stores them and the
    /// error string on geometryData, which must not be null.
    /// </summary>
    private static void GenerateDebugDataForGeometryData(Texture2D subNormalTexture,
        Texture2D subHeightMapTexture, 
        ScpTextureGeometryData geometryData,
        List<ScpPixelZone> pixelZones,
        List<ScpPixelZone> simplifiedPixelZones,
        Vector2Int subTexturePixelCount,
        Vector2[] subTextureCorners,
        string errorString)
    {
        var subHeightColorTexture = Texturer.CreateContrastedHeightMap(subHeightMapTexture);
        var subZoneMapTexture = GetZoneMapTexture(pixelZones, subTexturePixelCount);
        var subSimplifiedZoneMapTexture =
            GetZoneMapTexture(simplifiedPixelZones, subTexturePixelCount);
        var heightSlicesTexture = GetHeightSlicesTexture(simplifiedPixelZones, subTexturePixelCount);
        var geometryMapTexture =
            GetGeometryMapTexture(geometryData, subSimplifiedZoneMapTexture, subTexturePixelCount);

        geometryData.SetNormalMapTexture(subNormalTexture);
        geometryData.SetHeightMapTexture(subHeightColorTexture);
        geometryData.SetZoneMapTexture(subZoneMapTexture);
        geometryData.SetSimplifiedZoneMapTexture(subSimplifiedZoneMapTexture);
        geometryData.SetHeightSlicesTexture(heightSlicesTexture);
        geometryData.SetGeometryMapTexture(geometryMapTexture);
        geometryData.SetErrorString(errorString);
    }

    private static Texture2D CreateNormalAngleTexture(Texture2D normalTexture, Vector2Int subTexturePixelCount,
        Vector2[] subTextureCorners)
    {
        Texture2D calculatedNormalTexture = new Texture2D(subTexturePixelCount.x, subTexturePixelCount.y);

        for (int i = 0; i < subTexturePixelCount.x; i++)
        {
            for (int j = 0; j < subTexturePixelCount.y; j++)
            {
                Color pixelColor = ConvertNormalColorToAngleToVerticalColor(normalTexture.GetPixel(i, j));
                calculatedNormalTexture.SetPixel(i, j, pixelColor);
            }
        }

        calculatedNormalTexture.Apply();

        return calculatedNormalTexture;
    }

    /// <summary>
    /// Decodes r and g from 0..1 to -1..1, keeps b as it is, and maps the angle from +Z into green
    /// as (angle/90 + 1)/2. Because b is never negative the angle is at most 90°, so green runs
    /// from 0.5 (flat) to 1 (sideways). Example: (0.5,0.5,1) is flat and gives 0.5, and a 45° tilt
    /// gives 0.75.
    /// </summary>
    private static Color ConvertNormalColorToAngleToVerticalColor(Color normalPixelColor)
    {
        float r = (normalPixelColor.r - 0.5f) * 2;
        float g = (normalPixelColor.g - 0.5f) * 2;
        float b = normalPixelColor.b;

        Vector3 pixelNormal = new Vector3(r, g, b).normalized;

        Vector3 noramlUp = Vector3.forward;

        float angleRatioToVertical = (Vector3.Angle(pixelNormal, noramlUp) / 90 + 1) / 2;

        return new Color(0, angleRatioToVertical, 0);
    }

    /// <summary>
    /// Paints each zone in its own colour from a sequence as long as the zone count; no zones gives
    /// the all-red error image. Pixels no zone lists keep the new texture's default colour.
    /// </summary>
    private static Texture2D GetZoneMapTexture(List<ScpPixelZone> pixelZones, Vector2Int subTexturePixelCount)
    {
        if (pixelZones == null || pixelZones.Count == 0)
        {
            return GetErrorTexture(subTexturePixelCount);
        }

        Texture2D zoneTexture = new Texture2D(subTexturePixelCount.x, subTexturePixelCount.y);
        var randomColorSequence = UnityExtensions.GetRandomColorSequence(pixelZones.Count);

        for (int i = 0; i < pixelZones.Count; i++)
        {
            var pixelZone = pixelZones[i];
            var color = randomColorSequence[i];

            foreach (var pixelPosition in pixelZone.pixelDatas)
            {
                zoneTexture.SetPixel(pixelPosition.pixelPosition.x, pixelPosition.pixelPosition.y, color);
            }
        }

        zoneTexture.Apply();

        return zoneTexture;
    }

    private static Texture2D GetHeightSlicesTexture(List<ScpPixelZone> simplifiedPixelZones, Vector2Int subTexturePixelCount)
    {
        if (simplifiedPixelZones == null || simplifiedPixelZones.Count == 0)
        {
            return GetErrorTexture(subTexturePixelCount);
        }
        
        // The sequence needs one colour per slice index up to the highest, hence max + 1. Zones
        // that never received a slice use index 0.
        int maxHeightSlice = simplifiedPixelZones.Max(zone => zone.heightSliceIndex) + 1;

        Texture2D heightSlicesTexture = new Texture2D(subTexturePixelCount.x, subTexturePixelCount.y);
        var randomColorSequence = UnityExtensions.GetRandomColorSequence(maxHeightSlice);

        foreach (var pixelZone in simplifiedPixelZones)
        {
            var color = randomColorSequence[pixelZone.heightSliceIndex];

            foreach (var pixelPosition in pixelZone.pixelDatas)
            {
                heightSlicesTexture.SetPixel(pixelPosition.pixelPosition.x, pixelPosition.pixelPosition.y, color);
            }
        }

        heightSlicesTexture.Apply();

        return heightSlicesTexture;
    }

    /// <summary>
    /// Starts from the simplified zone map and marks each vertex as one black pixel at its UV times
    /// the size.
    /// </summary>
    private static Texture2D GetGeometryMapTexture(ScpTextureGeometryData geometryData, Texture2D zoneMapTexture,
        Vector2Int subTexturePixelCount)
    {
        if (geometryData == null || geometryData.GetVerticesUVs().Length == 0)
        {
            return GetErrorTexture(subTexturePixelCount);
        }

        Texture2D geometryTexture = new Texture2D(subTexturePixelCount.x, subTexturePixelCount.y);
        geometryTexture.SetPixels(zoneMapTexture.GetPixels());

        foreach (var vertex in geometryData.GetVerticesUVs())
        {
            int x = (int)(vertex.x * subTexturePixelCount.x);
            int y = (int)(vertex.y * subTexturePixelCount.y);
            geometryTexture.SetPixel(x, y, Color.black);
        }

        geometryTexture.Apply();

        return geometryTexture;
    }

    private static Texture2D GetErrorTexture(Vector2Int textureSize)
    {
        Texture2D errorTexture = new Texture2D(textureSize.x, textureSize.y);
        for (int i = 0; i < textureSize.x; i++)
        {
            for (int j = 0; j < textureSize.y; j++)
            {
                errorTexture.SetPixel(i, j, Color.red);
            }
        }

        errorTexture.Apply();

        return errorTexture;
    }

    /// <summary>
    /// Convenience overload; it quantizes heights with the default of two slices.
    /// </summary>
    public static List<ScpPixelZone> GetAllPixelZonesBorders(Texture2D normalMapTexture, Texture2D heightMapTexture,
        float colorDeltaRangePerZone, bool shouldDebug = false)
    {
        var pixelDatas = BuildPixelDataFromTexture(normalMapTexture, heightMapTexture);
        var pixelCorners = BuildCornerDataFromPixelData(pixelDatas);

        return GetAllPixelZonesBorders(pixelDatas, pixelCorners, colorDeltaRangePerZone, shouldDebug);
    }

    /// <summary>
    /// Scans row by row from y = 0, and each pixel not yet claimed seeds a new zone that its flood
    /// fill grows. Every pixel therefore ends in exactly one zone, and zones appear in the order
    /// their first pixel is scanned.
    /// </summary>
    public static List<ScpPixelZone> GetAllPixelZonesBorders(ScpPixelData[,] pixelDatas,
        ScpPixelCorner[,] pixelCorners, float colorDeltaRangePerZone, bool shouldDebug = false)
    {
        List<ScpPixelZone> pixelZones = new List<ScpPixelZone>();

        Vector2Int textureSize = new Vector2Int(pixelDatas.GetLength(0), pixelDatas.GetLength(1));

        for (int j = 0; j < pixelDatas.GetLength(1); j++)
        {
            for (int i = 0; i < pixelDatas.GetLength(0); i++)
            {
                var pixelData = pixelDatas[i, j];

                if (pixelData.pixelZone != null)
                {
                    continue;
                }

                var pixelZoneBorder = GetPixelZoneBorder(pixelData, colorDeltaRangePerZone, textureSize);
                pixelZones.Add(pixelZoneBorder);

                if (shouldDebug)
                {
                    Color zoneColor = UnityExtensions.GetRandomColorSequence(1)[0];
                    pixelZoneBorder.DebugBorder(zoneColor, 100);
                }
            }
        }

        return pixelZones;
    }

    /// <summary>
    /// Grows a zone breadth-first from startPixel. Each accepted pixel queues steps to its
    /// unclaimed, in-range neighbours, and each step is checked again when dequeued because the
    /// zone and its colour range may have changed meanwhile. Which pixels join depends on this
    /// order, since every accepted colour narrows the range.
    /// </summary>
    public static ScpPixelZone GetPixelZoneBorder(ScpPixelData startPixel, float colorDeltaRangePerZone,
        Vector2Int subTexturePixelCount)
    {
        Queue<ScpZoneBorderExpansion> zoneBorderExpansions = new Queue<ScpZoneBorderExpansion>();

        ScpPixelZone newPixelZone = CreateFirstZone(colorDeltaRangePerZone, startPixel);

        foreach (var zoneBorderExpansion in
                 GetZoneBorderExpansionsFromPixel(newPixelZone.pixelDatas[0], newPixelZone.colorRange))
        {
            zoneBorderExpansions.Enqueue(zoneBorderExpansion);
        }

        // Limits growth: more than width×height×10 steps throws. Example: a 64×64 working size
        // allows 40960 steps.
        int maxIterations = subTexturePixelCount.x * subTexturePixelCount.y * 10;
        int iterations = 0;

        while (zoneBorderExpansions.Count > 0)
        {
            iterations++;
            if (iterations > maxIterations)
            {
                throw new Exception("ScpGeometryDataBuilder:GetPixelZoneBorder: max iterations reached");
            }

            ScpZoneBorderExpansion zoneBorderExpansion = zoneBorderExpansions.Dequeue();
            if (TryApplyExpansionOnZone(newPixelZone, zoneBorderExpansion))
            {
                foreach (var nextZoneBorderExpansion in GetZoneBorderExpansionsFromPixel(zoneBorderExpansion.pixelTo,
                             newPixelZone.colorRange))
                {
                    zoneBorderExpansions.Enqueue(nextZoneBorderExpansion);
                }
            }
        }

        // Flags are set only once the ring is final. The corners are shared, so this adds to flags
        // other zones have already set.
        newPixelZone.SetBorderCornersConnexions();

        return newPixelZone;
    }

    /// <summary>
    /// Adds pixelTo to the zone and splices its far corners into the ring in place of the crossed
    /// edge. Returns false without changing anything if the pixel is already claimed or its colour
    /// no longer fits. It expects cornerEdge to still be a from→to edge of the ring.
    /// </summary>
    private static bool TryApplyExpansionOnZone(ScpPixelZone pixelZone, ScpZoneBorderExpansion expansion)
    {
        if (expansion.pixelTo.pixelZone != null)
        {
            return false;
        }

        if (!pixelZone.colorRange.IsColorInRange(expansion.pixelTo.pixelColor))
        {
            return false;
        }

        // Ownership is set before the ring update, so later queued steps into this pixel are
        // rejected.
        expansion.pixelTo.pixelZone = pixelZone;
        pixelZone.pixelDatas.Add(expansion.pixelTo);
        pixelZone.colorRange.AddColorToRange(expansion.pixelTo.pixelColor);

        (var newCornerFrom, var newCornerTo) = expansion.GetExpansionNewCorners();

        //Update zone borders corners
        // for each new corner, if the corner is already in the zone, remove all edge from the border
        // if the corner is not in the zone, add it to the border at the right position

        (var previousCornerIndex, var nextCornerIndex) =
            pixelZone.GetZoneBorderEdgeIndexes(expansion.cornerEdge.cornerFrom, expansion.cornerEdge.cornerTo);

        // If the ring already reaches cornerFrom from newCornerFrom, the new pixel's side between
        // them is already on the border, so cornerFrom becomes interior and is removed. Otherwise
        // newCornerFrom is inserted right after cornerFrom.
        var previousCornerBeforeIndex = UnityExtensions.Mod(previousCornerIndex - 1, pixelZone.borderCorners.Count);
        if (pixelZone.borderCorners[previousCornerBeforeIndex] == newCornerFrom)
        {
            pixelZone.borderCorners.RemoveAt(previousCornerIndex);
            // The index of cornerTo moves with the list, except when the edge wraps and cornerTo
            // sits at index 0, ahead of the change.
            if (previousCornerIndex <= nextCornerIndex)
            {
                nextCornerIndex -= 1;
            }
        }
        else
        {
            pixelZone.borderCorners.Insert(previousCornerIndex + 1, newCornerFrom);
            if (previousCornerIndex <= nextCornerIndex)
            {
                nextCornerIndex += 1;
            }
        }

        // Same test on the other side: if the ring leaves cornerTo towards newCornerTo, cornerTo
        // becomes interior and is removed; otherwise newCornerTo goes in just before cornerTo.
        // Example: seed (0,0) with ring (0,0),(0,1),(1,1),(1,0), grown to the right, becomes
        // (0,0),(0,1),(1,1),(2,1),(2,0),(1,0); points on straight lines stay in the ring.
        var nextCornerAfterIndex = nextCornerIndex + 1 < pixelZone.borderCorners.Count
            ? nextCornerIndex + 1
            : 0;
        if (pixelZone.borderCorners[nextCornerAfterIndex] == newCornerTo)
        {
            pixelZone.borderCorners.RemoveAt(nextCornerIndex);
        }
        else
        {
            pixelZone.borderCorners.Insert(nextCornerIndex, newCornerTo);
        }

        return true;
    }

    /// <summary>
    /// Lists the steps out of one pixel: one per side whose neighbour exists, is unclaimed and fits
    /// the zone's current range.
    /// </summary>
    private static List<ScpZoneBorderExpansion> GetZoneBorderExpansionsFromPixel(ScpPixelData pixelFrom,
        ScpColorRange colorRange)
    {
        List<ScpZoneBorderExpansion> zoneBorderExpansions = new List<ScpZoneBorderExpansion>();

        for (int i = 0; i < pixelFrom.pixelNeighbours.Length; i++)
        {
            ScpPixelData pixelNeighbour = pixelFrom.pixelNeighbours[i];

            if (pixelNeighbour == null || pixelNeighbour.pixelZone != null ||
                !colorRange.IsColorInRange(pixelNeighbour.pixelColor))
            {
                continue;
            }

            ScpZoneEdge zoneEdge = pixelFrom.GetCornerEdgeTo(pixelNeighbour);

            zoneBorderExpansions.Add(new ScpZoneBorderExpansion(pixelFrom, pixelNeighbour, zoneEdge));
        }

        return zoneBorderExpansions;
    }

    /// <summary>
    /// The seed's colour starts the range, and its four corners in BL, TL, TR, BR order start the
    /// ring.
    /// </summary>
    private static ScpPixelZone CreateFirstZone(float colorMaxRange, ScpPixelData startPixel)
    {
        ScpPixelZone pixelZone = new ScpPixelZone(startPixel.pixelColor, colorMaxRange);

        pixelZone.pixelDatas.Add(startPixel);
        startPixel.pixelZone = pixelZone;

        foreach (ScpPixelCorner startPixelPixelCorner in startPixel.pixelCorners)
        {
            pixelZone.borderCorners.Add(startPixelPixelCorner);
        }

        return pixelZone;
    }

    /// <summary>
    /// Cuts the span of corner heights into heightSlicesCount bands and walks them from the top.
    /// Each pass takes every remaining zone whose border corners all reach the band's lower limit,
    /// merges touching ones, and keeps merged groups of at least smallZoneThreshold pixels. Zones
    /// from groups that are too small go back to the pool for lower bands. Any still left at the
    /// end are merged into a touching kept zone.
    /// </summary>
    public static List<ScpPixelZone> SimplifyZonesWithHeightSlices(List<ScpPixelZone> pixelZones, int heightSlicesCount,
        int smallZoneThreshold, Vector2Int subTexturePixelCount)
    {
        List<ScpPixelZone> zonesToMerge = new List<ScpPixelZone>(pixelZones);

        // Lowering the minimum by 0.05 puts the last band's limit strictly below every corner, so
        // the last pass takes all remaining zones. Example: heights 0..0.8 with 2 slices give
        // minHeight -0.05 and a distance of 0.425, so the limits are 0.375 and then -0.05.
        float minHeight = pixelZones.Min(zone => zone.borderCorners.Min(pixel => pixel.cornerHeight)) - 0.05f;
        float maxHeight = pixelZones.Max(zone => zone.borderCorners.Max(pixel => pixel.cornerHeight));
        float heightSliceDistance = (maxHeight - minHeight) / heightSlicesCount;
        
        List<ScpPixelZone> mergedPixelZones = new List<ScpPixelZone>();
        
        for (int i = 1; i <= (heightSlicesCount); i++)
        {
            // Corner heights are the highest of their surrounding pixels, so a zone's rim picks up
            // the height of taller neighbours.
            List<ScpPixelZone> zonesInSlice = GetZonesInHeightSlice(zonesToMerge, maxHeight - i * heightSliceDistance);
            List<ScpPixelZone> mergedZonesInSlice = MergeZonesInHeightSlice(zonesInSlice, subTexturePixelCount, i, smallZoneThreshold);
            mergedPixelZones.AddRange(mergedZonesInSlice);
            // The merge emptied zonesInSlice and refilled it with only the too-small zones, so
            // this returns just those to the pool.
            zonesToMerge.AddRange(zonesInSlice);
        }
        
        while (zonesToMerge.Count > 0)
        {
            // Passes a copy because GetConsecutiveZones removes the zones it finds from the list
            // it gets. Only the first two zones found are merged: the leftover and the first kept
            // zone touching it, in list order.
            List<ScpPixelZone> zonesToGroup = GetConsecutiveZones(zonesToMerge[0], new List<ScpPixelZone>(mergedPixelZones));
            zonesToMerge.RemoveAt(0);
            
            // With no touching kept zone, the group has one entry and the leftover is kept alone.
            // Otherwise the merge result replaces the absorbed kept zone, and its heightSliceIndex
            // stays 0.
            var mergedPixelZone = MergeZones(zonesToGroup.GetRange(0, Mathf.Min(2, zonesToGroup.Count)), subTexturePixelCount);
            if (zonesToGroup.Count > 1)
            {
                mergedPixelZones.Remove(zonesToGroup[1]);
            }
            
            mergedPixelZones.Add(mergedPixelZone);
        }

        return mergedPixelZones;
    }

    /// <summary>
    /// Moves out of the list, and returns, every zone with no border corner below minHeight, so the
    /// caller's list shrinks.
    /// </summary>
    private static List<ScpPixelZone> GetZonesInHeightSlice(List<ScpPixelZone> pixelZones, float minHeight)
    {
        List<ScpPixelZone> zonesInSlice = new List<ScpPixelZone>();

        for (int i = 0; i < pixelZones.Count; i++)
        {
            ScpPixelZone zone = pixelZones[i];

            if (!zone.borderCorners.Any(corner => corner.cornerHeight < minHeight))
            {
                zonesInSlice.Add(zone);
                pixelZones.RemoveAt(i);
                i--;
            }
        }

        return zonesInSlice;
    }

    /// <summary>
    /// Drains zonesInSlice. Each pass takes the first zone plus every zone linked to it by a chain
    /// of touching zones and merges them. Large results get the slice number and are returned. For
    /// groups under smallZoneThreshold pixels, the original zones, not the merged result, are put
    /// back into zonesInSlice for the caller.
    /// </summary>
    private static List<ScpPixelZone> MergeZonesInHeightSlice(List<ScpPixelZone> zonesInSlice,
        Vector2Int subTexturePixelCount, int sliceIndex, int smallZoneThreshold)
    {
        List<ScpPixelZone> zonesTooSmallToMerge = new List<ScpPixelZone>();
        List<ScpPixelZone> mergedPixelZones = new List<ScpPixelZone>();


        while (zonesInSlice.Count > 0)
        {
            var zone = zonesInSlice[0];
            zonesInSlice.RemoveAt(0);
            
            List<ScpPixelZone> zonesToMerge = GetConsecutiveZones(zone, zonesInSlice);
            ScpPixelZone mergedPixelZone = MergeZones(zonesToMerge, subTexturePixelCount);
            
            // Size is counted on the merged result, so many small zones that together reach the
            // threshold are kept as one zone.
            if (mergedPixelZone.pixelDatas.Count < smallZoneThreshold)
            {
                zonesTooSmallToMerge.AddRange(zonesToMerge);
            }
            else
            {
                mergedPixelZone.heightSliceIndex = sliceIndex;
                mergedPixelZones.Add(mergedPixelZone);
            }
        }
        
        zonesInSlice.AddRange(zonesTooSmallToMerge);
        
        return mergedPixelZones;
    }

    /// <summary>
    /// Breadth-first search over zones sharing at least two border corners, starting at startZone,
    /// which comes first in the result. Found zones are removed from otherZones, so the caller's
    /// list loses them.
    /// </summary>
    private static List<ScpPixelZone> GetConsecutiveZones(ScpPixelZone startZone, List<ScpPixelZone> otherZones)
    {
        List<ScpPixelZone> zones = new List<ScpPixelZone>();
        Queue<ScpPixelZone> zonesToCheck = new Queue<ScpPixelZone>();
        zonesToCheck.Enqueue(startZone);

        while (zonesToCheck.Count > 0)
        {
            ScpPixelZone zone = zonesToCheck.Dequeue();
            zones.Add(zone);

            for (int i = 0; i < otherZones.Count; i++)
            {
                ScpPixelZone otherZone = otherZones[i];

                // Two shared corners count as touching; zones meeting at a single point do not
                // join the group.
                if (zone.HasAtLeastTwoCommonCornersWithZone(otherZone))
                {
                    zonesToCheck.Enqueue(otherZone);
                    otherZones.RemoveAt(i);
                    i--;
                }
            }
        }

        return zones;
    }

    /// <summary>
    /// A single zone is returned as it is, keeping its pixels and flags. Otherwise the members are
    /// rebuilt as one zone by a fresh flood fill from the first zone's first pixel.
    /// </summary>
    private static ScpPixelZone MergeZones(List<ScpPixelZone> zonesToMerge, Vector2Int subTexturePixelCount)
    {
        if (zonesToMerge.Count == 1)
        {
            return zonesToMerge[0];
        }

        ScpPixelZone firstZone = zonesToMerge[0];
        ScpPixelData startPixel = firstZone.pixelDatas[0];

        foreach (ScpPixelZone pixelZone in zonesToMerge)
        {
            // Both resets must happen before the new fill: GetPixelZoneBorder claims only pixels
            // with no zone, and it sets flags again for the new ring.
            pixelZone.ResetBorderconnexions();
            
            foreach (var pixelData in pixelZone.pixelDatas)
            {
                pixelData.pixelZone = null;
            }
        }

        // No RGBA distance exceeds 2, so a range of 100 accepts every colour and the fill is
        // stopped only by pixels that other zones still own.
        float biggestColorRange = 100;
        
        return GetPixelZoneBorder(startPixel, biggestColorRange, subTexturePixelCount);
    }

    /// <summary>
    /// Clears every zone's section list first, because sections add themselves to both zones as
    /// they are built. Each zone in turn then adds sections for the stretches of its border not
    /// already covered from a neighbour's side.
    /// </summary>
    public static void FindCommonBorderSections(List<ScpPixelZone> pixelZones, bool shouldDebug = false)
    {
        foreach (var pixelZone in pixelZones)
        {
            pixelZone.commonBorders = new();
        }

        for (int i = 0; i < pixelZones.Count; i++)
        {
            FindCommonBorderSections(pixelZones[i], shouldDebug);
        }
    }

    /// <summary>
    /// Walks this zone's uncovered border from a junction and cuts it into sections. A new section
    /// starts whenever the pair of zones on the two sides changes or the walk passes a junction.
    /// </summary>
    private static void FindCommonBorderSections(ScpPixelZone zone, bool shoulDebug = false)
    {
        List<ScpPixelCorner> borderPointsNotInCommonBorders = zone.GetBorderPointsNotInCommonBorders();

        // With fewer than three uncovered points, the border is already covered by sections found
        // from neighbours.
        if (borderPointsNotInCommonBorders.Count < 3)
        {
            return;
        }

        // This local list only feeds the debug drawing; each section stores itself on its zones in
        // its constructor.
        List<ScpCommonBorderSection> commonBorders = new List<ScpCommonBorderSection>();

        ReorderToHaveFirstThreeEdgesPixelCorner(borderPointsNotInCommonBorders);
        // Repeating the first point closes the walk. Removing pixelCorner1 by value below drops
        // index 0 and leaves this copy at the end, so the last edge back to the start is still
        // walked.
        borderPointsNotInCommonBorders.Add(borderPointsNotInCommonBorders[0]);


        ScpPixelCorner pixelCorner1 = borderPointsNotInCommonBorders[0];
        ScpPixelCorner pixelCorner2 = borderPointsNotInCommonBorders[1];


        ScpZoneEdge edge = new ScpZoneEdge(pixelCorner1, pixelCorner2);
        (var zoneFrom, var zoneTo) = edge.GetEdgeZones();

        ScpCommonBorderSection newCommonBorder = null;

        // zoneFrom is on the left of the edge and zoneTo on the right, as GetEdgeZones orders
        // them; a null side is the texture edge.
        if (zoneFrom != null || zoneTo != null)
        {
            if (!zone.HasAlreadyCommonBorderWithZone(zoneFrom, pixelCorner1, pixelCorner2))
            {
                (var zoneBorderFrom, var zoneBorderTo) = (zoneFrom, zoneTo);
                newCommonBorder =
                    new ScpCommonBorderSection(zoneBorderFrom, zoneBorderTo,
                        new List<ScpPixelCorner> { pixelCorner1, pixelCorner2 });

                commonBorders.Add(newCommonBorder);
            }
        }

        borderPointsNotInCommonBorders.Remove(pixelCorner1);
        borderPointsNotInCommonBorders.Remove(pixelCorner2);

        // The walk is capped at 1000 steps, and points still left after that get no section.
        int maxIteration = 0;
        while (borderPointsNotInCommonBorders.Count > 0 && maxIteration < 1000)
        {
            maxIteration++;

            if (maxIteration > 1000)
            {
                Debug.LogError("ScpGeometryDataBuilder:FindCommonBorderSections: max iterations reached");
                break;
            }

            pixelCorner1 = pixelCorner2;
            pixelCorner2 = borderPointsNotInCommonBorders[0];
            borderPointsNotInCommonBorders.Remove(pixelCorner2);

            // Removing the inner points of known sections leaves gaps. A jump across one is not a
            // grid edge and only moves the walk forward.
            if (!pixelCorner1.cornerNeighbours.Contains(pixelCorner2))
            {
                continue;
            }

            edge = new ScpZoneEdge(pixelCorner1, pixelCorner2);
            (zoneFrom, zoneTo) = edge.GetEdgeZones();


            var isCommonBorderSectionBetweenZones =
                newCommonBorder != null && ((newCommonBorder.zone1 == zoneFrom && newCommonBorder.zone2 == zoneTo) ||
                                            (newCommonBorder.zone1 == zoneTo && newCommonBorder.zone2 == zoneFrom));
            // A corner with at most two border edges is not a junction, so the current section can
            // continue through it if the zones on both sides are the same pair.
            var isNotALongEdge = pixelCorner1.GetEdgesCount() <= 2;
            if (isCommonBorderSectionBetweenZones && isNotALongEdge)
            {
                newCommonBorder.borderPoints.Add(pixelCorner2);
            }
            else if (!zone.HasAlreadyCommonBorderWithZone(zoneFrom, pixelCorner1, pixelCorner2))
            {
                (var zoneBorderFrom, var zoneBorderTo) = (zoneFrom, zoneTo);
                newCommonBorder =
                    new ScpCommonBorderSection(zoneBorderFrom, zoneBorderTo,
                        new List<ScpPixelCorner> { pixelCorner1, pixelCorner2 });

                commonBorders.Add(newCommonBorder);
            }
            else
            {
                // The edge belongs to a section that already exists, so there is no open section
                // to extend.
                newCommonBorder = null;
            }
        }

        if (shoulDebug)
        {
            var colorSequence = UnityExtensions.GetRandomColorSequence(commonBorders.Count);
            for (int i = 0; i < commonBorders.Count; i++)
            {
                commonBorders[i].DebugBorder(colorSequence[i], 30);
            }
        }
    }

    /// <summary>
    /// Makes the walk start at the first junction, a point with three or more border edges, or at
    /// index 0 if there is none. If the next point is then not a grid neighbour, the start moves on
    /// one place so the first step is a real edge.
    /// </summary>
    private static void ReorderToHaveFirstThreeEdgesPixelCorner(List<ScpPixelCorner> borderPointsNotInCommonBorders)
    {
        int firstThreeEdgesIndex = FindFirstBorderPointWithThreeEdges(borderPointsNotInCommonBorders);
        borderPointsNotInCommonBorders.ReorderToHaveFirstIndexAs(firstThreeEdgesIndex);

        if (!borderPointsNotInCommonBorders[0].cornerNeighbours.Contains(borderPointsNotInCommonBorders[1]))
        {
            borderPointsNotInCommonBorders.ReorderToHaveFirstIndexAs(1);
        }
    }

    private static int FindFirstBorderPointWithThreeEdges(List<ScpPixelCorner> borderPointsNotInCommonBorders,
        int startIndex = 0)
    {
        for (int i = startIndex; i < borderPointsNotInCommonBorders.Count; i++)
        {
            if (borderPointsNotInCommonBorders[i].GetEdgesCount() >= 3)
            {
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// Each section is reached from both of its zones, but SimplifyCommonBorder returns at once for
    /// a section that already has segments, so each section is simplified once.
    /// </summary>
    public static void SimplifyCommonBordersOn(List<ScpPixelZone> pixelZones, float simplifyTolerance,
        bool shouldDebug = false)
    {
        var colors = UnityExtensions.GetRandomColorSequence(pixelZones.Count);
        for (int i = 0; i < pixelZones.Count; i++)
        {
            SimplifyCommonBordersOn(pixelZones[i], simplifyTolerance, shouldDebug);
        }
    }

    public static void SimplifyCommonBordersOn(ScpPixelZone zone, float simplifyTolerance, bool shouldDebug = false)
    {
        foreach (var commonBorder in zone.commonBorders)
        {
            SimplifyCommonBorder(commonBorder, simplifyTolerance, shouldDebug);
        }
    }

    /// <summary>
    /// Sections along the texture edge only join straight runs, so the outer rim stays exact.
    /// Sections between two zones are simplified with the tolerance, which is halved and the work
    /// redone while the result is invalid. Example: a tolerance of 1 is tried at 1, 0.5, 0.25 and
    /// so on, down to 0.0078125 at most. The warning and red debug line appear whenever the
    /// tolerance ended below 0.01, even if that last attempt was valid.
    /// </summary>
    public static void SimplifyCommonBorder(ScpCommonBorderSection commonBorder, float simplifyTolerance, bool shouldDebug = false)
    {
        if (commonBorder.edgeSimplifications.Count > 0)
        {
            return;
        }

        if (commonBorder.zone1 == null || commonBorder.zone2 == null)
        {
            var singleBorderSimplification = SimplifyStraights(commonBorder, shouldDebug);
            commonBorder.edgeSimplifications = singleBorderSimplification;
            return;
        }

        commonBorder.edgeSimplifications = SmartSimplify(commonBorder, simplifyTolerance, shouldDebug);

        while (simplifyTolerance > 0.01f && !AreSimplificationValid(commonBorder))
        {
            // Reset the simplification and decrease the tolerance
            commonBorder.edgeSimplifications = new List<ScpEdgeSimplification>();
            simplifyTolerance /= 2;
            Log.Debug("ScpGeometryDataBuilder:SimplifyCommonBorder: Simplifications are not valid, decreasing the tolerance to " + simplifyTolerance);
            commonBorder.edgeSimplifications = SmartSimplify(commonBorder, simplifyTolerance, shouldDebug);
        }

        if (simplifyTolerance < 0.01f)
        {
            Debug.LogWarning("ScpGeometryDataBuilder:SimplifyCommonBorder: max iterations reached");
            commonBorder.DebugBorder(UnityEngine.Color.red, 30f);
        }
    }

    /// <summary>
    /// Cuts the section into maximal straight runs. A change of direction starts a new run at the
    /// previous point, so runs share their end points. Example: (0,0),(1,0),(2,0),(2,1) gives
    /// (0,0)→(2,0) and (2,0)→(2,1).
    /// </summary>
    public static List<ScpEdgeSimplification> SimplifyStraights(ScpCommonBorderSection commonBorderSection, bool shouldDebug = false)
    {
        List<ScpEdgeSimplification> edgeSimplifications = new List<ScpEdgeSimplification>();

        List<ScpPixelCorner> borderPoints = commonBorderSection.borderPoints;
        
        ScpEdgeSimplification edgeSimplification = null;

        for (int i = 1; i < borderPoints.Count; i++)
        {
            ScpPixelCorner previousPoint = borderPoints[i - 1];
            ScpPixelCorner point = borderPoints[i];

            if (edgeSimplification == null)
            {
                edgeSimplification = new ScpEdgeSimplification(new List<ScpPixelCorner> { previousPoint, point });
                edgeSimplifications.Add(edgeSimplification);
            }
            else if (edgeSimplification.IsCornerPointAlignedWithLast(point))
            {
                edgeSimplification.edgePoints.Add(point);
            }
            else
            {
                edgeSimplification =
                    new ScpEdgeSimplification(new List<ScpPixelCorner> { previousPoint, point });
                edgeSimplifications.Add(edgeSimplification);
            }
        }

        if (shouldDebug)
        {
            var randomColor = UnityExtensions.GetRandomColorSequence(1)[0];
            foreach (ScpEdgeSimplification edge in edgeSimplifications)
            {
                edge.DebugBorder(randomColor, 30);
            }
        }

        return edgeSimplifications;
    }

    /// <summary>
    /// Joins short segments with the ones after them until each holds at least precision points,
    /// then splits any result of twice that or more into two halves; segments are changed in place.
    /// Example: precision 3 and segments of 2, 2 and 4 points give one 3-point segment (the
    /// second's start is not repeated) plus the 4-point one unchanged.
    /// </summary>
    public static List<ScpEdgeSimplification> MergeSimplificationsToRespectPrecision(
        List<ScpEdgeSimplification> edgeSimplifications,
        int precision)
    {
        List<ScpEdgeSimplification> mergedSimplifications = new List<ScpEdgeSimplification>();

        for (int i = 0; i < edgeSimplifications.Count; i++)
        {
            ScpEdgeSimplification edgeSimplification = edgeSimplifications[i];
            mergedSimplifications.Add(edgeSimplification);

            if (edgeSimplification.edgePoints.Count < precision)
            {
                while (edgeSimplification.edgePoints.Count < precision && i < edgeSimplifications.Count - 1)
                {
                    i++;
                    edgeSimplification.MergeWith(edgeSimplifications[i]);
                }

                if (edgeSimplification.edgePoints.Count >= precision * 2)
                {
                    ScpEdgeSimplification splitEdgeSimplification = edgeSimplification.SplitEdge();
                    if (splitEdgeSimplification != null)
                    {
                        mergedSimplifications.Add(splitEdgeSimplification);
                    }
                }
            }
        }

        return mergedSimplifications;
    }

    /// <summary>
    /// Hands the corner positions to the polygon simplifier and maps the points it keeps back onto
    /// the original corners, so each segment still lists the corners it stands for.
    /// </summary>
    public static List<ScpEdgeSimplification> SmartSimplify(ScpCommonBorderSection commonBorderSection,
        float simplifyTolerance, bool shouldDebug)
    {
        List<ScpEdgeSimplification> edgeSimplifications = new List<ScpEdgeSimplification>();

        List<ScpPixelCorner> borderPoints = commonBorderSection.borderPoints;
        List<Vector2> borderPointsVector2 = borderPoints.Select(corner => (Vector2)corner.cornerPosition).ToList();

        if (shouldDebug)
        {
            var randomColorSequenceDebug = UnityExtensions.GetRandomColorSequence(1)[0];
        }

        // A closed loop repeats its first point at the end. That copy is dropped for the
        // simplifier but kept in borderPoints, so the mapping below can still close the loop.
        if (commonBorderSection.IsClosedLoop())
        {
            borderPointsVector2.RemoveAt(borderPointsVector2.Count - 1);
        }

        edgeSimplifications = CreateEdgeSimplificationsFromSimplifiedPoints(
            GeometryHelper.SimplifyPolygonBorders(borderPointsVector2, simplifyTolerance, shouldDebug), borderPoints);

        if (shouldDebug)
        {
            var colorRandomSequence = UnityExtensions.GetRandomColorSequence(edgeSimplifications.Count);
            for (var i = 0; i < edgeSimplifications.Count; i++)
            {
                edgeSimplifications[i].DebugBorder(colorRandomSequence[i], 30);
            }
        }

        return edgeSimplifications;
    }

    /// <summary>
    /// Walks the original corners from the first and closes a segment at each corner whose position
    /// the simplifier kept. Example: corners A, B, C, D, E with A, C and E kept give A→C holding B
    /// and C→E holding D. The first corner always starts a segment, and corners after the last kept
    /// point form no segment.
    /// </summary>
    private static List<ScpEdgeSimplification> CreateEdgeSimplificationsFromSimplifiedPoints(
        List<Vector2> simplifiedPoints,
        List<ScpPixelCorner> borderPoints)
    {
        List<ScpEdgeSimplification> edgeSimplifications = new List<ScpEdgeSimplification>();

        List<ScpPixelCorner> currentEdgePoints = new List<ScpPixelCorner>();
        currentEdgePoints.Add(borderPoints[0]);

        for (int i = 1; i < borderPoints.Count; i++)
        {
            ScpPixelCorner borderPoint = borderPoints[i];
            currentEdgePoints.Add(borderPoint);

            if (simplifiedPoints.Contains(borderPoint.cornerPosition))
            {
                edgeSimplifications.Add(new ScpEdgeSimplification(currentEdgePoints));
                currentEdgePoints = new List<ScpPixelCorner> { borderPoint };
            }
        }

        return edgeSimplifications;
    }

    /// <summary>
    /// A simplified closed loop needs at least three segments to remain a polygon. Every segment
    /// chord must also stay clear of all other sections of either zone.
    /// </summary>
    private static bool AreSimplificationValid(ScpCommonBorderSection commonBorderSection)
    {
        if (commonBorderSection.IsClosedLoop() && commonBorderSection.edgeSimplifications.Count < 3)
        {
            return false;
        }
        
        if (commonBorderSection.zone1 != null)
        {
            if (CommonBorderSimplificationIntersectWithZone(commonBorderSection, commonBorderSection.zone1))
            {
                return false;
            }
        }
        
        if (commonBorderSection.zone2 != null)
        {
            if (CommonBorderSimplificationIntersectWithZone(commonBorderSection, commonBorderSection.zone2))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Skips the section itself and reports the first other section of the zone that one of its
    /// chords crosses.
    /// </summary>
    private static bool CommonBorderSimplificationIntersectWithZone(ScpCommonBorderSection commonBorderSection, ScpPixelZone otherZone)
    {
        foreach (var otherCommonBorderSection in otherZone.commonBorders)
        {
            if (otherCommonBorderSection == commonBorderSection)
            {
                continue;
            }
            
            if (CommonBorderSimplificationIntersectWithOtherCommonBorder(commonBorderSection, otherCommonBorderSection))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Stops at the first segment that crosses the other section; a section with no segments
    /// crosses nothing.
    /// </summary>
    private static bool CommonBorderSimplificationIntersectWithOtherCommonBorder(
        ScpCommonBorderSection commonBorderSection,
        ScpCommonBorderSection otherCommonBorderSection)
    {
        if (commonBorderSection.edgeSimplifications.Count == 0)
        {
            return false;
        }
        
        for (int j = 0; j < commonBorderSection.edgeSimplifications.Count; j++)
        {
            if (commonBorderSection.edgeSimplifications[j].IntersectWith(otherCommonBorderSection))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Rebuilds each zone's outline in list order, so entry i belongs to zone i. The debug view
    /// draws each outline shifted along z by 0.5 per zone.
    /// </summary>
    public static List<ScpZoneBorder> RebuildZonesBorders(List<ScpPixelZone> pixelZones, bool shouldDebug = false)
    {
        List<ScpZoneBorder> zonesBorders = new List<ScpZoneBorder>();
        List<Color> colorSequence = UnityExtensions.GetRandomColorSequence(pixelZones.Count);


        for (int i = 0; i < pixelZones.Count; i++)
        {
            ScpPixelZone zone = pixelZones[i];

            ScpZoneBorder rebuiltZoneBorder = RebuildZoneBorder(zone);
            zonesBorders.Add(rebuiltZoneBorder);

            if (shouldDebug)
            {
                rebuiltZoneBorder.DebugBorders(colorSequence[i], 10, Vector3.forward * 0.5f * i);
            }
        }

        return zonesBorders;
    }

    /// <summary>
    /// Walks the zone's ring and, at each edge that begins a new section, outputs that section's
    /// segment end points in walk order. Each point shared by two sections is output once, by the
    /// section the walk enters there. A zone with no sections gives an empty outline.
    /// </summary>
    public static ScpZoneBorder RebuildZoneBorder(ScpPixelZone zone)
    {
        ScpZoneBorder zoneBorder = new ScpZoneBorder();
        if (zone.commonBorders.Count == 0)
        {
            return zoneBorder;
        }

        // Starting at a section's first point keeps the walk from beginning halfway through a
        // section.
        int commonBorderIndex = zone.borderCorners.IndexOf(zone.commonBorders[0].borderPoints[0]);

        List<ScpPixelCorner> zoneReorderedCorners = new List<ScpPixelCorner>(zone.borderCorners);
        zoneReorderedCorners.ReorderToHaveFirstIndexAs(commonBorderIndex);

        ScpCommonBorderSection previousCommonBorderSection = null;
        for (int i = 0; i < zoneReorderedCorners.Count(); i++)
        {
            ScpPixelCorner borderPixel = zoneReorderedCorners[i];
            ScpPixelCorner nextBorderPixel2 = zoneReorderedCorners[(i + 1) % zoneReorderedCorners.Count()];

            // Edges still inside the section just handled are skipped, so a section is output once
            // per pass through it.
            if (previousCommonBorderSection != null &&
                previousCommonBorderSection.ContainsEdge(borderPixel, nextBorderPixel2))
            {
                continue;
            }

            var actualCommonBorderSection = zone.GetCommonBorderFromEdge(borderPixel, nextBorderPixel2);
            previousCommonBorderSection = actualCommonBorderSection;
            
            if (actualCommonBorderSection != null)
            {
                // On a forward walk each segment contributes its start. Example: segments A→C and
                // C→E give A, C, and E then comes from the next section.
                if (actualCommonBorderSection.IsFirstEdge(borderPixel, nextBorderPixel2))
                {
                    for (int j = 0; j < actualCommonBorderSection.edgeSimplifications.Count; j++)
                    {
                        var lastPoint = actualCommonBorderSection.edgeSimplifications[j].edgePoints.First();
                        zoneBorder.borderPoints.Add(lastPoint.cornerPosition);
                        zoneBorder.verticesHeights.Add(lastPoint.cornerHeight);  
                    }
                }
                else
                {
                    // On a backward walk each segment, taken from last to first, contributes its
                    // end. Example: segments A→C and C→E walked from E give E, C, and A comes from
                    // the next section.
                    for (int j = actualCommonBorderSection.edgeSimplifications.Count - 1; j >= 0; j--)
                    {
                        var lastPoint = actualCommonBorderSection.edgeSimplifications[j].edgePoints.Last();
                        zoneBorder.borderPoints.Add(lastPoint.cornerPosition);
                        zoneBorder.verticesHeights.Add(lastPoint.cornerHeight);  
                    }
                }
            }
        }

        return zoneBorder;
    }
}
