/*
 * Keeps at most one openable from a list open, and the button at the same index selects it. Setup,
 * run from Start, adds the click listeners and applies defaultOpenableIndex. Every selection then
 * goes through SelectOpenable to RefreshUI, which closes every other openable, opens the chosen
 * one, tints its button green and tints the rest white.
 */
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;
using UnityEngine.UI;
public class ScpOpenableSwitcher : MonoBehaviour
{
    //A Monobehaviour class that manages a set of ScpOpenables and allows switching between them by clicking on buttons
    [SerializeField] List<ScpOpenable> openables = new List<ScpOpenable>();
    [SerializeField] List<Button> openableButtons = new List<Button>();
    int currentOpenableIndex = 0;
    [SerializeField] int defaultOpenableIndex = 0;

    protected void Start()
    {
        Setup();
    }

    public void Setup()
    {
        currentOpenableIndex = defaultOpenableIndex;

        // Only indices present in both lists are paired, so extra openables or buttons are
        // ignored.
        for (int i = 0; i < openables.Count && i < openableButtons.Count; i++)
        {
            // The loop variable is copied so that each lambda captures its own index; capturing i
            // directly would give every listener the final value.
            int isave = i;
            openableButtons[i].onClick.AddListener(() => OnBtnPressed(isave));
        }
        RefreshUI();
    }

    public void RefreshUI()
    {
        for (int i = 0; i < openables.Count && i < openableButtons.Count; i++)
        {
            if (openables[i] == null)
            {
                Log.Warning("No openable found at index " + i);
            }
            else
            {
                if (i != currentOpenableIndex)
                {
                    openables[i].Close();
                    RefreshBtnApparence(i, false);
                }
                else
                {
                    openables[i].Open();
                    RefreshBtnApparence(i, true);
                }
            }
        }
    }

    public void RefreshBtnApparence(int buttonIndex, bool selectedState)
    {
        if (selectedState)
        {
            openableButtons[buttonIndex].GetComponent<Image>().color = Color.green;
        }
        else
        {
            openableButtons[buttonIndex].GetComponent<Image>().color = Color.white;
        }
    }
    public void SelectOpenable(int newIndex)
    {
        currentOpenableIndex = newIndex;
        RefreshUI();
    }

    public void OnBtnPressed(int indexBtn)
    {
        SelectOpenable(indexBtn);
    }
}
