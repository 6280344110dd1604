/*
 * Wraps a composite design reference that may be absent. It is built from a design, from an ID
 * looked up once in the composite design library, or with no argument, which leaves the reference
 * null.
 */
using UnityEngine;



public class ScpOptionalCompositeDesignKeyInfos
{
    ScpCompositeDesignKeyInfos _compositeDesignKeyInfos = default;

    public ScpCompositeDesignKeyInfos GetCompositeDesignKeyInfos()
    {
        return _compositeDesignKeyInfos;
    }
    public ScpOptionalCompositeDesignKeyInfos(ScpCompositeDesignKeyInfos compositeDesignKeyInfos)
    {
        _compositeDesignKeyInfos = compositeDesignKeyInfos;
    }

    public ScpOptionalCompositeDesignKeyInfos(int compositeDesignKeyInfosID)
    {
        _compositeDesignKeyInfos = ScpLibManager.GetCompositeDesignLib().GetCompositeDesignByID(compositeDesignKeyInfosID);
    }

    public ScpOptionalCompositeDesignKeyInfos()
    {

    }
}
