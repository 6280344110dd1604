/*
 * Writes a serializable object with the JSON saver into a Resources path under a temporary project
 * folder, then checks that it loads back by its Resources name. The constructor resets the engine
 * host and points it at that folder. xUnit builds a new instance for each test, so each run gets
 * its own folder, and Dispose deletes the folder afterward.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace BuildingEditor.Tests
{
    public class LibrarySaveTests : IDisposable
    {
        [Serializable]
        public class SampleLib
        {
            public string name;
            /// <summary>
            /// The round trip must keep this private, SerializeField-marked list as well as the
            /// public name, because the loaded object's IDs are compared.
            /// </summary>
            [SerializeField] private List<int> ids = new List<int>();

            public List<int> GetIDs()
            {
                return ids;
            }
        }

        private readonly string folder = Path.Combine(Path.GetTempPath(), "be-tests-" + Guid.NewGuid().ToString("N"));

        public LibrarySaveTests()
        {
            EngineHost.Reset();
            EngineHost.ProjectFolder = folder;
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SavedLibraryLoadsBackFromResources()
        {
            SampleLib lib = new SampleLib { name = "Walls" };
            lib.GetIDs().AddRange(new[] { 8, 9, 20 });

            ScpJsonSaver.SaveObjToJsonInResources(lib, "Assets/Resources/Save/SampleLib.json");

            Assert.True(File.Exists(Path.Combine(folder, "Assets", "Resources", "Save", "SampleLib.json")));
            // The load key leaves out both the Assets/Resources/ prefix and the .json extension
            // that were used when saving.
            SampleLib loaded = ScpJsonSaver.LoadSavedJsonObjectFromResources<SampleLib>("Save/SampleLib");
            Assert.Equal("Walls", loaded.name);
            Assert.Equal(new List<int> { 8, 9, 20 }, loaded.GetIDs());
        }
    }
}
