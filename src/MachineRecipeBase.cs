using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
[CreateAssetMenu(fileName = "MACHINE_RECIPE_NAME", menuName = "New Item/New Machine Recipe")]
public class MachineRecipeBase : ScriptableObject
{
    public float timeMultiplier;
    public float powerMultiplier;

    [Space(10)]
    public List<ItemAndAmount> recipeItems; // List of items needed to craft this item

    [Space(10)]
    [Header("Outcome of recipe")]
    public ItemAndAmount finalItem; // Ths will be the base scriptable object of the final product
    /// <summary>
    /// Extra outcomes beside finalItem.
    /// </summary>
    public List<ItemAndAmount> altItems;
}
