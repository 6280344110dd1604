using System;
using System.IO;
using BuildingEditorPlayer;
using UnityEngine;

namespace BuildingEditor.Tests
{
    // Starts the editor as Player does, in a temporary project folder holding a copy of the repository's Assets/Resources.
    public sealed class TestEditor : IDisposable
    {
        public string Folder { get; }
        public StringWriter Output { get; } = new StringWriter();
        private readonly CommandRunner runner;

        public TestEditor(string folder = null)
        {
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "be-tests-" + Guid.NewGuid().ToString("N"));
            if (folder == null)
            {
                CopyDirectory(Path.Combine(RepositoryRoot(), "Assets", "Resources"), Path.Combine(Folder, "Assets", "Resources"));
            }
            ScpStateManager.SetGameState(EGameState.NONE);
            EditorScene.Build(Folder);
            runner = new CommandRunner(Output);
        }

        public string LevelsFolder => Path.Combine(Folder, "Assets", "SoftwareData", "Levels");

        // Runs commands (one per line) and returns what they printed.
        public string Run(string commands)
        {
            int start = Output.GetStringBuilder().Length;
            foreach (string line in commands.Split('\n'))
            {
                runner.Execute(line);
            }
            return Output.ToString().Substring(start);
        }

        public string Screen()
        {
            return Run("screen");
        }

        public void Dispose()
        {
            EngineHost.Reset();
            ScpStateManager.SetGameState(EGameState.NONE);
            SignIn.SignInService.SignIn(Environment.UserName);
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        private static string RepositoryRoot()
        {
            string directory = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(directory, "BuildingEditor.sln")))
            {
                directory = Path.GetDirectoryName(directory);
            }
            return directory;
        }

        private static void CopyDirectory(string source, string target)
        {
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string destination = Path.Combine(target, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                File.Copy(file, destination);
            }
        }
    }
}
