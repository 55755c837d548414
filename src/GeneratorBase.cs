/*
 * Block asset for generators, pairing a list of machine recipes with power storage, transfer rate,
 * input count, energy per tick, tick speed, sprites and tile types.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Generator_NAME", menuName = "New Item/New Machine/New Generator")]
public class GeneratorBase : BlockBase
{
    public List<MachineRecipeBase> recipes;
    public float maxPowerStorage;
    public float transferRate;
    public GameObject uiPrefab;
    public int inputsAmount;
    public float energyGeneratedPerTick;
    public float tickSpeed;
    public List<Sprite> altSprites;
    public List<TileType> tileTypes;
}
