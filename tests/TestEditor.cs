using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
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
            ProjectStatics.Restore();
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

    // Each start of the program is a new process: the project's static fields are put back as they were first initialized
    // (collections emptied), so that one test's levels, selections and managers don't leak into the next.
    internal static class ProjectStatics
    {
        private static readonly List<(FieldInfo field, object value)> initial = Capture();

        private static List<(FieldInfo, object)> Capture()
        {
            List<(FieldInfo, object)> fields = new List<(FieldInfo, object)>();
            foreach (Type type in typeof(ScpLevelManager).Assembly.GetTypes())
            {
                if (type.IsGenericTypeDefinition)
                {
                    continue;
                }
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsLiteral)
                    {
                        fields.Add((field, field.GetValue(null)));
                    }
                }
            }
            return fields;
        }

        public static void Restore()
        {
            foreach ((FieldInfo field, object value) in initial)
            {
                if (field.IsInitOnly)
                {
                    if (field.GetValue(null) is IList list && !list.IsFixedSize)
                    {
                        list.Clear();
                    }
                    (field.GetValue(null) as IDictionary)?.Clear();
                    continue;
                }
                object fresh = value;
                if (value is IEnumerable && !(value is string) && value.GetType().GetConstructor(Type.EmptyTypes) != null)
                {
                    fresh = Activator.CreateInstance(value.GetType());
                }
                field.SetValue(null, fresh);
            }
        }
    }
}
