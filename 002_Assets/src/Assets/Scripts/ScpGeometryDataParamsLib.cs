/// <summary>
/// Keeps ScpGeometryDataParams objects in a serialized list and exposes them to the ScpLib base as
/// plain ScpLibElement values. CanAddElement acts as a type gate for adding and removing, so other
/// element types are ignored. Adding raises the inherited maxID to the largest ID seen. GetSavedLib
/// reloads the saved copy from a fixed JSON path through ScpJsonSaver.
/// </summary>
[System.Serializable]
public class ScpGeometryDataParamsLib : ScpLib
{
    /// <summary>
    /// The field name stays as written, since it is the key Unity uses to serialize this list.
    /// </summary>
    [UnityEngine.SerializeField] System.Collections.Generic.List<ScpGeometryDataParams> geometryDataParamss = new System.Collections.Generic.List<ScpGeometryDataParams>();
    public override string GetLibPath()
    {
        return "Assets/Resources/Save/GeometryDataParamsLib.json";
    }
    public override bool CanAddElement(ScpLibElement element)
    {
        return element is ScpGeometryDataParams;
    }
    public override System.Collections.Generic.List<ScpLibElement> GetLibElements()
    {
        return geometryDataParamss.ConvertAll(x => (ScpLibElement)x);
    }
    public override void SetLibElements(System.Collections.Generic.List<ScpLibElement> elements)
    {
        // Each cast throws InvalidCastException if an element is another ScpLibElement subtype,
        // and the stored list is not changed in that case.
        geometryDataParamss = elements.ConvertAll(x => (ScpGeometryDataParams)x);
    }
    public override void AddLibElement(ScpLibElement libElementItem)
    {
        // A null argument also returns here, because the type test is false for null.
        if (!CanAddElement(libElementItem)) return;

        int elementID = libElementItem.GetElementID();
        // maxID only grows here and removal never lowers it. For example, after adding IDs 3 and 7
        // and then removing 7, maxID is still 7.
        if(elementID > maxID)
        {
            maxID = elementID;
        }

        // Duplicates are not rejected here; callers use HasSameElement beforehand if they need
        // uniqueness.
        geometryDataParamss.Add(libElementItem as ScpGeometryDataParams);
    }
    public override void RemoveLibElement(ScpLibElement libElementItem)
    {
        if (!CanAddElement(libElementItem)) return;

        var textureRecord = libElementItem as ScpGeometryDataParams;
        if (textureRecord != null && geometryDataParamss.Contains(textureRecord))
        {
            geometryDataParamss.Remove(textureRecord);
        }
    }
    public bool HasSameElement(ScpGeometryDataParams geometryDataParams)
    {
        foreach(var element in geometryDataParamss)
        {
            // A clash on either the name or the ID counts. For example, a new element with a fresh
            // ID but an existing name still returns true.
            if(element.GetElementName() == geometryDataParams.GetElementName() || element.GetElementID() == geometryDataParams.GetElementID())
            {
                return true;
            }
        }
        return false;
    }

    protected override ScpLib GetSavedLib()
    {
        return ScpJsonSaver.LoadSavedJsonObjectFromResources<ScpGeometryDataParamsLib>(GetLibPath());
    }
}
