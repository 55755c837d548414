using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The recipe icon of the "Recipe" prefab: pressing it selects the recipe in its crafting window
/// and shows the tooltip. GuideUI's reward icons have no crafting window (invScript is null).
/// </summary>
public class RecipeData : MonoBehaviour, IPointerDownHandler
{
    public RecipeBase recipe;
    public InventoryScript invScript;
    public int slot;
    public Tooltip tooltip;
    public bool sortOrderSet;
    public int startingSortOrder;
    public bool isCraftable;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (invScript != null)
        {
            invScript.SelectRecipeToCraft(slot, this);
        }
        tooltip.Activate(gameObject);
    }
}
