/// <summary>
/// Specializes ScpOptionalLibElement for design items, forwarding either an item or an integer ID.
/// </summary>
public class ScpOptionalDesignItem : ScpOptionalLibElement<ScpDesignItem, ScpDesignItemLib>
{
    public ScpOptionalDesignItem() { }
    public ScpOptionalDesignItem(ScpDesignItem designItem) : base(designItem) { }
    public ScpOptionalDesignItem(int designItemID) : base(designItemID) { }
}
