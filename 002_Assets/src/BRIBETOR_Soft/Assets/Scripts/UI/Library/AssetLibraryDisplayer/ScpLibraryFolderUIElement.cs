/*
 * Shows one library folder as a clickable card in the library panel. The displayer builds one per
 * folder and wires its click to open that folder. Every lifecycle override here only defers to the
 * shared element base, so folder cards are set up, bound, refreshed and deleted exactly like asset
 * cards.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpLibraryFolderUIElement : ScpLibraryElementUIElement
{
    /// <summary>
    /// The cast throws InvalidCastException if the stored element is not a folder.
    /// </summary>
    private ScpLibraryFolder GetLibraryFolder() { return (ScpLibraryFolder)libraryAsset; }

    public ScpLibraryFolderUIElement(VisualElement rootElement, ScpLibraryFolder libraryFolder, Action onClick)
        : base(rootElement, libraryFolder, onClick) { }

    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void FindUIReferences()
    {
        base.FindUIReferences();
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
    }

    public override void Delete()
    {
        base.Delete();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
    }
}
