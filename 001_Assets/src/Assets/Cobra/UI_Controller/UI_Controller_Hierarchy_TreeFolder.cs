/*
 * Expands and collapses one folder in the hierarchy tree. Each click flips paired Retracted and
 * Deployed classes on the folder element and on its children container, both found by name in the
 * attached UIDocument when the component starts.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class UI_Controller_Hierarchy_TreeFolder : MonoBehaviour
{
    private Button _TreeButton;
    private VisualElement _VEFolderTree;

    private VisualElement  _Children;

    private void Start()
    {
        var rootElement = GetComponent<UIDocument>().rootVisualElement;

        _TreeButton = rootElement.Q<Button>("Tree_Button");
        _VEFolderTree = rootElement.Q<VisualElement>("VE_Folder_Tree");
        _Children = rootElement.Q<VisualElement>("Children");

        _TreeButton.RegisterCallback<ClickEvent>(OnTreeButtonClicked);
    }

    private void OnTreeButtonClicked(ClickEvent evt)
    {
        // Only the Retracted class is checked, so a folder with neither class is treated as
        // deployed, and its first click retracts it.
        if (_VEFolderTree.ClassListContains("VE_Folder_Tree_Retracted"))
        {
            _VEFolderTree.RemoveFromClassList("VE_Folder_Tree_Retracted");
            _VEFolderTree.AddToClassList("VE_Folder_Tree_Deployed");

            _Children.RemoveFromClassList("Children_Retracted");
            _Children.AddToClassList("Children_Deployed");
        }
        else
        {
            _VEFolderTree.RemoveFromClassList("VE_Folder_Tree_Deployed");
            _VEFolderTree.AddToClassList("VE_Folder_Tree_Retracted");
          
            _Children.RemoveFromClassList("Children_Deployed");
            _Children.AddToClassList("Children_Retracted");
        }
    }
}
