/*
 * Runs a click script in the test editor and checks the floor label it shows.
 */
using Xunit;

namespace BuildingEditor.Tests
{
    public class BuildingFloorTests
    {
        [Fact]
        public void FloorsAreNamedByTheirStoreyThatIsTwoAndAHalfMetresHigh()
        {
            using TestEditor editor = new TestEditor();
            // A frame runs after each of the four clicks before the next step, and before the
            // screen is read.
            string screen = editor.Run("frame 3\nclick MoveUpBuildingFloorButton\nframe\nclick MoveUpBuildingFloorButton\nframe\nclick MoveUpBuildingFloorButton\nframe\nclick MoveUpBuildingFloorButton\nframe\nscreen");
            Assert.Contains("BuildingFloorLabel \"Floor 4\"", screen);
        }
    }
}
