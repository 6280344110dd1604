// Stand-in for the Standalone File Browser package (SFB), an outside Unity plugin showing native dialogs, not available here.
using System.Collections.Generic;
using UnityEngine;

namespace SFB
{
    // No dialog is shown: each call takes the next answer queued by the host; none queued (or an empty one) means cancelled.
    public static class StandaloneFileBrowser
    {
        private static readonly Queue<string> queuedAnswers = new Queue<string>();

        static StandaloneFileBrowser()
        {
            EngineHost.Resetting += queuedAnswers.Clear;
        }

        public static void HostQueueAnswer(string path)
        {
            queuedAnswers.Enqueue(path);
        }

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            if (queuedAnswers.Count == 0)
            {
                return new string[0];
            }
            string answer = queuedAnswers.Dequeue();
            return string.IsNullOrEmpty(answer) ? new string[0] : new[] { answer };
        }
    }
}
