/*
 * Inspector button that runs a delegate when clicked and has no value of its own to read or show.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpSimpleButton : ScpInspectorComponent
{
    public delegate void OnButtonClicked();
    private OnButtonClicked onButtonClicked;

    protected Button button;

    protected const string BUTTON_NAME = "Simple_Button";

    public ScpSimpleButton(OnButtonClicked onButtonClicked, List<ScpInspectorComponent> childrenComponents) : base(childrenComponents)
    {
        this.onButtonClicked = onButtonClicked;
    }

    public override EInspectorComponentType GetInspectorComponentType()
    {
        return EInspectorComponentType.SIMPLE_BUTTON;
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();

        // This relies on FindUIRefs having run first, which Initialize guarantees. Each call to
        // BindInteractions adds one more handler.
        button.clicked += () =>
        {
            // A null delegate makes a click do nothing.
            onButtonClicked?.Invoke();
        };
    }

    protected override void FindUIRefs()
    {
        base.FindUIRefs();

        button = visualElement.Q<Button>(BUTTON_NAME);
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
    }
}
