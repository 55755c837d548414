/*
 * Asset listing items a mob can drop, each with an amount.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ItemDrops_MOB", menuName = "New Item/New MobDrop")]
public class MobDropBase : ScriptableObject
{
    public List<ItemAndAmount> dropChanceItems;
}
