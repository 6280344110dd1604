/*
 * Reads an optional --folder and a script path from the arguments, builds the scene from that
 * folder (default: the current directory), then hands each line from the script, or from standard
 * input, to one CommandRunner until the input ends or Execute returns false.
 */
using System;
using System.IO;

namespace BuildingEditorPlayer
{
    // The start: builds the editor's scene, then runs the frame loop on commands from standard input or a script file.
    public static class Program
    {
        public static int Main(string[] args)
        {
            string folder = Directory.GetCurrentDirectory();
            string script = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--folder" && i + 1 < args.Length)
                {
                    folder = Path.GetFullPath(args[++i]);
                }
                else
                {
                    // Any other argument is taken as the script, and the last one wins; a trailing
                    // "--folder" with no value after it also lands here as a script path.
                    script = Path.GetFullPath(args[i]);
                }
            }

            EditorScene.Build(folder);
            CommandRunner runner = new CommandRunner(Console.Out);
            TextReader input = script != null ? new StreamReader(script) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (!runner.Execute(line))
                {
                    break;
                }
            }
            // The exit code is 0 whether the input ran out or a command stopped the loop.
            return 0;
        }
    }
}
