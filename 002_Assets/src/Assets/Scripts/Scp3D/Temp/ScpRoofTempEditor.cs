/*
 * Builds a roof by hand from objects placed in the scene, as a test harness. Each child of
 * previewPointsParent after the first is a corner of the bottom outline. Each child of
 * previewSegmentsParent after the first holds a start, an end and a visual child that describe one
 * top edge. Every frame the component rescans both parents when their child counts change and
 * stretches each edge visual between its two ends. Pressing R deletes the previous roof and builds
 * a new one from the current positions, using the serialized preset and visual params.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ScpRoofTempEditor : MonoBehaviour
{
    /// <summary>
    /// Both lists are rebuilt from the scene hierarchy by FindAllPreviews and hold wrappers, not
    /// the GameObjects themselves.
    /// </summary>
    private List<ScpPreviewPoint> previewPoints = new List<ScpPreviewPoint>();
    private List<ScpPreviewSegment> previewSegments = new List<ScpPreviewSegment>();

    [SerializeField]
    private Transform previewPointsParent;
    [SerializeField]
    private Transform previewSegmentsParent;

    private GameObject previewPointPrefab;
    private GameObject previewSegmentPrefab;

    private ScpRoof roof;
    [SerializeField]
    private ScpRoofPreset roofPreset;
    [SerializeField]
    private ScpRoofVisualParams roofVisualParams;

    protected void Awake()
    {
        FindAllPreviews();
    }

    // Update is called once per frame
    protected void Update()
    {
        // Always update the previews
        if (previewPointsParent.childCount - 1 != previewPoints.Count || previewSegmentsParent.childCount - 1 != previewSegments.Count)
        {
            // The counts are compared against childCount minus one because the first child of each
            // parent is the template and is never wrapped; any mismatch triggers a full rescan of
            // both lists.
            FindAllPreviews();
        }
        UpdatePreviews();


        if (Input.GetKeyDown(KeyCode.R))
        {
            UpdateRoof();
        }
    }

    private void FindAllPreviews()
    {
        // Clearing first matters: the Find methods append, so without it a rescan would duplicate
        // every wrapper.
        DeleteAllPreviews();
        FindAllPreviewPoints();
        FindAllPreviewSegments();
    }
    private void FindAllPreviewPoints()
    {
        // The first child is the "Prefab" object. This should not be added.
        for (int i = 1; i < previewPointsParent.childCount; i++)
        {
            ScpPreviewPoint newPreviewPoint = new ScpPreviewPoint(previewPointsParent.GetChild(i).gameObject);
            previewPoints.Add(newPreviewPoint);
        }
    }
    private void FindAllPreviewSegments()
    {
        // The first child is the "Prefab" object. This should not be added.
        for (int i = 1; i < previewSegmentsParent.childCount; i++)
        {
            ScpPreviewSegment newPreviewSegment = new ScpPreviewSegment(previewSegmentsParent.GetChild(i).gameObject);
            previewSegments.Add(newPreviewSegment);
        }
    }

    private void DeleteAllPreviews()
    {
        previewPoints.Clear();
        previewSegments.Clear();
    }
    private void UpdatePreviews()
    {
        foreach (var previewSegment in previewSegments)
        {
            previewSegment.UpdateSegment();
        }
    }

    public void UpdateRoof()
    {
        // Delete existing roof if it exists
        roof?.Delete();
        // The field is cleared before rebuilding, so it stays null if anything below throws.
        roof = null;

        // Create the roof from the previews
        List<float> bottomSegmentsExceedingDistanceFromWall = new List<float>();
        // Holds one zero per preview segment, so its length follows the top-edge count rather than
        // the number of bottom segments.
        foreach (var previewSegment in previewSegments)
        {
            bottomSegmentsExceedingDistanceFromWall.Add(0);
        }
        ScpRoofCreationParams creationParams = new ScpRoofCreationParams(0, CreateBottomSegmentList(), CreateTopSegmentList(), roofPreset, bottomSegmentsExceedingDistanceFromWall);
        roof = ScpRoof.Create(null, null, creationParams, -1, true);

        // Set other params
        roof.InitializeGizmo(null, roofVisualParams, EGizmoMode.ACTIVE);
    }

    /// <summary>
    /// Connects the preview points in child order as a closed loop: with four points the segments
    /// are 0-1, 1-2, 2-3 and 3-0, because the modulo wraps the last index back to 0. A single point
    /// yields one segment from that point to itself, and no points yield an empty list.
    /// </summary>
    private List<Scp3DSegment> CreateBottomSegmentList()
    {
        // Create all the world points needed
        List<ScpWorldPoint> worldPoints = new List<ScpWorldPoint>();
        foreach (var previewPoint in previewPoints)
        {
            ScpWorldPoint newWorldPoint = ScpWorldPoint.CreateWorld(previewPoint.GetPosition(), null, null, -1, false);
            worldPoints.Add(newWorldPoint);
        }

        // Create all the bottom segments from these world points
        List<Scp3DSegment> bottomSegments = new List<Scp3DSegment>();
        for (int i = 0; i < previewPoints.Count; i++)
        {
            int nextIndex = (i + 1) % previewPoints.Count;
            ScpWorldPoint startWP = worldPoints[i];
            ScpWorldPoint endWP = worldPoints[nextIndex];
            Scp3DSegment segment = Scp3DSegment.Create(null, startWP, endWP, null, false, -1, false);
            bottomSegments.Add(segment);
        }
        return bottomSegments;
    }

    /// <summary>
    /// Each top segment gets its two world points by position lookup in the shared list, so ends
    /// that meet at the same place reuse one ScpWorldPoint and the edges are joined. If several
    /// points lie within epsilon of an end, the last one matched is used.
    /// </summary>
    private List<Scp3DSegment> CreateTopSegmentList()
    {
        // Create all the world points needed
        List<ScpWorldPoint> worldPoints = GetWPsFromSegments(previewSegments);

        // Find the closest body world point to the start and end positions, and create the corresponding roof segments
        List<Scp3DSegment> topSegments = new List<Scp3DSegment>();
        for (int i = 0; i < previewSegments.Count; i++)
        {
            ScpRoofTempEditor.ScpPreviewSegment segment = previewSegments[i];
            Vector3 p1 = segment.GetStartPosition();
            Vector3 p2 = segment.GetEndPosition();

            ScpWorldPoint wp1 = null;
            ScpWorldPoint wp2 = null;
            foreach (var worldPoint in worldPoints)
            {
                if (UnityExtensions.AlmostEqual(worldPoint.GetWorldPosition(), p1, UnityExtensions.DEFAULT_EPSILON))
                {
                    wp1 = worldPoint;
                }
                if (UnityExtensions.AlmostEqual(worldPoint.GetWorldPosition(), p2, UnityExtensions.DEFAULT_EPSILON))
                {
                    wp2 = worldPoint;
                }
            }
            Scp3DSegment newSegment = Scp3DSegment.Create(null, wp1, wp2, null, false, -1, false);
            topSegments.Add(newSegment);
        }

        return topSegments;
    }
    /// <summary>
    /// Merges endpoints within DEFAULT_EPSILON: segments (0,0,0)-(1,0,0) and (1,0,0)-(2,0,0)
    /// produce three world points, not four. Each lookup scans all points created so far.
    /// </summary>
    private List<ScpWorldPoint> GetWPsFromSegments(List<ScpPreviewSegment> segments)
    {
        List<ScpWorldPoint> worldPoints = new List<ScpWorldPoint>();
        foreach (var segment in segments)
        {
            Vector3 p1 = segment.GetStartPosition();
            Vector3 p2 = segment.GetEndPosition();
            bool p1Found = false;
            bool p2Found = false;
            foreach (var worldPoint in worldPoints)
            {
                if (UnityExtensions.AlmostEqual(worldPoint.GetWorldPosition(), p1, UnityExtensions.DEFAULT_EPSILON))
                {
                    p1Found = true;
                }
                if (UnityExtensions.AlmostEqual(worldPoint.GetWorldPosition(), p2, UnityExtensions.DEFAULT_EPSILON))
                {
                    p2Found = true;
                }
            }

            if (!p1Found)
            {
                ScpWorldPoint newWP1 = ScpWorldPoint.CreateWorld(p1, null, null, -1, false);
                worldPoints.Add(newWP1);
            }
            if (!p2Found)
            {
                ScpWorldPoint newWP2 = ScpWorldPoint.CreateWorld(p2, null, null, -1, false);
                worldPoints.Add(newWP2);
            }
        }
        return worldPoints;
    }


    /// <summary>
    /// Wraps one edge object whose children must be, in order, the start marker, the end marker and
    /// the visual; fewer than three children makes the constructor throw.
    /// </summary>
    private class ScpPreviewSegment
    {
        private GameObject rootObject;
        private GameObject startObject;
        private GameObject endObject;
        private GameObject segmentObject;

        public Vector3 GetStartPosition()
        {
            return startObject.transform.position;
        }
        public Vector3 GetEndPosition()
        {
            return endObject.transform.position;
        }

        public ScpPreviewSegment(GameObject rootObject)
        {
            this.rootObject = rootObject;
            this.startObject = rootObject.transform.GetChild(0).gameObject;
            this.endObject = rootObject.transform.GetChild(1).gameObject;
            this.segmentObject = rootObject.transform.GetChild(2).gameObject;
        }
        public void Delete()
        {
            Destroy(rootObject);
        }
        /// <summary>
        /// Puts the visual at the edge midpoint, turns its local up axis along the edge and sets
        /// its Y scale to half the length. For example, start (0,0,0) and end (0,4,0) give position
        /// (0,2,0) and scale (0.1,2,0.1), which spans the full edge when the mesh is two units tall
        /// along local Y.
        /// </summary>
        public void UpdateSegment()
        {
            Vector3 scale;
            Vector3 newPosition;
            Vector3 newUpVector;
            Vector3 startPosition = GetStartPosition();
            Vector3 startToEndVector = GetEndPosition() - startPosition;

            newPosition = startPosition + startToEndVector / 2;
            segmentObject.transform.position = newPosition;
            newUpVector = startToEndVector;
            segmentObject.transform.up = newUpVector;
            scale = new Vector3(0.1f, startToEndVector.magnitude / 2, 0.1f);
            segmentObject.transform.localScale = scale;
        }
    }
    /// <summary>
    /// Wraps one outline corner; GetPosition reads the live transform, so moving the object in the
    /// scene changes the next roof built.
    /// </summary>
    private class ScpPreviewPoint
    {
        private GameObject pointObject;

        public Vector3 GetPosition()
        {
            return pointObject.transform.position;
        }

        public ScpPreviewPoint(GameObject pointObject)
        {
            this.pointObject = pointObject;
        }
        public void Delete()
        {
            Destroy(pointObject);
        }
    }
}
