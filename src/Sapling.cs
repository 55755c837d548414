/*
 * Passes sapling interaction and removal on to the TreeManager that grows it.
 */
using UnityEngine;
using UnityEngine.UI;
using BayatGames.SaveGameFree.Types;

public class Sapling : MonoBehaviour,IInteractable
{
    private TreeManager treeManager;
    public void Init(TreeManager treeManager)
    {
        this.treeManager = treeManager;
    }
    public bool Interact(ItemBase item)
    {
        treeManager.Interact();
        return false;
    }

    public void OnDisable()
    {
        treeManager.OnDisable();
    }
}
