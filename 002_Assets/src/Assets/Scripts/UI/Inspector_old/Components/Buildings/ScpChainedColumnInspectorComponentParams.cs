/// <summary>
/// Inspector parameters for a chained column: holds the column, gives the component the name
/// "Chained Column" and returns the prefab path of its UI.
/// </summary>
public class ScpChainedColumnInspectorComponentParams : ScpInspectorComponentParams
{
    public ScpChainedColumn chainedColumn;

    public ScpChainedColumnInspectorComponentParams(ScpChainedColumn chainedColumn)
        : base("Chained Column")
    {
        this.chainedColumn = chainedColumn;
    }

    public override string GetComponentPrefabPath()
    {
        return "Prefabs/UI/Inspector/ChainedColumnInspectorComponentPrefab";
    }
}
