/*
 * Gives an AutoCrafter a drop target for choosing its recipe. Dropping an inventory item stores
 * that item, shows its sprite, and sets the machine's recipe by the item's name. A pointer release
 * clears all of these. Each change then calls the machine's ItemsUpdated with its inventory, so it
 * can re-evaluate. Init must link the machine before any drop or release.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BlueprintSlot : Slot, IDropHandler, IPointerUpHandler
{
	private void Start()
	{
		this.playerContRef = SkinManager.instance.playerCont;
	}

	public void Init(AutoCrafter machine)
	{
		this.linkedMachine = machine;
	}

	public void SetupImageDisplay(int itemID)
	{
		this.storedItem = DataManager.instance.GetItemByID(itemID);
		this.displayImage.sprite = this.storedItem.itemSprite;
		this.displayImage.color = Color.white;
	}

	public override void OnDrop(PointerEventData eventData)
	{
		// Drops count only while the player's inventory is open.
		if (this.playerContRef.isInventoryOpen())
		{
			ItemData droppedItem = eventData.pointerDrag.GetComponent<ItemData>();
			if (droppedItem)
			{
				// When isForRecipe is set, an item with no recipe of the same name is refused, and
				// the slot is left unchanged.
				if (this.isForRecipe && !DataManager.instance.GetRecipeByName(droppedItem.item.itemName))
				{
					return;
				}
				this.storedItem = droppedItem.item;
				this.displayImage.sprite = droppedItem.item.itemSprite;
				this.displayImage.color = Color.white;
				// Without isForRecipe, the lookup may find no recipe, and selectedRecipe then gets
				// whatever GetRecipeByName returns.
				this.linkedMachine.selectedRecipe = DataManager.instance.GetRecipeByName(storedItem.itemName);
				this.linkedMachine.ItemsUpdated(this.linkedMachine.inventoryScript.items, this.linkedMachine.inventoryScript.itemDatas);
			}
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		// Releasing on an empty slot does nothing, so the machine is not re-evaluated without
		// cause.
		if (this.storedItem)
		{
			this.storedItem = null;
			this.displayImage.sprite = null;
			this.displayImage.color = Color.clear;
			this.linkedMachine.selectedRecipe = null;
			this.linkedMachine.ItemsUpdated(this.linkedMachine.inventoryScript.items, this.linkedMachine.inventoryScript.itemDatas);
		}
	}

	public bool isForRecipe;

	public ItemBase storedItem;

	public Image displayImage;

	private AutoCrafter linkedMachine;
}
