/*
 * Grows one tree from a sapling and keeps the tree's entry in GameManager's treeDictionary in step
 * with the world. Init or InitFromFile binds the sapling, the anchor block, and any saved root log
 * and leaves. A once-a-second timer counts growth until CreateTree spawns log and leaf tiles and
 * attaches Leaf scripts. The Log, Leaf and Sapling components call back when their blocks go away,
 * which cancels growth, starts leaf decay or removes saved data. A leaf's position in leafScripts
 * selects its flag in the saved infectedLeaves list. The shutdown flag stops OnDisable from
 * tearing the tree down once the tree has grown, been loaded, or the game is quitting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BayatGames.SaveGameFree.Types;

public class TreeManager : MonoBehaviour
{
    GameObject Sapling;
    public TreeBase tree;
    public Vector2 position;

    private float growthAmount;
    /// <summary>
    /// This holds only until Init or InitFromFile sets the real growth time.
    /// </summary>
    private float growthTime = 9999f;
    private int layer = (int)LayerTypes.FRONT_BLOCK;
    List<GameObject> leaves = new List<GameObject>();
    List<GameObject> logs = new List<GameObject>();
    List<Leaf> leafScripts = new List<Leaf>();
    private GameObject rootLog;
    private List<bool> infectedLeaves = new List<bool>();
    private string treeName;
    private int treeID;
    private int treeNum;

    private SavableTree savedTree;
    GameObject anchor;
    bool shutdown = false;

    private ParticleSystem particleSyst;

    public void Awake()
    {
        // Init and InitFromFile destroy this empty object and take the real anchor block instead.
        anchor = new GameObject();
        particleSyst = WorldManager.instance.saplingPS;
    }

    public void Interact()
    {
        particleSyst.transform.position = Sapling.transform.position;
        particleSyst.Play();
        // Each unit equals one tick of IncreaseGrowthTime, so a use saves the sapling 2 to 5
        // seconds of growth.
        growthAmount += Random.Range(2f, 5f);
    }

    public void Init(TreeBase thisTree, int treeLayer, Vector2 pos, GameObject anchorObject, GameObject sapling)
    {
        layer = treeLayer;
        tree = thisTree;
        InvokeRepeating("IncreaseGrowthTime", 1, 1);
        position = pos;
        // The float overload includes both bounds; growth ends when growthAmount reaches this
        // value.
        growthTime = Random.Range(tree.minGrowTime, tree.maxGrowTime);
        // treeID keys this tree's entry in the saved dictionary, which the later save writes look
        // up.
        treeID = Utilities.FirstFreeTree(GameManager.instance.savedList.savableBlocks.treeDictionary,0);
        gameObject.name = "Tree" + treeID + tree.name;

        GameManager.instance.savedList.savableBlocks.treeDictionary.Add(treeID, new SavableTree(growthTime, tree.name, pos, treeLayer, anchorObject.transform.position));
        Sapling = sapling;
        Sapling.AddComponent<Sapling>().Init(this);
        Destroy(anchor);
        anchor = anchorObject;

        // The anchor gets a Log so that its removal reaches LogDestroyed and can cancel growth.
        if (anchor.GetComponent<Log>() != null)
        {
            anchor.GetComponent<Log>().Init(this);
        }
        else
        {
            anchor.AddComponent<Log>().Init(this);
        }

        // The Quitting event sets shutdown, so objects torn down at exit do not cancel growth or
        // erase the save entry.
        EventManager.StartListening("Quitting", SetShutDown);
    }

    public void InitFromFile(SavableTree savedTree,int treeNum)
    {
        treeID = treeNum;
        tree = Resources.Load<TreeBase>("Items/TREES/" + savedTree.treeName);
        infectedLeaves = savedTree.infectedLeaves;
        position = savedTree.position;
        layer = savedTree.layer;

        Vector2 logVector = savedTree.rootLogPos;
        Vector2 leafVector = new Vector2(0.5f, 0.5f);
        if (savedTree.leafPositions.Count > 0)
        {
            leafVector = savedTree.leafPositions[0];
        }

        // The root log x becomes -0.5 only when LogDestroyed records a broken root log, so any
        // other value means a grown tree whose trunk still stands.
        if (logVector.x != -0.5f)
        {
            // Set first so that the Destroy(this) calls below do not trigger CancelGrowth through
            // OnDisable.
            shutdown = true;
            rootLog = WorldManager.instance.GetObjectFromPosition(savedTree.rootLogPos, savedTree.layer);
            if (rootLog != null)
            {
                rootLog.AddComponent<Log>().Init(this);
            }
            else
            {
                // If the saved root log block is gone, the tree is queued for removal and nothing
                // is bound.
                WorldManager.instance.AddTreeToBeRemoved(treeID);
                shutdown = true;
                Destroy(this);
                return;
            }

            foreach (Vector2Save pos in savedTree.leafPositions)
            {
                leaves.Add(WorldManager.instance.GetObjectFromPosition(pos, savedTree.layer));
            }
            // i advances only for leaves that were found, so it indexes the saved infectedLeaves
            // flags in the order they were saved.
            int i = 0;
            foreach (GameObject leaf in leaves)
            {
                if (leaf != null)
                {
                    if (infectedLeaves[i])
                    {
                        leafScripts.Add(leaf.AddComponent<Leaf>().Init(this, tree.silk, tree.minLeafDeacyTime, tree.maxLeafDecayTime, true));
                    }
                    else if (Random.Range(0f, tree.fruitChance) <= 1f)
                    {
                        leafScripts.Add(leaf.AddComponent<Leaf>().Init(this, tree.fruitDrop, tree.minLeafDeacyTime, tree.maxLeafDecayTime, false));
                    }
                    else if (Random.Range(0f, tree.saplingChance) <= 1f)
                    {
                        leafScripts.Add(leaf.AddComponent<Leaf>().Init(this, tree.sapling, tree.minLeafDeacyTime, tree.maxLeafDecayTime, false));
                    }
                    else
                    {
                        leafScripts.Add(leaf.AddComponent<Leaf>().Init(this, null, tree.minLeafDeacyTime, tree.maxLeafDecayTime, false));
                    }
                    i++;
                }
                else
                {
                    WorldManager.instance.AddTreeToBeRemoved(treeID);
                    shutdown = true;
                    Destroy(this);
                }
            }
        }
        else if (leafVector.x != 0.5f)
        {
            shutdown = true;
            foreach (Vector2Save pos in savedTree.leafPositions)
            {
                leaves.Add(WorldManager.instance.GetObjectFromPosition(pos, savedTree.layer));
            }
            int i = 0;
            foreach (GameObject leaf in leaves)
            {
                
                // With no saved infection flags, or a saved leaf no longer there, the leaves cannot
                // be matched, so the tree is dropped before any leaf is bound to it.
                if(infectedLeaves.Count == 0 || leaves.Contains(null))
                {
                    WorldManager.instance.AddTreeToBeRemoved(treeID);
                    shutdown = true;
                    Destroy(this);
                    return;
                }
                if (infectedLeaves[i])
                {
                    leafScripts.Add(leaf.AddComponent<Leaf>().Init(this, tree.silk, tree.minLeafDeacyTime, tree.maxLeafDecayTime, true));
                }
                else if (Random.Range(0f, tree.fruitChance) <= 1f)
                {
                    leafScripts.Add(leaf.AddComponent<Leaf>().Init(this, tree.fruitDrop, tree.minLeafDeacyTime, tree.maxLeafDecayTime, false));
                }
                else if (Random.Range(0f, tree.saplingChance) <= 1f)
                {
                    leafScripts.Add(leaf.AddComponent<Leaf>().Init(this, tree.sapling, tree.minLeafDeacyTime, tree.maxLeafDecayTime, false));
                }
                else
                {
                    leafScripts.Add(leaf.AddComponent<Leaf>().Init(this, null, tree.minLeafDeacyTime, tree.maxLeafDecayTime, false));
                }
                i++;
            }
            // The root log is already gone, so the restored leaves begin decaying at once.
            startDecay();
        }
        else
        {
            // With neither a root log nor leaves saved, the tree is still a sapling.
            Sapling = WorldManager.instance.GetObjectFromPosition(savedTree.position, savedTree.layer);
            if (Sapling != null)
            {
                Sapling.AddComponent<Sapling>().Init(this);
            }
            else
            {
                WorldManager.instance.AddTreeToBeRemoved(treeID);
                shutdown = true;
                Destroy(this);
                return;
            }
            transform.position = savedTree.position;
            growthTime = savedTree.growthTime;
            // growthAmount is not restored, so counting starts again from zero against the saved
            // growthTime.
            InvokeRepeating("IncreaseGrowthTime", 1, 1);
            Destroy(anchor);
            anchor = WorldManager.instance.GetObjectFromPosition(savedTree.anchorPos,savedTree.layer);
            anchor.AddComponent<Log>().Init(this);
            EventManager.StartListening("Quitting", SetShutDown);
        }
    }

    void SetShutDown()
    {
        shutdown = true;
    }

    void IncreaseGrowthTime()
    {
        growthAmount++;
        if (growthAmount >= growthTime)
        {
            CancelInvoke("IncreaseGrowthTime");
            CreateTree();
        }
    }

    void CreateTree()
    {
        // Set before Destroy(Sapling) so that Sapling.OnDisable, which calls this class's
        // OnDisable, does not cancel the tree.
        shutdown = true;
        int treeHeight;
        int treeWidth;

        // The int overload excludes the maximum, so heights run from minTreeHeight to
        // maxTreeHeight - 1.
        treeHeight = Random.Range(tree.minTreeHeight, tree.maxTreeHeight);
        treeWidth = Random.Range(tree.minLeafWidth, tree.maxLeafWidth);

        // Only the column above the sapling is tested; when it is blocked, CancelGrowth(false)
        // hands back a sapling item.
        if (CheckTreeSpace(treeHeight) == false)
        {
            CancelGrowth(false);
            return;
        }

        // The sapling's tile is cleared first so that the trunk cell at y = 0 counts as free.
        WorldManager.instance.RemoveTile(position,layer);
        Destroy(Sapling);
        EventManager.TriggerEventWithStringFloat("Tracking", "Trees Grown", 1);

        List<Vector2Save> leafPositions = new List<Vector2Save>();
        for (int y = 0; y <= treeHeight; y++)
        {
            // Two rolls in three change the width. Of those, 1 in 20 re-rolls it fully; otherwise
            // a roll of 1 narrows it and a roll of 2 widens it.
            int changeChance = Random.Range(0, 3);
            if (changeChance == 1 || changeChance == 2)
            {
                int change = UnityEngine.Random.Range(0, 20);
                if (change == 5)
                {
                    treeWidth = UnityEngine.Random.Range(tree.minLeafWidth, tree.maxLeafWidth);
                }
                else if (changeChance == 1)
                {
                    treeWidth -= 1;
                }
                else
                {
                    treeWidth += 1;
                }
            }

            // Integer halving makes the row symmetric: width 3 gives x from -1 to 1, and width 4
            // gives x from -2 to 2, which is five columns.
            for (int x = -(treeWidth / 2); x <= treeWidth / 2; x++)
            {
                // With height 6 and width 3, rows 4 to 6 are all leaves. Row 3 holds the root log
                // at x 0 with leaves on either side. Rows 0 to 2 are bare trunk, since side leaves
                // need y > 6/3.
                if ((x == 0 && y == treeHeight) || (y == treeHeight - 1 || y == treeHeight - 2))
                {
                    if (!WorldManager.instance.CheckSpaceOccupied(new Vector2(position.x + x, position.y + y), layer))
                    {
                        leaves.Add(WorldManager.instance.SpawnTile(new Vector2(position.x + x, position.y + y), tree.leaf, layer, false));
                    }
                }
                else if (x == 0 && y == treeHeight - 3)
                {
                    if (!WorldManager.instance.CheckSpaceOccupied(new Vector2(position.x + x, position.y + y), layer))
                    {
                        rootLog = WorldManager.instance.SpawnTile(new Vector2(position.x + x, position.y + y), tree.log, layer, false);
                        rootLog.AddComponent<Log>().Init(this);
                    }
                }
                else if (x == 0)
                {
                    if (!WorldManager.instance.CheckSpaceOccupied(new Vector2(position.x + x, position.y + y), layer))
                    {
                        logs.Add(WorldManager.instance.SpawnTile(new Vector2(position.x + x, position.y + y), tree.log, layer, false));
                    }
                }
                else
                {
                    if (y > treeHeight / 3)
                    {
                        if (!WorldManager.instance.CheckSpaceOccupied(new Vector2(position.x + x, position.y + y), layer))
                        {
                            leaves.Add(WorldManager.instance.SpawnTile(new Vector2(position.x + x, position.y + y), tree.leaf, layer, false));
                        }
                    }
                }
            }
        }

        // Every new leaf starts uninfected, and its flag, its script and its saved position are
        // added in the same order.
        foreach (GameObject leaf in leaves)
        {
            infectedLeaves.Add(false);
            if (UnityEngine.Random.Range(0f, tree.fruitChance) <= 1f)
            {
                leafScripts.Add(leaf.AddComponent<Leaf>().Init(this, tree.fruitDrop, tree.minLeafDeacyTime, tree.maxLeafDecayTime, false));
            }
            else if (UnityEngine.Random.Range(0f, tree.saplingChance) <= 1f)
            {
                leafScripts.Add(leaf.AddComponent<Leaf>().Init(this, tree.sapling, tree.minLeafDeacyTime, tree.maxLeafDecayTime, false));
            }
            else
            {
                leafScripts.Add(leaf.AddComponent<Leaf>().Init(this, null, tree.minLeafDeacyTime, tree.maxLeafDecayTime, false));
            }
            leafPositions.Add(new Vector2Save(leaf.transform.position.x, leaf.transform.position.y));
        }

        // Stores the grown shape so that InitFromFile can rebind the same blocks later.
        GameManager.instance.savedList.savableBlocks.treeDictionary[treeID].leafPositions = leafPositions;
        GameManager.instance.savedList.savableBlocks.treeDictionary[treeID].rootLogPos = rootLog.transform.position;
        GameManager.instance.savedList.savableBlocks.treeDictionary[treeID].infectedLeaves = infectedLeaves;
    }

    public void CancelGrowth(bool playerBroken)
    {
        if (logs.Count > 0)
        {
            foreach (GameObject log in logs)
            {
                WorldManager.instance.RemoveTile(log.transform.position,layer);
                Destroy(log);
            }
        }
        if (leaves.Count > 0)
        {
            foreach (GameObject leaf in leaves)
            {
                WorldManager.instance.RemoveTile(leaf.transform.position, layer);
                Destroy(leaf);
            }
        }
        // The saved entry is removed here and shutdown is set, so later disable callbacks do
        // nothing.
        GameManager.instance.savedList.savableBlocks.treeDictionary.Remove(treeID);
        shutdown = true;
        // false, which happens when space is blocked or the anchor is lost, refunds a sapling and
        // clears its tile; true, from the sapling block being broken, only destroys it.
        if (!playerBroken)
        {
            WorldManager.instance.SpawnDropObject(tree.sapling, -1f, 1, position,layer);
            WorldManager.instance.RemoveTile(Sapling.transform.position,Sapling.layer);
        }
        Destroy(Sapling);
        Destroy(gameObject);
    }

    public void LeafInfected(Leaf leaf)
    {
        // The leaf's position in leafScripts selects its flag in both the local and the saved
        // lists.
        int i = leafScripts.IndexOf(leaf);
        infectedLeaves[i] = true;
        GameManager.instance.savedList.savableBlocks.treeDictionary[treeID].infectedLeaves[i] = true;
    }

    public void LogDestroyed(GameObject log)
    {
        // Losing the anchor while the tree is still a sapling cancels growth and refunds the
        // sapling.
        if (log == anchor && rootLog == null)
        {
            CancelGrowth(false);
            return;
        }
        else if (leaves.Count > 0 && log == rootLog)
        {
            GameManager.instance.savedList.savableBlocks.treeDictionary[treeID].rootLogPos = new Vector2Save(-0.5f, -0.5f);
            startDecay();
        }
    }

    private void startDecay()
    {
        foreach (Leaf leaf in leafScripts)
        {
            leaf.Decay();
        }
    }

    public void LeafDestroyed(GameObject leaf, Leaf leafScript)
    {
        // The index is read before removal so that it still points at this leaf's saved infection
        // flag.
        int i = leafScripts.IndexOf(leafScript);
        leaves.Remove(leaf);
        leafScripts.Remove(leafScript);
        GameManager.instance.savedList.savableBlocks.treeDictionary[treeID].infectedLeaves.RemoveAt(i);
        // Only leaves that decayed on their own have their tile cleared here.
        if (leafScript.isDecayed == true)
        {
            WorldManager.instance.RemoveTile(leaf.transform.position,leaf.layer);
        }

        GameManager.instance.savedList.savableBlocks.treeDictionary[treeID].leafPositions.Remove(leaf.transform.position);

        // Once the last leaf is gone, the manager and its saved entry are removed.
        if (leaves.Count == 0)
        {
            Destroy(gameObject);
            GameManager.instance.savedList.savableBlocks.treeDictionary.Remove(treeID);
        }
    }

    private bool CheckTreeSpace(int height)
    {
        // Starts at y = 1 because the sapling's own cell is cleared when the tree grows; a height
        // of 5 tests the five cells above it.
        for (int y = 1; y <= height; y++)
        {
            if (WorldManager.instance.CheckSpaceOccupied(
                new Vector2(Sapling.transform.position.x, Sapling.transform.position.y + y),layer))
            {
                return false;
            }
        }

        return true;
    }

    public void OnDisable()
    {
        // Reached while the sapling is still growing and the game is not quitting, so the tree is
        // cancelled without a sapling refund.
        if (!shutdown)
        {
            CancelInvoke("IncreaseGrowthTime");
            CancelGrowth(true);
        }
    }
}
