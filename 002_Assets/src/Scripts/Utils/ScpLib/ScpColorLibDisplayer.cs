/*
 * Scene component that holds the color library handed over during loading and saves that library
 * when the component is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScpColorLibDisplayer : MonoBehaviour
{
    [SerializeField] private ScpColorLib colorLib;
    public static ScpColorLibDisplayer GetRef()
    {
        return ScpSingletonManager.FindMBSingletonRef<ScpColorLibDisplayer>(true);
    }

    public void SetColorLib(ScpColorLib colorLib)
    {
        this.colorLib = colorLib;
    }

    private void OnDestroy()
    {
        colorLib.SaveLib();
    }
}
