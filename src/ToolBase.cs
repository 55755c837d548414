/*
 * Item asset for tools: the material type it suits, tool type, speed, durability, damage and
 * attack speed.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Tool_NAME", menuName = "New Item/New Tool")]
public class ToolBase : ItemBase
{
    public MaterialType efficientBlocks;
    public ToolType toolType;
    public float speedMultiplier;
    public float durability;

    public float damage;
    public float attackSpeed;
}
