/*
 * Block asset for containers, adding a slot count, a UI prefab and tile types.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Container_NAME", menuName = "New Item/New Container")]
public class ContainerBase : BlockBase
{
    public int slotCount;
    public GameObject uiPrefab;
    public List<TileType> tileTypes;
}
