using UnityEngine;

[CreateAssetMenu(fileName = "Tree_NAME", menuName = "New Item/New Tree")]
public class TreeBase : ScriptableObject
{
    // items the trees drop
    public ItemBase sapling;
    public ItemBase log;
    public ItemBase leaf;
    public ItemBase silk;
    public ItemBase silkWorm;
    public BlockBase infectedLeaf;
    public ItemBase fruitDrop;

    /// <summary>
    /// Drop chances for saplings and fruit.
    /// </summary>
    public float saplingChance;
    public float fruitChance;
    //Time till it starts growing
    public int minGrowTime;
    public int maxGrowTime;
    // max ranges of tree hieght
    public int minTreeHeight;
    public int maxTreeHeight;
    // max ranges of tree leaf width
    public int minLeafWidth;
    public int maxLeafWidth;
    // max ranges of tree trunk width
    public int minTrunkWidth;
    public int maxTrunkWidth;

    //Time it takes for leaf decay
    public int maxLeafDecayTime;
    public int minLeafDeacyTime;
}
