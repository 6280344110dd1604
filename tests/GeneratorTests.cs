/*
 * Runs the building generator once under a fixed seed and checks the floor heights, the prompt,
 * the room counts, the stairs and the doors. It uses a point-on-segment test to find which rooms a
 * door touches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BuildingEditor.Tests
{
    public class GeneratorTests
    {
        [Fact]
        public void SeededRequestGivesTheRoomsOneStairPerFloorBelowTheTopAndDoorsBetweenRooms()
        {
            // A fixed seed makes each run generate the same layout, so the counts and positions
            // checked below stay stable.
            UnityEngine.Random.InitState(7);
            ScpAutoBuildingInfos building = ScpAutoBuildingGenerator.GenerateAutoBuildingInfos(4, 1, (2, 3), 2, 3f, "Wood");

            Assert.Equal(new[] { 0f, 3f }, building.floors.Select(floor => floor.floorHeight));
            Assert.Equal("Building with " + building.floors.Sum(floor => floor.roomCount) + " rooms", building.generalPrompt);
            foreach (ScpAutoBuildingFloorInfos floor in building.floors)
            {
                Assert.InRange(floor.roomCount, 3, 5);
                // Each room is one entry of the floor's floors list, so the list's length must
                // equal roomCount.
                Assert.Equal(floor.roomCount, floor.floors.Count);
                if (floor == building.floors.Last())
                    Assert.Empty(floor.stairs);
                else
                    Assert.Equal(1f, Vector2.Distance(Assert.Single(floor.stairs).positionFrom, floor.stairs[0].positionTo), 3);

                // Each door stands in the middle of a wall on the border of two rooms, and every room has one
                foreach (ScpAutoDoorInfos door in floor.doors)
                {
                    Assert.Contains(floor.walls, wall => ((wall.positionFrom + wall.positionTo) / 2).AlmostEqual(door.position));
                    Assert.Equal(2, floor.floors.Count(room => IsOnBorder(room.borderPoints, door.position)));
                }
                Assert.All(floor.floors, room => Assert.Contains(floor.doors, door => IsOnBorder(room.borderPoints, door.position)));
            }
        }

        private static bool IsOnBorder(List<Vector2> border, Vector2 point)
        {
            // A point lies on edge a–b when dist(a,p) + dist(p,b) equals dist(a,b), and the modulo
            // closes the polygon back to its first point. With a=(0,0) and b=(2,0), p=(1,0) gives
            // 1+1−2=0, while p=(1,1) gives about 0.83. An empty border yields false.
            return border.Where((a, i) => Mathf.Abs(Vector2.Distance(a, point) + Vector2.Distance(point, border[(i + 1) % border.Count]) - Vector2.Distance(a, border[(i + 1) % border.Count])) < 0.0001f).Any();
        }
    }
}
