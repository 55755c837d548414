/*
 * Reports the removal of a tree's anchor or root log to its TreeManager, except after the
 * application has begun quitting.
 */
using UnityEngine;
using UnityEngine.UI;
using BayatGames.SaveGameFree.Types;

public class Log : MonoBehaviour
{
    private TreeManager treeManager;
    bool shutdown = false;

    public void Init(TreeManager manager)
    {
        treeManager = manager;
    }

    void OnDisable()
    {
        if(treeManager != null && !shutdown)
        {
            treeManager.LogDestroyed(gameObject);
        }
        Destroy(this);
    }

    private void OnApplicationQuit()
    {
        shutdown = true;
    }
}
