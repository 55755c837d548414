/*
 * A selectable ingredient entry. Selecting it broadcasts "IngredientSelected", which makes every
 * listening slot deselect. This slot then shows its outline and the tooltip, and becomes
 * RecipeManager's selected ingredient.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngredientSlot : MonoBehaviour {
    [SerializeField]
    Outline outline;
    public bool selected;
    public ItemBase ingredientItem;

    void Awake() {
        outline = gameObject.GetComponent<Outline>();
        EventManager.StartListening("IngredientSelected", DeselectIngredient);
    }

    void OnDestroy() {
        // Removes the listener so the event no longer calls into a destroyed slot.
        EventManager.StopListening("IngredientSelected", DeselectIngredient);
    }

    public void AssignIngredient(ItemBase item) {
        ingredientItem = item;
    }

    public void SelectIngredient() {
        if (!selected) {
            // Raised before OutlineOn because this slot listens too, and the event would otherwise
            // wipe its own new selection.
            EventManager.TriggerEvent("IngredientSelected");
            OutlineOn();
            Tooltip.instance.Activate(gameObject);
            RecipeManager.instance.selectedIngredient = ingredientItem;
            selected = true;
        }
    }

    public void DeselectIngredient() {
        OutlineOff();
        RecipeManager.instance.selectedIngredient = null;
        selected = false;
    }

    void OutlineOff() {
        outline.enabled = false;
    }

    void OutlineOn() {
        outline.enabled = true;
    }
}
