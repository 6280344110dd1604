using System.Collections.Generic;
using UnityEngine.UIElements;


public class ScpLibElementDropdownField<TElem, TLib> : ScpDropdownField where TElem : ScpLibElement where TLib : ScpLib
{
    public delegate TElem GetValueLibElement();
    public delegate void OnValueChangedLibElement(TElem value);
    protected GetValueLibElement getValueLibElement;
    protected OnValueChangedLibElement onValueChangedLibElement;
    
    public override List<string> GetOptions()
    {
        List<string> options = new List<string>();

        foreach (ScpLibElement elem in ScpLibManager.GetLibOfType<TLib>().GetLibElements())
        {
            TElem elemOfType = (TElem)elem;
            options.Add(elemOfType.GetElementName());
        }

        return options;
    }

    public override string GetCurrentOptionValue()
    {
        ScpLibElement currentFloor = getValueLibElement();
        if (currentFloor == null)
        {
            return null;
        }
        return currentFloor.GetElementName();
    }

    public override void SetCurrentOptionValue(string optionValue)
    {
        TElem floor = default(TElem);
        foreach (ScpLibElement elem in ScpLibManager.GetLibOfType<TLib>().GetLibElements())
        {
            TElem elemOfType = (TElem)elem;
            if(elemOfType.GetElementName() == optionValue)
            {
                floor = elemOfType;
                break;
            }
        }
        onValueChangedLibElement(floor);
    }

    public ScpLibElementDropdownField(GetValueLibElement getValueLibElement, OnValueChangedLibElement onValueChangedLibElement, List<ScpInspectorComponent> childrenComponents) : base(childrenComponents)
    {
        this.getValueLibElement = getValueLibElement;
        this.onValueChangedLibElement = onValueChangedLibElement;
    }
}
