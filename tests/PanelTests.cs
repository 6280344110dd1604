/*
 * Scripts the editor through its UI panels and checks the results in the text screen dump, in the
 * level JSON and in the export output. Small regex helpers read quoted captures from a dump. Part
 * narrows a dump to a span between two markers, Rows reads the hierarchy's row names, SelectedRows
 * the highlighted ones, and Walls3D each wall's mesh size. Most tests start with the Walls script,
 * so the one-based row and button indices in the scripts count against its hierarchy layout. Each
 * test owns a TestEditor that its using declaration disposes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.UIElements;
using Xunit;

namespace BuildingEditor.Tests
{
    // The editor's panels: export, hierarchy, inspector, library, save-level, link ports, profiler, tutorial, edit window.
    public class PanelTests
    {
        // Walls from (0,0,0) to (4,0,0) to (4,0,3); the hierarchy's rows are then the level, "Floor 0", the walls, ...
        private const string Walls = "frame 3\nclick .Icon_Wall\nframe\nclick .Icon_Wall_Tool\nframe\npoint 0 0 0\nframe\ntap LEFT_CLICK\n" +
            "point 4 0 0\nframe\ntap LEFT_CLICK\npoint 4 0 3\nframe\ntap LEFT_CLICK\nframe 3\ntap ESCAPE\nframe 2\n";

        /// <summary>
        /// Returns the first capture group of every match, in order, so each pattern must capture
        /// the wanted text in group 1; no match gives an empty array.
        /// </summary>
        private static string[] All(string text, string pattern)
        {
            return Regex.Matches(text, pattern).Select(m => m.Groups[1].Value).ToArray();
        }

        // The part of the screen from the line holding start to the next line holding end.
        private static string Part(string screen, string start, string end)
        {
            // The result starts at start itself and stops just before end, which is searched only
            // after start; a missing marker makes IndexOf return -1 and Substring throw.
            int from = screen.IndexOf(start);
            return screen.Substring(from, screen.IndexOf(end, from) - from);
        }

        private static string[] Rows(string screen)
        {
            // Row names are read only between the hierarchy scroll view and the library element in
            // the dump, so Selection_Button texts of later panels are not counted.
            return All(Part(screen, "Hierarchy_ScrollView", "VisualElement Library"), "Selection_Button \"([^\"]*)\"");
        }

        private static string[] SelectedRows(string screen)
        {
            // A row counts as selected when its background carries Element_Selected and is
            // followed, across whitespace, by the icon line and then the row's Selection_Button;
            // the capture is that button's text.
            return All(screen, "Background .Element_Selected\\s+VisualElement Icon_Image[^\\n]*\\s+Button Selection_Button \"([^\"]*)\"");
        }

        private static string[] Walls3D(string screen)
        {
            // Captures the size in parentheses after each ScpWall's name, id and three position
            // tokens, for example "4.15, 2.5, 0.3".
            return All(screen, "ScpWall \"[^\"]*\" id \\d+ at \\S+ \\S+ \\S+ mesh \\(([^)]*)\\)");
        }

        [Fact]
        public void ExportWritesTheLevelUsdaWithTheWallMeshesInPointDecimals()
        {
            using TestEditor editor = new TestEditor();
            string folder = Directory.CreateDirectory(Path.Combine(editor.Folder, "export")).FullName;
            CultureInfo culture = CultureInfo.CurrentCulture;
            // French culture writes decimals with commas. Exporting under it checks that the USD
            // output still uses points, and the finally block restores the culture even if the run
            // throws.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            string screen;
            try
            {
                // After the walls, a prop is moved to (6, 0, -2). The file command supplies the
                // export folder before ChangeExportPath_Button and Export_Button are clicked.
                screen = editor.Run(Walls + "click .Icon_Object\nframe\nclick .Icon_Move\nframe\npoint 6 0 -2\nframe 2\ntap LEFT_CLICK\nframe 3\ntap ESCAPE\nframe 2\n" + $"click OpenFileManager_Button\nfile {folder}\nclick ChangeExportPath_Button\nclick Export_Button\nframe\nscreen");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Contains($"ExportPath_Label \"Path: {folder}\"", screen);
            string level = File.ReadAllText(Path.Combine(folder, "NewLevel0.usda"));
            Assert.Contains("def Xform \"NewLevel0\"", level);
            // One def per wall drawn by the Walls script, each named Wall plus digits.
            Assert.Equal(2, All(level, "def \"(Wall\\d+)\"").Length);
            // The first texture path referenced by the level must exist under the export folder.
            Assert.True(File.Exists(Path.Combine(folder, All(level, "asset inputs:file = @(textures/[^@]+)@")[0])));
            string[] meshFiles = All(level, "prepend references = @(meshes/[^@]+)@");
            Assert.Equal(3, meshFiles.Length); // the walls' and the prop's (its placeholder box has normals and UVs)
            foreach (string mesh in meshFiles.Select(file => File.ReadAllText(Path.Combine(folder, file))))
            {
                // Counts and indices are parsed as integers from comma-space lists, so a comma
                // decimal would make int.Parse throw.
                int[] counts = All(mesh, "faceVertexCounts = \\[([^\\]]*)\\]")[0].Split(", ").Select(int.Parse).ToArray();
                int[] indices = All(mesh, "faceVertexIndices = \\[([^\\]]*)\\]")[0].Split(", ").Select(int.Parse).ToArray();
                string points = All(mesh, "point3f\\[\\] points = \\[([^\\]]*)\\]")[0];
                Assert.Contains("def Mesh", mesh);
                // Per mesh, the face vertex counts must sum to the index count. For example, two
                // triangles give counts 3, 3 and six indices.
                Assert.Equal(counts.Sum(), indices.Length);
                // The highest index plus one must equal the number of point tuples, so no index is
                // out of range and the last point is used.
                Assert.Equal(indices.Max() + 1, Regex.Matches(points, "\\(-?[\\d.E-]+, -?[\\d.E-]+, -?[\\d.E-]+\\)").Count);
                // A digit-comma-digit anywhere in the mesh or level, such as 2,5, means a culture
                // decimal leaked, while list separators always have a space.
                Assert.DoesNotMatch("\\d,\\d", mesh + level);
            }
        }

        [Fact]
        public void HierarchyShowsTheLevelTreeFoldsAFolderAndSelectsRows()
        {
            using TestEditor editor = new TestEditor();
            // Rows read: index 0 is the level, 1 Floor 0, and 2 and 3 the two walls, whose names
            // end in generated numbers.
            string[] rows = Rows(editor.Run(Walls + "screen"));
            Assert.Equal(new[] { "NewLevel0", "Floor 0" }, rows.Take(2));
            Assert.Matches("^Wall\\d+$", rows[2]);
            Assert.Matches("^Wall\\d+$", rows[3]);

            // Fold_Button 2 is Floor 0's; the first click retracts its children container and the
            // second deploys it again.
            Assert.Matches("\"Floor 0\"\\s+VisualElement Children_Container .Children_Retracted", editor.Run("click Fold_Button 2\nframe\nscreen"));
            Assert.Matches("\"Floor 0\"\\s+VisualElement Children_Container .Children_Deployed", editor.Run("click Fold_Button 2\nframe\nscreen"));

            // Selection_Button 3 is rows[2]; shift-clicking button 4 adds rows[3]. A plain click
            // on rows[2] while both are selected then leaves only rows[3].
            Assert.Equal(new[] { rows[2] }, SelectedRows(editor.Run("click Selection_Button 3\nframe\nscreen")));
            Assert.Equal(new[] { rows[2], rows[3] }, SelectedRows(editor.Run("keydown LeftShift\nclick Selection_Button 4\nkeyup LeftShift\nframe\nscreen")));
            Assert.Equal(new[] { rows[3] }, SelectedRows(editor.Run("click Selection_Button 3\nframe\nscreen")));

            // a door cut into the first wall makes that wall a folder holding it; a prop goes in its design category's folder
            string screen = editor.Run("click .Icon_Opening\nframe\nclick .Icon_Door_Tool\nframe\npoint 1 0 0.4\nframe\ntap LEFT_CLICK\npoint 2 0 0.4\nframe\ntap LEFT_CLICK\nframe 3\n" +
                "tap ESCAPE\nframe 2\nclick .Icon_Object\nframe\nclick .Icon_Move\nframe\npoint 6 0 -2\nframe 2\ntap LEFT_CLICK\nframe 3\ntap ESCAPE\nframe 2\nscreen");
            // The first wall's folder row is followed by a row with its own name, then the door.
            // The prop sits under an Objects folder, and a Floor -1 row ends the list.
            Assert.Matches($"^NewLevel0 Floor 0 {rows[3]} {rows[2]} {rows[2]} Door\\d+ Objects PropsInstance\\d+ Floor -1$", string.Join(" ", Rows(screen)));
            // A fold image just before the selection button marks both the first wall and Objects
            // as folders.
            Assert.Matches($"Fold_Button_Image \\S+\\s+Button Selection_Button \"{rows[2]}\"[\\s\\S]+Fold_Button_Image \\S+\\s+Button Selection_Button \"Objects\"", screen);
        }

        [Fact]
        public void HierarchyRowsFollowTheOpenLevel()
        {
            using TestEditor editor = new TestEditor();
            string[] rows = Rows(editor.Run(Walls + "screen"));

            // Creating a project opens NewLevel1, whose hierarchy holds no wall rows.
            string[] newLevelRows = Rows(editor.Run("click OpenFileManager_Button\nclick CreateProject_Button\nframe 2\nscreen"));
            Assert.Equal("NewLevel1", newLevelRows[0]);
            Assert.DoesNotContain(newLevelRows, row => row.StartsWith("Wall"));

            // The project hierarchy's NewLevel0 button is found by its text and clicked through
            // UIHost. OpenProject_Button then restores the same wall rows plus Floor -1.
            UIHost.Click(ScpUIManager.GetRef().GetUIDocument().rootVisualElement.Q<ScrollView>("ProjectHierarchy_ScrollView")
                .Query<Button>("Selection_Button").ToList().First(button => button.text == "NewLevel0"));
            Assert.Equal(new[] { "NewLevel0", "Floor 0", rows[2], rows[3], "Floor -1" }, Rows(editor.Run("click OpenProject_Button\nframe 2\nscreen")));
        }

        [Fact]
        public void InspectorShowsTheSelectedWallAndAnEditIsOneUndoStep()
        {
            using TestEditor editor = new TestEditor();
            string screen = editor.Run(Walls + "click Selection_Button 3\nframe\nscreen");
            Assert.Contains("Label Group_Label \"Wall\"", screen);
            // The first six row labels belong to the wall group, and the first text field, Height,
            // shows 2.50 with two decimals.
            Assert.Equal(new[] { "Height", "Thickness", "Length", "Generation seed", "Regenerate", "Side filling" }, All(screen, "Row_Label \"([^\"]*)\"").Take(6));
            Assert.Equal("2.50", All(screen, "TextField TextField \"([^\"]*)\"")[0]);
            // Button_Icon_Deploy folds the group, hiding its rows, and a second click shows them
            // again.
            Assert.DoesNotContain("Row_Label \"Height\"", editor.Run("click Button_Icon_Deploy\nframe\nscreen"));
            Assert.Contains("Row_Label \"Height\"", editor.Run("click Button_Icon_Deploy\nframe\nscreen"));

            // Typing 3.5 into Height changes the wall mesh's middle size from 2.5 to 3.5. The
            // non-numeric entry that follows is rejected and the field keeps 3.50.
            screen = editor.Run("type TextField 3.5\nframe\nscreen");
            Assert.Equal("3.50", All(screen, "TextField TextField \"([^\"]*)\"")[0]);
            Assert.Equal("4.15, 3.5, 0.3", Walls3D(screen)[0]);
            Assert.Equal("3.50", All(editor.Run("type TextField three\nframe\nscreen"), "TextField TextField \"([^\"]*)\"")[0]);

            // One click on Button_UndoRedo 1 restores height 2.5, so the typed edit is a single
            // undo step.
            Assert.Equal("4.15, 2.5, 0.3", Walls3D(editor.Run("click Button_UndoRedo 1\nframe 2\nscreen"))[0]);

            // a library element dropdown: the wall's side filling
            string level = Path.Combine(editor.LevelsFolder, "NewLevel0.json");
            // Choosing Surface in the first dropdown writes sideSurfaceFillingParamID 8 to the
            // level file, and one undo removes it from the file again.
            Assert.Equal("Surface", All(editor.Run("click Selection_Button 3\nframe\nchoose Dropdown Surface\nframe\nscreen"), "DropdownField Dropdown \"([^\"]*)\"")[0]);
            Assert.Contains("\"sideSurfaceFillingParamID\":8", File.ReadAllText(level));
            editor.Run("click Button_UndoRedo 1\nframe 2");
            Assert.DoesNotContain("\"sideSurfaceFillingParamID\":8", File.ReadAllText(level));
            editor.Run("click Selection_Button 3\nframe\nchoose Dropdown Surface 2\nframe"); // the forward filling's dropdown, named as the side one's
            Assert.Contains("\"forwardSurfaceFillingParamID\":8", File.ReadAllText(level));

            // a free column's int (generation seed; bad input reverts) and enum (length mode) fields
            screen = editor.Run("tap ESCAPE\nframe\nclick .Icon_Column\nframe\nclick .Icon_Beam\nframe\npoint 6 0 -2\nframe\ntap LEFT_CLICK\npoint 6 0 0\nframe\ntap LEFT_CLICK\nframe 3\ntap ESCAPE\nframe 2\n" +
                "click Selection_Button 5\nframe\ntype TextField 7\nframe\ntype TextField seven\nframe\nscreen");
            // seven is rejected, so 7 stays shown and saved, and three column element instances
            // are in the dump.
            Assert.Equal("7", All(screen, "TextField TextField \"([^\"]*)\"")[0]);
            Assert.Equal(3, All(screen, "(ScpColumnElementInstance)").Length);
            Assert.Contains("\"generationSeed\":7,", File.ReadAllText(level));
            screen = editor.Run("choose Dropdown MIDDLE\nframe\nscreen");
            // In MIDDLE mode an element instance sits at (6, 0, -1), midway between the endpoints,
            // with length 2 across the two-unit span.
            Assert.Contains("ScpColumnElementInstance \"DesignItemSpawner-1\" id -1 at (6, 0, -1) mesh (0.2, 0.2, 2)", screen);
            screen = editor.Run("click Button_UndoRedo 1\nframe 2\nclick Selection_Button 5\nframe\nscreen");
            // After one undo the mode is back to FULL_LENGTH while the seed stays 7, so the
            // dropdown change was its own step.
            Assert.Equal(new[] { "7", "FULL_LENGTH" }, new[] { All(screen, "TextField TextField \"([^\"]*)\"")[0], All(screen, "DropdownField Dropdown \"([^\"]*)\"")[0] });
        }

        /// <summary>
        /// Root card labels in display order; the scripts number cards from one, so card 1 is
        /// Floors and card 12 is Thick column.
        /// </summary>
        private const string RootCards = "Floors Objects Surface Wall Door Window Stair Steep stair Roof RoofPreview Column Thick column";

        [Fact]
        public void LibraryBrowsesFoldersStartsAToolAndDropsAssets()
        {
            using TestEditor editor = new TestEditor();
            // Cards reads only the library content area, PathBar joins the breadcrumb labels with
            // slashes, and Fillings lists every dropdown's shown text.
            string Cards(string screen) => string.Join(" ", All(Part(screen, "LibraryContent_ScrollView", "VisualElement Inspector"), "Card_Label \"([^\"]*)\""));
            string PathBar(string screen) => string.Join("/", All(screen, "Library_Path_Label \"([^\"]*)\""));
            string[] Fillings(string screen) => All(screen, "DropdownField Dropdown \"([^\"]*)\"");

            string screen = editor.Run("frame 3\nscreen");
            Assert.Equal(".../All Assets", PathBar(screen));
            Assert.Equal(RootCards, Cards(screen));

            screen = editor.Run("click Button_Container_Library_Card 1\nframe\nscreen");
            Assert.Equal(".../All Assets/Floors", PathBar(screen));
            Assert.Equal("Floor", Cards(screen));
            // Clicking the only card inside Floors starts the floor tool, which the dump shows by
            // that tool button being active.
            Assert.Matches("IconButton_Actif\\s+VisualElement ToolButton_Icon .Icon_Floor\n", editor.Run("click Button_Container_Library_Card 1\nframe\nscreen"));
            // Path label 2 goes back to All Assets; path label 1 goes one level up, where the only
            // card is All Assets.
            Assert.Equal(RootCards, Cards(editor.Run("click Button_Library_Path_Label 2\nframe\nscreen")));
            Assert.Equal("All Assets", Cards(editor.Run("click Button_Library_Path_Label 1\nframe\nscreen")));

            // Card 1 re-enters All Assets and card 3 starts a tool that draws from (0, 0, 0) to
            // (4, 0, 0). Its row is then selected to read its three filling dropdowns.
            screen = editor.Run("click Button_Container_Library_Card 1\nframe\nclick Button_Container_Library_Card 3\nframe\npoint 0 0 0\nframe\ntap LEFT_CLICK\n" +
                "point 4 0 0\nframe\ntap LEFT_CLICK\nframe 3\ntap ESCAPE\nframe 2\nclick Selection_Button 3\nframe\nscreen");
            Assert.Equal(new[] { "Wall", "Surface", "Surface" }, Fillings(screen));
            // Dropping library item 2 on the second frame slot turns the third dropdown to Wall.
            // Dropping it on the edit window while pointing at (2, 1, 0) turns the remaining
            // Surface one to Wall.
            Assert.Equal(new[] { "Wall", "Surface", "Wall" }, Fillings(editor.Run("drag Draggable 2 FrameSlot_Button 2\nframe\nscreen")));
            Assert.Equal(new[] { "Wall", "Wall", "Wall" }, Fillings(editor.Run("point 2 1 0\nframe\ndrag Draggable 2 EditWindow_HoverTrigger\nframe\nscreen")));

            // door and window designs, stair, roof and column presets and design items each start their tool with that asset
            string Start(int card) => editor.Run($"tap CANCEL\nframe\nclick Button_Container_Library_Card {card}\nframe\nscreen");
            Assert.Contains("ScpDoor \"Door-1\"", Start(5));
            Assert.Contains("ScpWindow \"Window-1\"", Start(6));
            Assert.Contains("StairPreviewPoint0Gizmo", Start(8));
            Assert.Matches("IconButton_Actif\\s+VisualElement ToolButton_Icon .Icon_Roof\n", Start(9));
            Start(12);
            // The thick column preset places elements with a 0.3 by 0.3 cross-section between the
            // two clicks.
            Assert.Contains("mesh (0.3, 0.3, ", editor.Run("point 6 0 -2\nframe\ntap LEFT_CLICK\npoint 6 0 0\nframe\ntap LEFT_CLICK\nframe 3\nscreen"));
            // Card 2 opens Objects and its first card starts a prop preview.
            Assert.Contains("ScpPropsInstance \"PropsPreview\"", editor.Run("tap CANCEL\nframe\nclick Button_Container_Library_Card 2\nframe\nclick Button_Container_Library_Card 1\nframe\nscreen"));
        }

        [Fact]
        public void TextureItemLibraryListsEachMaterialsItemsInItsFolder()
        {
            using TestEditor editor = new TestEditor();
            // Reads card labels only from the texture elements area, which appears after switching
            // the importer to texture geometry data.
            string Cards(string screen) => string.Join(" ", All(Part(screen, "TextureElements_Container", "TextureGeometryContentWindow"), "Card_Label \"([^\"]*)\""));
            string screen = editor.Run("frame 3\nchoose ImporterSwitcher_Dropdown TEXTURE_GEOMETRY_DATA\nframe\nscreen");
            // The script numbers the texture cards after the main library's cards, so mainCards +
            // 1 and mainCards + 2 address the texture area's first two cards.
            int mainCards = All(Part(screen, "LibraryContent_ScrollView", "VisualElement Inspector"), "Card_Label \"([^\"]*)\"").Length;
            Assert.Equal("Debug Normal", Cards(screen));
            Assert.Equal("Default_Standard", Cards(editor.Run($"click Button_Container_Library_Card {mainCards + 2}\nframe\nscreen")));
            Assert.Equal("Default", Cards(editor.Run($"click Button_Container_Library_Card {mainCards + 1}\nframe\nscreen")));
        }

        [Fact]
        public void SaveLevelPanelSavesLoadsAndExports()
        {
            using TestEditor editor = new TestEditor();
            string level = Path.Combine(editor.LevelsFolder, "NewLevel0.json");
            editor.Run("frame 3");
            // The level file as first saved, with nothing drawn, is kept so it can be written back
            // later.
            string emptyLevel = File.ReadAllText(level);
            editor.Run(Walls);
            // Deleting the file makes the save icon's effect visible: it must write the file anew
            // with the drawn walls.
            File.Delete(level);
            editor.Run("click .Icon_Save\nframe");
            Assert.Contains("\"wallsKeyInfos\":[{", File.ReadAllText(level));

            // With the empty level back on disk, refresh and load must leave no ScpWall in the
            // scene, keep the level name, and log no errors.
            File.WriteAllText(level, emptyLevel);
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            string screen;
            try
            {
                screen = editor.Run("click RefreshProjectHierarchy_Button\nclick .Icon_Load\nframe 2\nscreen");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.DoesNotContain("[Error]", log.ToString()); // the closed level's walls generated no mesh without their surfaces
            Assert.DoesNotContain("ScpWall", screen);
            Assert.Contains("ProjectNameGeneral_Button \"NewLevel0\"", screen);

            string folder = Directory.CreateDirectory(Path.Combine(editor.Folder, "export")).FullName;
            // The file command supplies the folder used by the export icon, which writes
            // NewLevel0.usda there.
            editor.Run($"file {folder}\nclick .Icon_Export\nframe");
            Assert.True(File.Exists(Path.Combine(folder, "NewLevel0.usda")));
        }

        [Fact]
        public void LinkPortsOfTheSelectionShowFoldAndLoseAPortOrTheLink()
        {
            // Selects the first wall, then right-clicks with shift held to show its link ports.
            const string ShowPorts = Walls + "click Selection_Button 3\nframe\npress SHIFT\nframe\ntap RIGHT_CLICK\nrelease SHIFT\nframe\n";
            using (TestEditor deleting = new TestEditor())
            {
                // A separate editor deletes the whole link. The wall mesh length then reads 4
                // instead of the 4.15 it has while linked.
                string deleted = deleting.Run(ShowPorts + "click LinkPortPreview_Button\nclick DeleteLink_Button\nframe 2\nscreen");
                Assert.DoesNotContain("LinkName_Label", deleted);
                Assert.Equal("4, 2.5, 0.3", Walls3D(deleted)[0]);
            }
            using TestEditor editor = new TestEditor();
            string screen = editor.Run(ShowPorts + "screen");
            Assert.Contains("Button LinkPortPreview_Button \"1\"", screen);

            screen = editor.Run("click LinkPortPreview_Button\nframe\nscreen");
            // The preview names point b of the wall's base segment with a number. The link name is
            // upper-case letters and underscores with a number in parentheses, and its fold button
            // shows +.
            Assert.Matches("LinkPortName_Label \"wall_base_segment_point_b \\(\\d+\\)\"", screen);
            Assert.Matches("LinkName_Label \"[A-Z_]+\\(\\d+\\)\"\\s+Button FoldLink_Button \"\\+\"", screen);
            // Unfolding lists ports for both segment ends, a and b.
            Assert.Equal(2, All(editor.Run("click FoldLink_Button\nframe\nscreen"), "PortName_Label \"(wall_base_segment_point_[ab])").Distinct().Count());

            // Removing the first port leaves no preview and no link, and the length returns to 4
            // as after deleting the link.
            screen = editor.Run("click RemovePortFromLink_Button 1\nframe 2\nscreen");
            Assert.DoesNotContain("LinkPortPreview_Button", screen);
            Assert.DoesNotContain("LinkName_Label", screen);
            Assert.Equal("4, 2.5, 0.3", Walls3D(screen)[0]);
        }

        [Fact]
        public void ProfilerListsFramesAndNestedMeasurements()
        {
            using TestEditor editor = new TestEditor();
            // The profiler is opened before the walls are drawn. Opening a frame foldout must show
            // its time in ms and a measurement foldout inside it.
            string screen = editor.Run("frame 3\ntap PROFILER\n" + Walls + "choose FrameElement_Foldout true\nframe\nscreen");
            Assert.Matches("Foldout FrameElement_Foldout \"Frame \\d+ \\([\\d.]+ms\\)\" open\\s+Foldout MeasurementElement_Foldout", screen);
            // The backreference requires a measurement foldout indented two spaces deeper than the
            // line before it, that is, nested in it.
            Assert.Matches("\\n( +)Foldout MeasurementElement_Foldout [^\\n]*\\n\\1  Foldout MeasurementElement_Foldout", screen);

            // A second PROFILER tap closes the panel.
            Assert.DoesNotContain("Profiler_Element", editor.Run("tap PROFILER\nframe\nscreen"));
        }

        [Fact]
        public void TutorialPagesToItsEndAndStaysDone()
        {
            using TestEditor editor = new TestEditor();
            // Close_Button on page 1 of 2 moves to page 2, and Next on the last page removes the
            // tutorial.
            Assert.Contains("Pagination_Label \"1/2\"", editor.Run("frame 3\nscreen"));
            Assert.Contains("Pagination_Label \"2/2\"", editor.Run("click Close_Button\nframe\nscreen"));
            Assert.DoesNotContain("Tutorials_Parent", editor.Run("click Next_Button\nframe\nscreen"));

            using TestEditor restarted = new TestEditor(editor.Folder);
            // A new editor on the same folder shows no tutorial, so completion is stored in that
            // folder.
            Assert.DoesNotContain("Tutorials_Parent", restarted.Run("frame 3\nscreen"));
        }

        [Fact]
        public void EditWindowKeepsWhetherTheMouseIsOverTheScene()
        {
            // The flag is only kept (RayCastingHelper.IsMouseOverUI does not read it): read where it is kept.
            using TestEditor editor = new TestEditor();
            // Reads the private static field by reflection, so the lookup depends on the field
            // keeping the name isMouseOverUI.
            System.Reflection.FieldInfo overUI = typeof(RayCastingHelper).GetField("isMouseOverUI", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            // A click on the edit window's hover trigger leaves the flag false; a click on the
            // file manager button sets it true.
            editor.Run("frame 3\nclick EditWindow_HoverTrigger");
            Assert.False((bool)overUI.GetValue(null));
            editor.Run("click OpenFileManager_Button");
            Assert.True((bool)overUI.GetValue(null));
        }
    }
}
