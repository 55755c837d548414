/*
 * Drives the inventory UI as a touch player would. It presses HUD buttons, drags icons through
 * Drag's pointer-down, drag, up, drop and end-drag sequence, and taps blocks placed beside the
 * player to open their windows under UIManager.uiHolder. Assertions read InventoryScript's
 * parallel lists: items for IDs, with -1 as an empty slot, and itemDatas for amounts. Dropped
 * stacks near the player are counted by matching their sprite. The tests cover stacking and
 * overflow, what is thrown out or put back when a window closes, the bin, chest and workbench
 * windows, the tooltip's jump to a recipe, and armour kept through Restart.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The inventory's windows as a player uses them: the bag, the blocks that open a window of their
// own (bin, chest, workbench), the tooltip and the character window.
public class InventoryTests : GameTest
{
    // Stacks of the item lying in the world around the player.
    int Dropped(int itemID) => Physics2D.OverlapCircleAll(player.transform.position, 2f).Count(c => c.GetComponent<DropObject>() && c.transform.parent.GetComponent<SpriteRenderer>().sprite == Item(itemID).itemSprite);

    // Taps a block beside the player, which opens its window.
    InventoryScript OpenBlock(int itemID)
    {
        // Floor stands the player at the origin, so cell (2, 1) rests on the floor within reach.
        Floor();
        Vector2 cell = new Vector2(2, 1);
        Place(cell, itemID);
        // A 0.06 s tap opens the block's window; the chest test shows a 2 s hold breaks it
        // instead.
        Touch(Screen(cell), 0.06f);
        // The opened window is instantiated under uiHolder, and its first InventoryScript is the
        // block's inventory.
        return UIManager.uiHolder.GetComponentInChildren<InventoryScript>();
    }

    [Fact]
    public void TheInventoryOpensAndClosingItThrowsTheCraftOutputOutToThePlayersFeet()
    {
        Floor();
        Press("Hud/InventoryButton");
        Assert.True(Ui("Inventory").activeSelf);
        Assert.True(player.isInventoryOpen());
        InventoryScript output = Ui("Inventory/Crafting/Output").GetComponent<InventoryScript>();
        // AddMultipleItems takes item ID, slot and amount: four of item 5 into the output's slot
        // 0.
        output.AddMultipleItems(5, 0, 4);

        Press("Inventory/CloseButton");

        Assert.False(Ui("Inventory").activeSelf);
        Assert.False(player.isInventoryOpen());
        Assert.Equal(-1, output.items[0].itemID);
        // The four come out as a single dropped stack.
        Assert.Equal(1, Dropped(5));
        // It falls through the player, who stays on the ground and picks it up.
        Engine.Run(0.1f);
        // The drop falls through the player, whose standing height of 1.5 holds to two decimals
        // while all four are picked up.
        Assert.Equal(1.5f, player.transform.position.y, 2);
        Assert.Equal(4, Held(5));
    }

    [Fact]
    public void DraggingOntoTheToolbarStacksAndOntoAnotherItemThrowsThatOut()
    {
        // Bag slot 3 holds 4 of item 5, slot 4 holds 2 of item 0 and slot 5 holds 60 of item 5;
        // toolbar slot 0 holds 2 of item 5.
        main.AddMultipleItems(5, 3, 4);
        main.AddMultipleItems(0, 4, 2);
        main.AddMultipleItems(5, 5, 60);
        toolbar.AddMultipleItems(5, 0, 2);
        Press("Hud/InventoryButton");

        Drag(Icon(main, 3), toolbar.slots[0]);
        // The same item merges: 2 + 4 = 6.
        Assert.Equal(6, toolbar.itemDatas[0].Amount);
        Assert.Equal(-1, main.items[3].itemID);

        // Over the stack limit the rest goes to the next free slot.
        Drag(Icon(main, 5), toolbar.slots[0]);
        // 6 + 60 = 66, capped at 64, with the remaining 2 going to toolbar slot 1.
        Assert.Equal(64, toolbar.itemDatas[0].Amount);
        Assert.Equal(2, toolbar.itemDatas[1].Amount);
        Assert.Equal(-1, main.items[5].itemID);

        Drag(Icon(main, 4), toolbar.slots[0]);
        // Item 0 takes the occupied slot, and the 64 of item 5 that were there leave as one
        // dropped stack.
        Assert.Equal(0, toolbar.items[0].itemID);
        Assert.Equal(2, Icon(toolbar, 0).Amount);
        Assert.Equal(1, Dropped(5));
    }

    [Fact]
    public void AStackHeldWhileTheBagClosesGoesBackToItsSlot()
    {
        main.AddMultipleItems(5, 3, 4);
        Press("Hud/InventoryButton");
        ItemData icon = Icon(main, 3);
        var e = Pointer(icon.gameObject, icon.transform.position);

        // The bag closes between pointer down and pointer up, while the icon is held.
        icon.OnPointerDown(e);
        Press("Inventory/CloseButton");
        icon.OnPointerUp(e);

        Assert.Equal(5, main.items[3].itemID);
        // Assert.Same shows the original ItemData is reparented under slot 3 and not recreated.
        Assert.Same(icon, main.itemDatas[3]);
        Assert.Same(main.slots[3].transform, icon.transform.parent);
    }

    [Fact]
    public void WhatAFullBagCannotTakeGoesToTheToolbar()
    {
        // Every bag slot is filled with 64 of item 1, so the bag has no room left.
        for (int i = 0; i < main.items.Count; i++) main.AddMultipleItems(1, i, 64);

        // With slot -1 and no room in the bag, the two of item 5 land in toolbar slot 0.
        main.AddMultipleItems(5, -1, 2);

        Assert.Equal(5, toolbar.items[0].itemID);
        Assert.Equal(2, toolbar.itemDatas[0].Amount);
    }

    [Fact]
    public void ABinDeletesWhatIsDroppedIntoIt()
    {
        main.AddMultipleItems(5, 3, 4);
        // Block 20 opens the bin window.
        InventoryScript bin = OpenBlock(20);

        Drag(Icon(main, 3), bin.slots[0]);

        Assert.Equal(-1, main.items[3].itemID);
        Assert.Equal(-1, bin.items[0].itemID);
        // No icon is left under the bin's slot, so the stack is destroyed rather than kept.
        Assert.Equal(0, bin.slots[0].transform.childCount);
    }

    [Fact]
    public void AChestKeepsWhatIsStoredInItAndHeldBreaksDroppingIt()
    {
        main.AddMultipleItems(5, 3, 4);
        // Block 19 opens the chest window; the stack is dragged into its slot 2.
        InventoryScript chest = OpenBlock(19);
        Drag(Icon(main, 3), chest.slots[2]);
        Press("Inventory/CloseButton");
        Assert.False(player.isInventoryOpen());

        Touch(Screen(new Vector2(2, 1)), 0.06f);

        // Reopening builds a new window, so the contents asserted below come from what the chest
        // stored.
        chest = UIManager.uiHolder.GetComponentInChildren<InventoryScript>();
        Assert.Equal(5, chest.items[2].itemID);
        Assert.Equal(4, Icon(chest, 2).Amount);

        // A finger held on it breaks it, the window unopened, and what it held falls out.
        Press("Inventory/CloseButton");
        Touch(Screen(new Vector2(2, 1)), 2f);
        Assert.False(player.isInventoryOpen());
        Assert.Null(Block(new Vector2(2, 1)));
        // Walking right for 0.4 s collects both the spilled contents and the chest block itself.
        Touch(Ui("Hud/RightButton").transform.position, 0.4f);
        Assert.Equal(4, Held(5));
        Assert.Equal(1, Held(19));
    }

    [Fact]
    public void AWorkbenchOffersItsOwnRecipes()
    {
        // Two of item 12 go into bag slot 3; crafting is expected to use them up.
        main.AddMultipleItems(12, 3, 2);
        InventoryScript crafting = Ui("Inventory/Crafting/RecipeList").GetComponent<InventoryScript>();
        // Finds the recipe slot whose output is item 134, or null when the list lacks it.
        RecipeData Wrench() => crafting.slots.Select(s => s.transform.GetChild(0).GetComponent<RecipeData>()).FirstOrDefault(r => r.recipe.finalItem.item.itemID == 134);
        Press("Hud/InventoryButton");
        Press("Inventory/Crafting/Tabs/Tab1");
        // The bag's own crafting list does not offer this recipe.
        Assert.Null(Wrench());
        Press("Inventory/CloseButton");

        // Opening block 17 brings up a crafting list that includes it.
        OpenBlock(17);
        Press("Inventory/Crafting/Tabs/Tab1");
        RecipeData wrench = Wrench();
        // Pointer down on the recipe selects it, which the craft button then acts on.
        wrench.OnPointerDown(Pointer(null, wrench.transform.position));
        Press("Inventory/Crafting/CraftButton");

        InventoryScript output = Ui("Inventory/Crafting/Output").GetComponent<InventoryScript>();
        Assert.Equal(134, output.items[0].itemID);
        Assert.Equal(-1, main.items[3].itemID);
    }

    [Fact]
    public void TheTooltipGoesToTheRecipeOfAnIngredient()
    {
        Press("Hud/InventoryButton");
        Press("Inventory/Crafting/Tabs/Tab1");
        InventoryScript crafting = Ui("Inventory/Crafting/RecipeList").GetComponent<InventoryScript>();
        // First throws if no recipe in the tab produces item 11.
        RecipeData pickaxe = crafting.slots.Select(s => s.transform.GetChild(0).GetComponent<RecipeData>()).First(r => r.recipe.finalItem.item.itemID == 11);
        pickaxe.OnPointerDown(Pointer(null, pickaxe.transform.position));

        // Stone has no recipe, a stick has one (in another tab).
        Press("Inventory/Crafting/Ingredients/Ingredient0");
        // Only an ingredient that has a recipe shows the tooltip's GoToCrafting button.
        Assert.False(Ui("Tooltip/GoToCrafting").activeSelf);
        Press("Inventory/Crafting/Ingredients/Ingredient1");
        Assert.True(Ui("Tooltip/GoToCrafting").activeSelf);
        Press("Tooltip/GoToCrafting");

        // The selection moves to the recipe producing item 10, and that recipe is shown in the
        // list.
        Assert.Equal(10, crafting.selectedRecipe.finalItem.item.itemID);
        Assert.Contains(crafting.slots, s => s.transform.GetChild(0).GetComponent<RecipeData>().recipe == crafting.selectedRecipe);
    }

    [Fact]
    public void TheCharacterWindowShowsStatsAndWearsArmourThroughAReload()
    {
        // One item 57 goes into bag slot 3 before the floor is laid.
        main.AddMultipleItems(57, 3, 1);
        Floor();
        Touch(Ui("Hud/JumpButton").transform.position, 0.02f);
        // A jump and 125 s of play give "0h 2m" time played and a jump count of 1.
        Engine.Run(125f, 0.1f);
        Press("Hud/InventoryButton");
        Press("Inventory/Tabs/CharacterTab");

        // The character window is uiHolder's first child; its stats texts sit under child 1's
        // child 0.
        GameObject window = UIManager.uiHolder.transform.GetChild(0).gameObject;
        Text[] stats = window.transform.GetChild(1).GetChild(0).GetComponentsInChildren<Text>();
        Assert.Equal("Time Played: <b><color=#FFD904>0h 2m</color></b>", stats[0].text);
        Assert.Contains(stats, t => t.text == "Jump: <b><color=#FFD904>1</color></b>");
        Assert.Contains(stats, t => t.text == "Use Inventory: <b><color=#FFD904>1</color></b>");

        InventoryScript equipment = window.GetComponentInChildren<InventoryScript>();
        // Dragging into equipment slot 0 shows item 57's sprite on the player's Armour0 renderer.
        Drag(Icon(main, 3), equipment.slots[0]);

        Assert.Same(Item(57).itemSprite, GameObject.Find("Armour0").GetComponent<SpriteRenderer>().sprite);

        // Restart quits, which saves, and starts the game again; the armour must be worn once more
        // from the save.
        Restart();
        Assert.Same(Item(57).itemSprite, GameObject.Find("Armour0").GetComponent<SpriteRenderer>().sprite);
    }
}
