/*
 * Block asset for power storage: capacity, input and output rates, a priority, a tiling flag with
 * tile types, a UI prefab and alternate sprites.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Electric_NAME", menuName = "New Item/New Machine/New Electric")]
public class ElectricBase : BlockBase
{
    public float maxPowerStorage;
    public float inputRate;
    public float outputRate;
    public GameObject uiPrefab;
    public bool tileable;
    public List<TileType> tileTypes;
    public int priority;

    public List<Sprite> altSprites = new List<Sprite>();
}
