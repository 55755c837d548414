/*
 * Block asset for machines, grouping recipes, a powered flag with power costs, process time,
 * input, output and fuel slot counts, sprites and tile types; WaterMachineBase builds on it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Machine_NAME", menuName = "New Item/New BaseMachine")]
public class MachineBase : BlockBase
{


    public List<MachineRecipeBase> recipes;
    public bool powered;
    public float maxPowerStorage;
    public float powerUsedPerOperation;
    public float processTime;
    public GameObject uiPrefab;

    public int inputsAmount;
    public int outputAmount;
    public int fuelSlot;
    public List<Sprite> altSprites;
    public List<TileType> tileTypes;
}
