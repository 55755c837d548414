using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "RECIPE_NAME", menuName = "New Item/New Recipe")]
public class RecipeBase : ScriptableObject
{
    public RecipeCatagory catagory;
    [Space(10)]
    public List<ItemAndAmount> recipeItems; // List of items needed to craft this item

    [Space(10)]
    [Header("Outcome of recipe")]
    public ItemAndAmount finalItem; // Ths will be the base scriptable object of the final product
    public RecipeData recipeData;
    public bool requiresWorkbench;
    /// <summary>
    /// Lower numbers sort nearer the top of the crafting window.
    /// </summary>
    [Tooltip("The lower the number the closer to the top of the crafting window")]
    public int sortOrder;
}
[System.Serializable]
public class SlotItems
{
    public List<ItemBase> slotVariants = new List<ItemBase>();
}
[System.Serializable]
public class SlotAmounts
{
    public List<int> slotVariantAmounts = new List<int>();
}
