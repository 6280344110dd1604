using UnityEngine.UIElements;

/// <summary>
/// Sent by the ScpLibraryAssetDragManipulator to the UI element under the pointer when a dragged library asset is dropped on it.
/// </summary>
public class ScpLibraryAssetDropEvent : EventBase<ScpLibraryAssetDropEvent>
{
    private ScpLibraryAsset libraryAsset;

    public ScpLibraryAsset GetLibraryAsset()
    {
        return libraryAsset;
    }

    public static ScpLibraryAssetDropEvent GetPooled(ScpLibraryAsset libraryAsset)
    {
        ScpLibraryAssetDropEvent dropEvent = GetPooled();
        dropEvent.libraryAsset = libraryAsset;
        return dropEvent;
    }

    public ScpLibraryAssetDropEvent()
    {
        LocalInit();
    }

    protected override void Init()
    {
        base.Init();
        LocalInit();
    }

    private void LocalInit()
    {
        bubbles = true;
        tricklesDown = true;
        libraryAsset = null;
    }
}
