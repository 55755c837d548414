using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ItemTransfer_NAME", menuName = "New Item/New Machine/New ItemTransfer")]
public class ItemTransferBase : BlockBase
{
    public int transferRate;
    public GameObject uiPrefab;
    public bool tileable;
    public List<TileType> tileTypes;
    public float TickTime; // how often items are moved
    public int storageSlots; // amount of slots in inventory storage
    public List<Sprite> altSprites = new List<Sprite>();
}
