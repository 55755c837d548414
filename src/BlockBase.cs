/*
 * Defines the material, collider and drop-mode enums and a block asset that extends the base item
 * with health, break time, collider, drop mode, transparency and alternate drops.
 */
using System.Collections.Generic;
using UnityEngine;
public enum MaterialType { Rock, Wood, Metal, Leaf, Web, Container };

public enum ColliderType { Box, Triangle, None};
public enum BlockDropMode { NormalMode, AltMode, Both, None };

[CreateAssetMenu(fileName = "Block_NAME", menuName = "New Item/New Block")]
public class BlockBase : ItemBase
{
    public float blockHealth;
    public float breakTime;
    public MaterialType materialType;
    public ColliderType colliderType;
    public BlockDropMode blockDropMode;
    /// <summary>
    /// The range attribute only bounds the inspector slider to zero through one; values assigned
    /// from code are not clamped.
    /// </summary>
    [Range(0, 1)]
    public float transparency;
    public bool isTrigger;
    [Tooltip("The amount is the chance of the alt item dropping")]
    public List<ItemAndAmount> altDropItems = new List<ItemAndAmount>();
}
