// Stand-in for the Flexible Color Picker asset (FlexibleColorPicker), an outside Unity asset not available here.
using System;
using UnityEngine;
using UnityEngine.Events;

public class FlexibleColorPicker : MonoBehaviour
{
    [Serializable]
    public class ColorUpdateEvent : UnityEvent<Color>
    {
    }

    [SerializeField] private Color pickedColor = Color.white;

    public ColorUpdateEvent onColorChange = new ColorUpdateEvent();

    // Asked for the colour to show when the picker is opened.
    public Func<Color> getColorDelegate;

    public Color color
    {
        get { return pickedColor; }
        set
        {
            if (pickedColor == value)
            {
                return;
            }
            pickedColor = value;
            onColorChange?.Invoke(pickedColor);
        }
    }

    private void OnEnable()
    {
        if (getColorDelegate != null)
        {
            pickedColor = getColorDelegate();
        }
    }
}
