/*
 * Scripts the editor to cut a door and a window into walls of the shared room, then checks the
 * holes by raycasting against wall colliders that are not openings. The first test follows the
 * openings through delete and undo. It then drops a design saved into the level JSON, drags a wall
 * end, and deletes with the console captured to catch logged errors. The second test drags handles
 * to resize each hole. It also checks that the entity IDs in the screen dump stay distinct,
 * including after a fresh editor reopens the same folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace BuildingEditor.Tests
{
    public class OpeningTests
    {
        // Whether a ray from origin along direction (from outside the room) meets a wall's faces (not an opening).
        private static bool WallFaceAt(Vector3 origin, Vector3 direction)
        {
            // The ray is one unit long, so callers start it one unit outside a wall face, for
            // example at z -1 casting forward to reach z 0.
            return Physics.RaycastAll(origin, direction, 1f).Any(hit => hit.collider.GetComponentInParent<ScpSurfaceOpening>() == null && hit.collider.GetComponentInParent<ScpWall>() != null);
        }

        [Fact]
        public void DoorAndWindowCutTheirHoleIntoTheNearestWallWithTwoClicksDeleteUndoAndFollowIt()
        {
            using TestEditor editor = new TestEditor();
            // The door is placed by clicks at x 1 and x 2 and the window by clicks at z 1 and z 2
            // near x 4. Each tool takes two clicks and attaches its opening to the nearest wall.
            string screen = editor.Run(WallTests.Room + "\nclick .Icon_Opening\nframe\nclick .Icon_Door_Tool\nframe\npoint 1 0 0.4\nframe\ntap LEFT_CLICK\npoint 2 0 0.4\nframe\ntap LEFT_CLICK\nframe 3\n" +
                "click .Icon_Window_Tool\nframe\npoint 4 0 1\nframe\ntap LEFT_CLICK\npoint 4 0 2\nframe\ntap LEFT_CLICK\nframe 3\nscreen");
            Assert.Contains("ScpDoor ", screen);
            Assert.Contains("ScpWindow ", screen);
            Assert.DoesNotContain("not inside the target polygon", screen);
            // Door holes are probed from the front and window holes from the right. The door is
            // open at x 1.5 height 1 but solid above it at 2.2 and beside it at x 2.5. The window
            // is open at z 1.5 height 1.2 but solid below it at 0.2.
            Vector3 front = new Vector3(0, 0, -1), right = new Vector3(5, 0, 0);
            Assert.False(WallFaceAt(front + new Vector3(1.5f, 1, 0), Vector3.forward));
            Assert.True(WallFaceAt(front + new Vector3(1.5f, 2.2f, 0), Vector3.forward));
            Assert.True(WallFaceAt(front + new Vector3(2.5f, 1, 0), Vector3.forward));
            Assert.False(WallFaceAt(right + new Vector3(0, 1.2f, 1.5f), Vector3.left));
            Assert.True(WallFaceAt(right + new Vector3(0, 0.2f, 1.5f), Vector3.left));
            // Delete removes the window, the last opening placed, so its hole closes, and undo
            // reopens it.
            editor.Run("tap DELETE\nframe 3");
            Assert.True(WallFaceAt(right + new Vector3(0, 1.2f, 1.5f), Vector3.left));
            editor.Run("tap UNDO\nframe 3");
            Assert.False(WallFaceAt(right + new Vector3(0, 1.2f, 1.5f), Vector3.left));

            // the library's Door design dropped on the selected door's inside design slot (its spawner was never made: it threw)
            editor.Run("tap ESCAPE\nframe\npoint 1.5 1 -0.15\nframe\ntap LEFT_CLICK\nframe 2\ndrag Draggable 3 FrameSlot_Button 2\nframe 3");
            Assert.Contains("\"insideCompositeDesignID\":1", File.ReadAllText(Path.Combine(editor.LevelsFolder, "NewLevel0.json")));

            // Drags a wall end from x 4 to x 6. The door follows the wall: afterwards x 1.2 is
            // solid where the hole was, and x 2.5 is open.
            editor.Run("click .Icon_Wall\nframe\npoint 3 1 -0.15\nframe\ntap LEFT_CLICK\nframe\npoint 4 0 0\nframe\npress LEFT_CLICK\nframe\npoint 6 0 0\nframe 2\nrelease LEFT_CLICK\nframe 3");
            Assert.True(WallFaceAt(front + new Vector3(1.2f, 1, 0), Vector3.forward));
            Assert.False(WallFaceAt(front + new Vector3(2.5f, 1, 0), Vector3.forward));

            // the wall deleted with its door is not re-meshed that frame with its surfaces gone (NullReferenceException in the log)
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            // Console output goes to a StringWriter only for this run, so logged errors can be
            // searched, and the previous writer is restored before the asserts.
            Console.SetOut(log);
            editor.Run("tap DELETE\nframe 3");
            Console.SetOut(console);
            Assert.DoesNotContain("ScpDoor ", editor.Screen());
            Assert.DoesNotContain("[Error]", log.ToString());
        }

        [Fact]
        public void DraggingTheDoorsTopAndSideHandlesAndTheWindowsBottomHandleReshapeTheirHoles()
        {
            using TestEditor editor = new TestEditor();
            // Drags the door's top handle from height 1.9 to 2.2 and its side handle at x 2 to x
            // 2.5. It then places a window from x 3 to x 3.8 and drags its bottom handle from
            // height 0.4 to 0.8.
            editor.Run(WallTests.Room + "\nclick .Icon_Opening\nframe\nclick .Icon_Door_Tool\nframe\npoint 1 0 0.4\nframe\ntap LEFT_CLICK\npoint 2 0 0.4\nframe\ntap LEFT_CLICK\nframe 3\n" +
                "point 1.5 1.9 -0.15\nframe\npress LEFT_CLICK\nframe\npoint 1.5 2.2 -0.15\nframe 2\nrelease LEFT_CLICK\nframe 3\npoint 2 0 -0.15\nframe\npress LEFT_CLICK\nframe\npoint 2.5 0 -0.15\nframe 2\nrelease LEFT_CLICK\nframe 3\n" +
                "click .Icon_Window_Tool\nframe\npoint 3 0 0.4\nframe\ntap LEFT_CLICK\npoint 3.8 0 0.4\nframe\ntap LEFT_CLICK\nframe 3\npoint 3.4 0.4 -0.15\nframe\npress LEFT_CLICK\nframe\npoint 3.4 0.8 -0.15\nframe 2\nrelease LEFT_CLICK\nframe 3");
            // The door hole now reaches height 2.1 but not 2.3 and extends to x 2.4. The window
            // hole no longer covers height 0.6 but still covers height 1.
            Assert.False(WallFaceAt(new Vector3(1.5f, 2.1f, -1), Vector3.forward));
            Assert.False(WallFaceAt(new Vector3(2.4f, 1, -1), Vector3.forward));
            Assert.True(WallFaceAt(new Vector3(1.5f, 2.3f, -1), Vector3.forward));
            Assert.True(WallFaceAt(new Vector3(3.4f, 0.6f, -1), Vector3.forward));
            Assert.False(WallFaceAt(new Vector3(3.4f, 1, -1), Vector3.forward));

            // entity IDs are unique, also once the level is opened again (the surfaces rebuilt with it took its saved IDs: the door's, the walls')
            string screen = editor.Screen();
            using TestEditor restarted = new TestEditor(editor.Folder);
            foreach (string shown in new[] { screen, restarted.Run("frame 3\nscreen") })
            {
                // Captures the number after each quoted name followed by " id " in a dump;
                // comparing with Distinct fails on any repeated ID.
                string[] ids = Regex.Matches(shown, "\" id (\\d+)").Select(m => m.Groups[1].Value).ToArray();
                Assert.Equal(ids.Distinct(), ids);
            }
        }
    }
}
