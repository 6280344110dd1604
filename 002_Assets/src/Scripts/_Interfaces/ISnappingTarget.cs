/// <summary>
/// Something a position can snap onto (e.g. an ScpPositionLinkPort). Returned by ScpSnappingSettings.ApplySnapping so
/// that the caller can link to what it snapped on.
/// </summary>
public interface ISnappingTarget
{
}
