using UnityEngine;
using Xunit;

// The machines' jobs on the game's own block prefabs, items and recipes: slots filled by dragging
// from the bag into the machine's window, as the player does.
public class MachineTests : GameTest
{
    InventoryScript Open(Vector2 cell)
    {
        Block(cell).GetComponent<IInteractable>().Interact(null);
        return UIManager.uiHolder.GetComponentInChildren<InventoryScript>();
    }

    void Put(InventoryScript window, int slot, int itemID, int amount)
    {
        main.AddMultipleItems(itemID, 10, amount);
        Engine.Frame();
        Drag(main.slots[10].transform.GetChild(0).GetComponent<ItemData>(), window.slots[slot]);
    }

    static int Count(GameObject machine, int itemID)
    {
        int n = 0;
        foreach (ItemAndAmount stack in machine.GetComponent<IIntemOutput>().GetItems())
            if (stack.item.itemID == itemID) n += stack.amount;
        return n;
    }

    [Fact]
    public void AFuelledFurnaceSmeltsWhileItsFuelBurnsAndHeatsTheCrucibleAbove()
    {
        GameObject furnace = Place(new Vector2(0, 1), 13);
        Crucible crucible = Place(new Vector2(0, 2), 22).GetComponent<Crucible>();
        Assert.True(crucible.Interact(Item(0)));
        Engine.Run(1);
        Assert.Equal(0, crucible.liquidAmount);

        InventoryScript window = Open(new Vector2(0, 1));
        Put(window, 0, 75, 2);
        Put(window, 1, 4, 1); // an oak log burns for 15 s; smelting takes 10 s
        Engine.Run(9.5f);
        Assert.Equal(0, Count(furnace, 12));
        Assert.Equal(250, crucible.liquidAmount);

        Engine.Run(1);
        Assert.Equal(1, Count(furnace, 12));
        Engine.Run(10);
        Assert.Equal(1, Count(furnace, 12));
        Assert.Equal(75, window.items[0].itemID);
    }
}
