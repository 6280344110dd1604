using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BuildingEditor.Tests
{
    public class ColumnStairRoofTests
    {
        //-------------- RULES --------------

        [Fact]
        public void AutomaticRoofHasRidgesAndHipsOnTheStraightSkeleton()
        {
            using TestEditor editor = new TestEditor();
            string Roof(params float[] outline)
            {
                List<ScpWorldPoint> points = new List<ScpWorldPoint>();
                for (int i = 0; i < outline.Length; i += 2)
                {
                    points.Add(ScpWorldPoint.CreateWorld(new Vector3(outline[i], 2.5f, outline[i + 1])));
                }
                ScpRoofBuildingData data = ScpRoofBuilder.AutoGenerateRoofBuildingDataFromBottomPoints(points);
                string Segments(List<Scp3DSegment> segments) => string.Join(" ", segments.Select(s => s.GetPointA().GetWorldPosition() + "-" + s.GetPointB().GetWorldPosition()).OrderBy(s => s));
                return $"ridges {Segments(data.roofTopSegments)} hips {data.linkingSegments.Count} faces {data.roofSurfaces.Count}";
            }

            Assert.Equal("ridges (1.50, 4.00, 1.50)-(2.50, 4.00, 1.50) hips 4 faces 4", Roof(0, 0, 4, 0, 4, 3, 0, 3));
            Assert.Equal("ridges (1.00, 3.50, 1.00)-(1.00, 3.50, 3.00) (1.00, 3.50, 1.00)-(3.00, 3.50, 1.00) hips 6 faces 6", Roof(0, 0, 4, 0, 4, 2, 2, 2, 2, 4, 0, 4));
        }
    }
}
