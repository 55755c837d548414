using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Looks up the item and recipe assets under Resources/Items and Resources/Recipes. The assets
/// themselves are handed out, never copies, because the game compares items by reference.
/// </summary>
public class DataManager : MonoBehaviour
{
    public static DataManager instance;

    private Dictionary<int, ItemBase> itemsByID = new Dictionary<int, ItemBase>();
    private Dictionary<string, ItemBase> itemsByName = new Dictionary<string, ItemBase>();
    // Keyed by the itemName of the item each recipe makes.
    private Dictionary<string, RecipeBase> recipesByName = new Dictionary<string, RecipeBase>();

    private void Awake()
    {
        instance = this;

        foreach (ItemBase item in Resources.LoadAll<ItemBase>("Items"))
        {
            itemsByID[item.itemID] = item;
            itemsByName[item.itemName] = item;
        }
        foreach (RecipeBase recipe in Resources.LoadAll<RecipeBase>("Recipes"))
        {
            recipesByName[recipe.finalItem.item.itemName] = recipe;
        }
    }

    /// <summary>
    /// -1, the empty slot, gives null.
    /// </summary>
    public ItemBase GetItemByID(int id)
    {
        itemsByID.TryGetValue(id, out ItemBase item);
        return item;
    }

    /// <summary>
    /// Takes a tile's name. Tiles the game renames ("Infested Oak Leaf", a grown plant's itemName +
    /// "Grown") are items of their own in the data.
    /// </summary>
    public ItemBase GetItemByName(string name)
    {
        itemsByName.TryGetValue(name, out ItemBase item);
        return item;
    }

    public RecipeBase GetRecipeByName(string name)
    {
        recipesByName.TryGetValue(name, out RecipeBase recipe);
        return recipe;
    }
}
