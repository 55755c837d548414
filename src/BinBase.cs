/*
 * Block asset, created from the asset menu, that adds a UI prefab.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Bin_NAME", menuName = "New Item/New Machine/New Bin")]
public class BinBase : BlockBase
{
    public GameObject uiPrefab;
}
