using System.Collections.Generic;
using UnityEngine.UIElements;


/// <summary>
/// Dropdown field whose options are the element names of the TLib library, looked up through
/// ScpLibManager. It reads the current selection through a getter delegate. When a name is chosen,
/// it maps that name back to a TElem and passes the element to a setter delegate.
/// </summary>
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
            // The cast assumes every element of that library is a TElem; an element of any other
            // type throws here.
            TElem elemOfType = (TElem)elem;
            options.Add(elemOfType.GetElementName());
        }

        return options;
    }

    public override string GetCurrentOptionValue()
    {
        ScpLibElement currentElement = getValueLibElement();
        if (currentElement == null)
        {
            return null;
        }
        return currentElement.GetElementName();
    }

    public override void SetCurrentOptionValue(string optionValue)
    {
        TElem selectedElement = default(TElem);
        foreach (ScpLibElement elem in ScpLibManager.GetLibOfType<TLib>().GetLibElements())
        {
            TElem elemOfType = (TElem)elem;
            // Matching is by name and stops at the first hit, so if names are duplicated the
            // earliest element wins.
            if(elemOfType.GetElementName() == optionValue)
            {
                selectedElement = elemOfType;
                break;
            }
        }
        // When no name matches, the callback receives default(TElem), which is null because TElem
        // is constrained to a class.
        onValueChangedLibElement(selectedElement);
    }

    public ScpLibElementDropdownField(GetValueLibElement getValueLibElement, OnValueChangedLibElement onValueChangedLibElement, List<ScpInspectorComponent> childrenComponents) : base(childrenComponents)
    {
        this.getValueLibElement = getValueLibElement;
        this.onValueChangedLibElement = onValueChangedLibElement;
    }
}
