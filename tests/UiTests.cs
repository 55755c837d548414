/*
 * Drives the player's hand, inventory, crafting and movement through taps and drags on the scene,
 * as GameTest's Touch, Drag and Press deliver them. Touch takes a screen point and a hold time: a
 * 0.1 s touch places a block, a 0.06 s touch opens a machine, a 2.5 s hold breaks a block, and on
 * HUD buttons the time is how long the button is held. Each test then reads the result from the
 * inventories, WorldManager's layer lookups or the player's transform.
 */
using UnityEngine;
using Xunit;

// The player's hand and the screen's views, driven through the scene prefab as a player would:
// touches at screen points, pointer events on the UI as the event system delivers them.
public class UiTests : GameTest
{
    void OpenInventory() => Press("Hud/InventoryButton");

    [Fact]
    public void TapPlacesTheHeldBlockAndHoldingBreaksIt()
    {
        Floor();
        toolbar.AddItem(0, 0, -1);
        Hold(0);
        Vector2 cell = new Vector2(2, 1);

        Touch(Screen(cell), 0.1f);
        // The block is looked up on layer 26; the next test shows that picking Layer2 moves
        // placement to layer 27.
        GameObject block = WorldManager.instance.GetObjectFromPosition(cell, 26);
        Assert.Equal("Stone", block.name);
        // After one block is placed, toolbar slot 0 must hold 1.
        Assert.Equal(1, toolbar.itemDatas[0].Amount);

        // A 2.5 s hold on the same cell breaks the block: the lookup is empty and the object is
        // destroyed (Unity's == null).
        Touch(Screen(cell), 2.5f);
        Assert.Null(WorldManager.instance.GetObjectFromPosition(cell, 26));
        Assert.True(block == null);
    }

    [Fact]
    public void APickedLayerIsTheOneATapPlacesOn()
    {
        Floor();
        Hold(0);
        Vector2 cell = new Vector2(2, 1);

        // Pressing Layer2 before tapping moves placement from layer 26 to layer 27.
        Press("LayerPanel/Layers/Layer2");
        Touch(Screen(cell), 0.1f);

        Assert.Null(WorldManager.instance.GetObjectFromPosition(cell, 26));
        Assert.Equal("Stone", WorldManager.instance.GetObjectFromPosition(cell, 27).name);
    }

    [Fact]
    public void DraggingAnIconMovesTheStackToAnotherSlot()
    {
        OpenInventory();
        ItemData icon = Icon(main, 0);

        // Bag slot 0 starts with 3 of item 53. The drag empties slot 0 (ID -1) and moves that same
        // icon object, with its amount, to slot 5.
        Drag(icon, main.slots[5]);

        Assert.Equal(-1, main.items[0].itemID);
        Assert.Equal(53, main.items[5].itemID);
        Assert.Same(icon, Icon(main, 5));
        Assert.Equal(3, main.itemDatas[5].Amount);
    }

    [Fact]
    public void TheSplitPanelHalvesAStack()
    {
        OpenInventory();
        // With 3 already in bag slot 0, adding 1 makes 4, which the split panel halves into 2 in
        // slot 1 and 2 in slot 2.
        main.AddMultipleItems(53, 0, 1);
        InventoryScript split = Ui("Inventory/Split").GetComponent<InventoryScript>();

        Drag(Icon(main, 0), split.slots[1]);
        Engine.Run(0.2f);

        Assert.Equal(2, split.itemDatas[1].Amount);
        Assert.Equal(2, split.itemDatas[2].Amount);
    }

    [Fact]
    public void TheSplitPanelSplitsOffItsAmountOnce()
    {
        OpenInventory();
        main.AddMultipleItems(53, 0, 7);
        InventoryScript split = Ui("Inventory/Split").GetComponent<InventoryScript>();
        Drag(Icon(main, 0), split.slots[0]);
        Engine.Run(0.2f);
        // First drop: 3 + 7 = 10, and 1 is split off into slot 2, leaving 9 in slot 0.
        Assert.Equal(1, split.itemDatas[2].Amount);

        main.AddMultipleItems(53, 0, 5);
        Engine.Frame();
        Drag(Icon(main, 0), split.slots[0]);
        Engine.Run(0.2f);
        // Second drop: 9 + 5 = 14 in slot 0, and slot 2 stays at 1, so no second split took place.
        Assert.Equal(14, split.itemDatas[0].Amount);
        Assert.Equal(1, split.itemDatas[2].Amount);
    }

    [Fact]
    public void CraftingARecipePutsItsProductInTheOutputSlot()
    {
        main.AddMultipleItems(4, -1, 1);
        OpenInventory();
        InventoryScript crafting = Ui("Inventory/Crafting/RecipeList").GetComponent<InventoryScript>();
        RecipeData planks = crafting.slots[0].transform.GetChild(0).GetComponent<RecipeData>();
        Assert.Equal("Oak Planks", planks.recipe.finalItem.item.itemName);

        // Selecting the recipe with pointer-down and then clicking Craft uses up all of item 4, so
        // FindItemSlot returns -1 and the output holds 4 Oak Planks.
        planks.OnPointerDown(Pointer(null, crafting.slots[0].transform.position));
        Ui("Inventory/Crafting/CraftButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

        InventoryScript output = Ui("Inventory/Crafting/Output").GetComponent<InventoryScript>();
        Assert.Equal("Oak Planks", output.items[0].itemName);
        Assert.Equal(4, output.itemDatas[0].Amount);
        Assert.Equal(-1, main.FindItemSlot(4));
    }

    [Fact]
    public void TappingAMachineOpensItsWindowAndAnItemDroppedInGoesIn()
    {
        Floor();
        Vector2 cell = new Vector2(2, 1);
        // SpawnTile puts block 13 on layer 26 directly instead of placing it with a tap.
        WorldManager.instance.SpawnTile(cell, Item(13), 26);
        main.AddMultipleItems(4, 10, 2);

        Touch(Screen(cell), 0.06f);
        Assert.True(player.isInventoryOpen());
        InventoryScript window = UIManager.uiHolder.GetComponentInChildren<InventoryScript>();
        Assert.NotNull(window);

        Drag(Icon(main, 10), window.slots[0]);

        // The dropped item goes straight into the saved machine record: entry [1] at this cell
        // gets item 4 with quantity 2, and bag slot 10 is empty.
        InventoryData input = GameManager.instance.savedList.savableBlocks.baseMachineDictionary[1][(Vector3)cell].inputItems[0];
        Assert.Equal(4, input.itemID);
        Assert.Equal(2, input.quantity);
        Assert.Equal(-1, main.items[10].itemID);
    }

    [Fact]
    public void TheOnScreenButtonsWalkAndJump()
    {
        Floor();
        float x = player.transform.position.x, y = player.transform.position.y;

        // Holding RightButton for 0.5 s must move the player more than one unit; a 0.1 s press on
        // JumpButton must lift it more than half a unit.
        Touch(Ui("Hud/RightButton").transform.position, 0.5f);
        Assert.True(player.transform.position.x > x + 1);

        Touch(Ui("Hud/JumpButton").transform.position, 0.1f);
        Assert.True(player.transform.position.y > y + 0.5f);
    }
}
