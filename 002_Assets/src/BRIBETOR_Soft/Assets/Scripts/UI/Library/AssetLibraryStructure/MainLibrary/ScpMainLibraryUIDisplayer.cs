/*
 * Opens the main library at its first root element, used as the current folder when it is a
 * folder, and then redraws the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpMainLibraryUIDisplayer : ScpLibraryUIDisplayer
{
    public override void Initialize()
    {
        base.Initialize();

        // Throws if the library has no root elements. If the first root element is not a folder,
        // the result is null and the root list is shown.
        currentFolder = currentLibrary.GetRootLibraryElements()[0] as ScpLibraryFolder;
        RefreshUI();
    }

    protected override List<ScpLibraryElement> GetCurrentlyDisplayedLibraryElements() {
        return base.GetCurrentlyDisplayedLibraryElements();
    }
}
