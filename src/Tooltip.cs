/*
 * Shows a single tooltip panel, found by name at Start, describing an item. Activate reads the
 * item from the first of ItemData, RecipeData or IngredientSlot found on the given object. It then
 * builds a rich-text name and description, adding durability for tools and weapons that carry
 * metadata. For an ingredient that RecipeManager reports as craftable, it also shows a button
 * whose press asks RecipeManager to go to crafting that item. If the object is null or has none of
 * these components, the item from the previous call is shown.
 */
using UnityEngine;
using UnityEngine.UI;


public class Tooltip : MonoBehaviour
{
    private ItemBase item;
    private string data;
    private float metaData;
    private GameObject tooltip;
    private Text tooltipText;
    private GameObject itemObject;
    public static Tooltip instance;
    private bool isIngredientItem;

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        tooltip = GameObject.Find("Tooltip");
        tooltipText = tooltip.GetComponentInChildren<Text>();
        tooltip.SetActive(false);
        // The button field is set on the component and starts hidden until an ingredient
        // qualifies.
        button.SetActive(false);
    }

    public void Activate(GameObject _itemObject)
    {
        itemObject = _itemObject;
        if (itemObject != null)
        {
            isIngredientItem = false;
            if (itemObject.GetComponent<ItemData>() != null)
            {
                
                item = itemObject.GetComponent<ItemData>().item;
                metaData = itemObject.GetComponent<ItemData>().metaData;
            }
            else if (itemObject.GetComponent<RecipeData>() != null)
            {
                item = itemObject.GetComponent<RecipeData>().recipe.finalItem.item;
                // Recipe results and ingredients carry no metadata, so they get the plain text.
                metaData = -1;
            }
            else if (itemObject.GetComponent<IngredientSlot>() != null)
            {
                item = itemObject.GetComponent<IngredientSlot>().ingredientItem;
                metaData = -1;
                isIngredientItem = true;
            }
        }

        if (item != null)
        {
            ConstructDataString();
            tooltip.SetActive(true);
            tooltipText.text = data;
        }


        if (isIngredientItem && RecipeManager.instance.CheckIngredientIsCraftable(item))
        {
            ShowButton();
        }
        else if (button.activeSelf)
        {
            button.SetActive(false);
        }

    }

    public void Deactivate()
    {
        tooltip.SetActive(false);
    }

    public void ConstructDataString()
    {
        // A metaData of -1 means plain text. A tool with metaData 30 and durability 100 shows
        // "Durability: 30/100".
        if (metaData == -1)
        {
            data = "<b>" + item.itemName + "</b>\n\n<color=#000000>" + item.description + "</color>";
        }
        else if (item.itemType == ItemTypes.Tool || item.itemType == ItemTypes.WEAPONS)
        {
            ToolBase tool = item as ToolBase;
            data = "<b>" + item.itemName + "</b>\n\n<color=#000000>" + item.description + "</color>" + "\n\nDurability: " + metaData + "/" + tool.durability;
        }
        else
        {
            // Any other item with metadata only logs a warning, and its tooltip shows the plain
            // text.
            Debug.LogWarning("Item: " + item.name + " Has incorrect meta data: " + metaData);
            data = "<b>" + item.itemName + "</b>\n\n<color=#000000>" + item.description + "</color>";
        }
    }
    public GameObject button;

    void ShowButton()
    {
        button.SetActive(true);
    }

    public void PressedGoToCrafting()
    {
        RecipeManager.instance.GoToCraftIngredient(item);
    }
}
