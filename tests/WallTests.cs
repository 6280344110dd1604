/*
 * Tests drawing, snapping, selecting, deleting, dragging and undoing walls by driving the editor
 * with commands and reading the printed screen. Mesh sizes are pulled from the screen text with a
 * regex and compared as text. Some tests start a second editor on the same folder to check what
 * was saved.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BuildingEditor.Tests
{
    public class WallTests
    {
        // Four walls drawn as a closed room from (0,0,0) to (4,0,0) to (4,0,3) to (0,0,3) and back.
        internal const string Room = "frame 3\nclick .Icon_Wall\nframe\nclick .Icon_Wall_Tool\nframe\n" +
            "point 0 0 0\nframe\ntap LEFT_CLICK\npoint 4 0 0\nframe\ntap LEFT_CLICK\npoint 4 0 3\nframe\ntap LEFT_CLICK\n" +
            "point 0 0 3\nframe\ntap LEFT_CLICK\npoint 0 0 0\nframe\ntap LEFT_CLICK\nframe 3";

        // Mesh sizes of the entities of that type on the screen, in order.
        internal static string[] Meshes(string screen, string type)
        {
            // The capture is the text inside the mesh parentheses, e.g. ScpWall "Wall3" id 3 at x
            // y z mesh (4.3, 2.5, 0.3) gives "4.3, 2.5, 0.3".
            return Regex.Matches(screen, type + " \"[^\"]*\" id \\d+ at [^ ]+ [^ ]+ [^ ]+ mesh \\(([^)]*)\\)").Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void ClickedPointsDrawAWallChainAndClosingTheLoopAddsAFloorSlabKeptAfterRestart()
        {
            using TestEditor editor = new TestEditor();
            string[] lines = Room.Split('\n');
            // Without the last seven lines, only the walls (0,0,0)-(4,0,0) and (4,0,0)-(4,0,3) are
            // drawn. Each reaches 0.15, half the 0.3 thickness, past their shared corner, so they
            // measure 4.15 and 3.15.
            string screen = editor.Run(string.Join("\n", lines.Take(lines.Length - 7)) + "\nframe 3\nscreen");
            Assert.Equal(new[] { "4.15, 2.5, 0.3", "0.3, 2.5, 3.15" }, Meshes(screen, "ScpWall"));
            Assert.Empty(Meshes(screen, "ScpFloorObject"));

            screen = editor.Run(string.Join("\n", lines.Skip(lines.Length - 7)) + "\nscreen");
            // Once the loop is closed, each wall reaches 0.15 past both ends: 4 + 0.3 = 4.3 and 3
            // + 0.3 = 3.3.
            Assert.Equal(new[] { "4.3, 2.5, 0.3", "0.3, 2.5, 3.3", "4.3, 2.5, 0.3", "0.3, 2.5, 3.3" }, Meshes(screen, "ScpWall"));
            // The slab spans the wall axes, 4 by 3, and is 0.11 thick.
            Assert.Equal(new[] { "4, 0.11, 3" }, Meshes(screen, "ScpFloorObject"));

            using TestEditor second = new TestEditor(editor.Folder);
            screen = second.Run("frame 3\nscreen");
            Assert.Equal(4, Meshes(screen, "ScpWall").Length);
            Assert.Equal(new[] { "4, 0.11, 3" }, Meshes(screen, "ScpFloorObject"));
            // still editable: the camera did not fly into the room's corner when the level opened (its meshes not made yet)
            screen = second.Run("click .Icon_Wall\nframe\npoint 1 1 -0.15\nframe\ntap LEFT_CLICK\nframe\npoint 4 0 0\nframe\npress LEFT_CLICK\nframe\npoint 5 0 0\nframe 2\nrelease LEFT_CLICK\nframe 3\nscreen");
            Assert.Equal(new[] { "5, 0.11, 3" }, Meshes(screen, "ScpFloorObject"));
        }

        [Fact]
        public void WallEndsSnapToTheGridOrOntoAWallUnlessCtrlIsHeldAndAJunctionClosesTheSmallestLoop()
        {
            using TestEditor editor = new TestEditor();
            // The first point, (0.2, 0, -0.2), snaps to (0, 0, 0). CTRL is held for the second
            // click, so (2.3, 0, 0.4) stays as clicked.
            string screen = editor.Run("frame 3\nclick .Icon_Wall\nframe\nclick .Icon_Wall_Tool\nframe\npoint 0.2 0 -0.2\nframe\ntap LEFT_CLICK\npress CTRL\npoint 2.3 0 0.4\nframe\n" +
                "tap LEFT_CLICK\nrelease CTRL\npoint 2.4 0 2.6\nframe\ntap LEFT_CLICK\npoint 1.4 0 0.23\nframe\ntap LEFT_CLICK\nframe 3\nscreen");
            string[] ends = Regex.Matches(screen, "BaseSegment_PointBGizmo\" id -1 at \\(([^)]*)\\)").Select(m => m.Groups[1].Value).ToArray();
            // The last point lands on the first wall: at x 1.4 it is 0.4 × 1.4 / 2.3 ≈ 0.24 deep
            // in z, not the clicked 0.23.
            Assert.Equal(new[] { "2.3, 0, 0.4", "2.4, 0, 2.6", "1.4, 0, 0.24" }, ends);
            Assert.Contains("_BaseSegment_PointAGizmo\" id -1 at (0, 0, 0)", screen);
            // The junction closes the triangle (1.4, 0.24), (2.3, 0.4), (2.4, 2.6), whose bounds
            // are 2.4 - 1.4 = 1 by 2.6 - 0.24 = 2.36.
            Assert.Equal(new[] { "1, 0.11, 2.36" }, Meshes(screen, "ScpFloorObject"));

            screen = editor.Run("click .Icon_Wall_Tool\nframe\npoint 2.3 0 0.4\nframe\ntap LEFT_CLICK\npoint 5 0 0\nframe\ntap LEFT_CLICK\npoint 2.4 0 2.6\nframe\ntap LEFT_CLICK\nframe 3\nscreen");
            // The new loop (2.3, 0.4), (5, 0), (2.4, 2.6) gets its own slab, 5 - 2.3 = 2.7 by 2.6
            // - 0 = 2.6, and the first slab stays as it was.
            Assert.Equal(new[] { "1, 0.11, 2.36", "2.7, 0.11, 2.6" }, Meshes(screen, "ScpFloorObject"));
        }

        [Fact]
        public void TwoWallsEndingOnAWallFromOneSideStopAtItsFace()
        {
            using TestEditor editor = new TestEditor();
            // Both walls run from z 2 to the point (2, 0, 0) on the first wall's axis.
            string screen = editor.Run("frame 3\n" + UndoTests.DrawWall(0) + "\nframe\n" + Wall("1 0 2", "2 0 0") + Wall("3 0 2", "2 0 0") + "frame 3\nscreen");
            // as deep as the same walls drawn from the other side (at z -2)
            Assert.Equal(new[] { "4, 2.5, 0.3", "1.13, 2.5, 1.92", "1.13, 2.5, 1.92" }, Meshes(screen, "ScpWall"));
        }

        /// <summary>
        /// The tool is clicked again for each wall, and CANCEL ends the chain after its single
        /// segment.
        /// </summary>
        private static string Wall(string from, string to)
        {
            return $"click .Icon_Wall_Tool\nframe\npoint {from}\nframe\ntap LEFT_CLICK\npoint {to}\nframe\ntap LEFT_CLICK\nframe\ntap CANCEL\nframe\n";
        }

        [Fact]
        public void EachWallOfTheRoomIsOneUndoStepTheLastWithItsSlab()
        {
            using TestEditor editor = new TestEditor();
            // One undo takes away the closing wall and the slab together, and the walls it had
            // joined go back to their open-chain lengths.
            string screen = editor.Run(Room + "\ntap UNDO\nframe 3\nscreen");
            Assert.Equal(new[] { "4.15, 2.5, 0.3", "0.3, 2.5, 3.3", "4.15, 2.5, 0.3" }, Meshes(screen, "ScpWall"));
            Assert.Empty(Meshes(screen, "ScpFloorObject"));

            screen = editor.Run("tap UNDO\nframe 3\nscreen");
            // A second undo removes the third wall.
            Assert.Equal(new[] { "4.15, 2.5, 0.3", "0.3, 2.5, 3.15" }, Meshes(screen, "ScpWall"));
        }

        [Fact]
        public void ClickSelectsShiftAddsEscapeClearsDeleteDeletesAndUndoBringsBack()
        {
            using TestEditor editor = new TestEditor();
            // SHIFT adds the far wall to the selection, and DELETE removes both long walls. The
            // side walls are left at their bare length of 3.
            editor.Run(Room + "\npoint 1 1 -0.15\nframe\ntap LEFT_CLICK\nkeydown LeftShift\npoint 1 1 3.15\nframe\ntap LEFT_CLICK\nkeyup LeftShift\ntap DELETE\nframe 3");
            Assert.Equal(new[] { "0.3, 2.5, 3", "0.3, 2.5, 3" }, Meshes(editor.Screen(), "ScpWall"));

            // ESCAPE clears the selection, so the following DELETE removes nothing.
            editor.Run("point 4.15 1 1\nframe\ntap LEFT_CLICK\ntap ESCAPE\ntap DELETE\nframe 3");
            Assert.Equal(2, Meshes(editor.Screen(), "ScpWall").Length);

            // A single undo brings back both walls, so the two-wall delete was one step.
            editor.Run("tap UNDO\nframe 3");
            Assert.Equal(4, Meshes(editor.Screen(), "ScpWall").Length);
        }

        [Fact]
        public void DraggingAWallEndMovesTheJoinedWallAndSlabAsOneUndoStepThatIsSaved()
        {
            using TestEditor editor = new TestEditor();
            // Selects the first wall, then presses on its corner handle at (4, 0, 0) and releases
            // it at (5, 0, 0).
            const string drag = "\npoint 1 1 -0.15\nframe\ntap LEFT_CLICK\nframe\npoint 4 0 0\nframe\npress LEFT_CLICK\nframe\npoint 5 0 0\nframe 2\nrelease LEFT_CLICK\nframe 3\nscreen";
            string[] dragged = { "5.36, 2.5, 0.3", "1.32, 2.5, 3.3", "4.26, 2.5, 0.3", "0.3, 2.5, 3.3" };
            string screen = editor.Run(Room + drag);
            Assert.Equal(dragged, Meshes(screen, "ScpWall"));
            Assert.Equal(new[] { "5, 0.11, 3" }, Meshes(screen, "ScpFloorObject"));
            // The moved point is saved as x 5.0 in the one level file.
            Assert.Contains("\"x\":5.0,\"y\":0.0,\"z\":0.0", File.ReadAllText(Directory.GetFiles(editor.LevelsFolder).Single()));

            screen = editor.Run("tap UNDO\nframe 3\nscreen");
            Assert.Equal(new[] { "4.3, 2.5, 0.3", "0.3, 2.5, 3.3", "4.3, 2.5, 0.3", "0.3, 2.5, 3.3" }, Meshes(screen, "ScpWall"));
            // the handle drives the undone wall again (the undo rebuilt the point's modification tree)
            Assert.Equal(dragged, Meshes(editor.Run(drag), "ScpWall"));
        }
    }
}
