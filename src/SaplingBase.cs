/*
 * Block asset that references the tree asset it belongs to.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Sapling_NAME", menuName = "New Item/New Sapling")]
public class SaplingBase : BlockBase
{
    public TreeBase tree;
}
