using UnityEngine;
public enum ItemTypes {NULL, Currency, Food, Ore, Block, Plant, Machine, ItemTransfer, Container, Generator, Electric, Food4, Item, Tool, Sapling, Decorative, Resolution, CONSUMABLE, WEAPONS };
public enum ToolType {None, Hammer, Axe, Pickaxe, Shovel, Drill, Sword, Tongs, BUCKET };



[CreateAssetMenu(fileName = "Base_NAME", menuName = "New Item/Base Item" )]
public class ItemBase : ScriptableObject
{
    /// <summary>
    /// Numeric identity of the item.
    /// </summary>
    public int itemID;
    public string itemName; // inventory item name
    public Sprite itemSprite; // item icon
    public ItemTypes itemType; // type of item, tool, block etc
    public int stackLimit; // stack limit pf item
    public string description; // details of item

    /// <summary>
    /// Time the item lasts as fuel.
    /// </summary>
    public float burnTime;
}
