/// <summary>
/// Holds one named, ID-tagged set of parameters for geometry data: a per-zone colour delta range, a
/// height slice count, a simplify tolerance, a small-zone threshold and a target texture size. The
/// fields are Unity-serialized, so they persist with the object even though they are private. Each
/// field has a matching getter and setter with no checks, so any value, including zero or negative,
/// is accepted. ScpGeometryDataParamsLib stores these objects and finds them by ID or name.
/// </summary>
[System.Serializable]
public class ScpGeometryDataParams : ScpLibElement
{
    [UnityEngine.SerializeField] float colorDeltaRangePerZone;
    [UnityEngine.SerializeField] int heightSlicesCount;

    [UnityEngine.SerializeField] float simplifyTolerance;
    [UnityEngine.SerializeField] int smallZoneThreshold;

    /// <summary>
    /// The constructor overwrites this 50x50 default, so the default only remains when an instance
    /// is built without running that constructor.
    /// </summary>
    [UnityEngine.SerializeField] UnityEngine.Vector2Int downscaleTextureTo = new UnityEngine.Vector2Int(50, 50);
    public float GetColorDeltaRangePerZone()
    {
        return colorDeltaRangePerZone;
    }
    public void SetColorDeltaRangePerZone(float colorDeltaRangePerZone)
    {
        this.colorDeltaRangePerZone = colorDeltaRangePerZone;
    }
    public int GetHeightSlicesCount()
    {
        return heightSlicesCount;
    }
    public void SetHeightSlicesCount(int heightSlicesCount)
    {
        this.heightSlicesCount = heightSlicesCount;
    }
    public float GetSimplifyTolerance()
    {
        return simplifyTolerance;
    }
    public void SetSimplifyTolerance(float simplifyTolerance)
    {
        this.simplifyTolerance = simplifyTolerance;
    }
    public int GetSmallZoneThreshold()
    {
        return smallZoneThreshold;
    }
    public void SetSmallZoneThreshold(int smallZoneThreshold)
    {
        this.smallZoneThreshold = smallZoneThreshold;
    }
    public UnityEngine.Vector2Int GetDownscaleTextureTo()
    {
        return downscaleTextureTo;
    }
    public void SetDownscaleTextureTo(UnityEngine.Vector2Int downscaleTextureTo)
    {
        this.downscaleTextureTo = downscaleTextureTo;
    }

    /// <summary>
    /// Always returns the constant 0, so the basic parameter set is found by ID 0 rather than by
    /// name or by any stored field.
    /// </summary>
    public static int GetBasicGeometryDataParamsID()
    {
        return 0;
    }

    /// <summary>
    /// The base gets an empty string and a fresh empty list, so no two instances share one list
    /// object.
    /// </summary>
    public ScpGeometryDataParams(int id, string elementName, float colorDeltaRangePerZone, int heightSlicesCount, float simplifyTolerance, int smallZoneThreshold, UnityEngine.Vector2Int downscaleTextureTo) : base(id, elementName, "", new System.Collections.Generic.List<int>())
    {
        this.colorDeltaRangePerZone = colorDeltaRangePerZone;
        this.heightSlicesCount = heightSlicesCount;
        this.simplifyTolerance = simplifyTolerance;
        this.smallZoneThreshold = smallZoneThreshold;
        this.downscaleTextureTo = downscaleTextureTo;
    }
}
