/*
 * Starts the editor and checks the main view's elements in the screen dump. It then shows that the
 * MoveUpFloor key changes the floor label only while a user is signed in through SignInService.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace BuildingEditor.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheMainView()
        {
            using TestEditor editor = new TestEditor();
            string screen = editor.Run("frame 3\nscreen");

            foreach (string name in new[] { "MainToolBar_Container", "Button_Undo", "Button_Redo", "BuildingFloorLabel", "Hierarchy_ScrollView", "LibraryContent_ScrollView", "OpenFileManager_Button" })
            {
                Assert.Contains(name, screen);
            }
            Assert.Contains("Icon_Wall", screen);
        }

        [Fact]
        public void SignedOutInputReachesNothingSignedInDoes()
        {
            using TestEditor editor = new TestEditor();
            editor.Run("frame 3");
            // The floor label is compared before and after each tap; signed out it must stay, and
            // signed in as local it must change.
            string before = FloorLabel(editor.Screen());

            SignIn.SignInService.SignOut();
            editor.Run("tap MoveUpFloor");
            Assert.Equal(before, FloorLabel(editor.Screen()));

            SignIn.SignInService.SignIn("local");
            editor.Run("tap MoveUpFloor");
            Assert.NotEqual(before, FloorLabel(editor.Screen()));
        }

        private static string FloorLabel(string screen)
        {
            // Gives an empty string when no floor label matches, so two missing labels compare
            // equal.
            return Regex.Match(screen, "Label BuildingFloorLabel \"([^\"]*)\"").Groups[1].Value;
        }
    }
}
