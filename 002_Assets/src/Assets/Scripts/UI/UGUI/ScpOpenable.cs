/*
 * Shows and hides a window object, with an optional hiddenWindow that takes its place while the
 * openable is hidden. Awake opens or closes it according to shouldOpenOnStart. Open, Close and
 * Hide set both objects' active states to match the isOpen and isHidden flags.
 */
using UnityEngine;

public class ScpOpenable : ScpInputReceiverMB
{
    [Header("OPENABLE")]
    [SerializeField] protected GameObject window;
    [SerializeField] protected GameObject hiddenWindow;
    [SerializeField] bool shouldOpenOnStart = true;
    bool isHidden;
    bool isOpen;
    public bool GetIsHidden()
    {
        return isHidden;
    }
    public bool GetIsOpen()
    {
        return isOpen;
    }

    protected virtual void Awake()
    {
        if (shouldOpenOnStart)
        {
            Open();
        }
        else
        {
            Close();
        }
    }

    public virtual void Open()
    {
        // Open respects a hidden flag set earlier by Hide, so a hidden openable shows hiddenWindow
        // instead of window.
        window.SetActive(!isHidden);
        isOpen = true;
        if (hiddenWindow)
        {
            hiddenWindow.SetActive(isHidden);
        }
    }

    public virtual void Close()
    {
        window.SetActive(false);
        isOpen = false;
        if (hiddenWindow)
        {
            hiddenWindow.SetActive(false);
        }
    }

    public virtual void Hide(bool state)
    {
        isHidden = state;
        window.SetActive(!state);
        if (hiddenWindow)
        {
            hiddenWindow.SetActive(state);
        }
    }
}
