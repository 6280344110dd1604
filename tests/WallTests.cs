using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BuildingEditor.Tests
{
    public class WallTests
    {
        [Fact]
        public void ClickedPointsOnTheGridDrawAWallChain()
        {
            using TestEditor editor = new TestEditor();
            string screen = editor.Run("frame 3\nclick .Icon_Wall\nframe\nclick .Icon_Wall_Tool\nframe\n" +
                "point 0 0 0\nframe\ntap LEFT_CLICK\npoint 4 0 0\nframe\ntap LEFT_CLICK\npoint 4 0 3\nframe\ntap LEFT_CLICK\nframe 3\nscreen");

            string[] meshes = Regex.Matches(screen, "ScpWall \"[^\"]*\" id \\d+ at [^ ]+ [^ ]+ [^ ]+ mesh \\(([^)]*)\\)").Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(new[] { "4.15, 2.5, 0.3", "0.3, 2.5, 3.15" }, meshes);
        }
    }
}
