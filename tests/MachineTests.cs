/*
 * Exercises the machine blocks through the steps a player takes. MachineTest opens a block's
 * window by interacting with it, fills slots by dragging stacks out of the main inventory, and
 * walks the player over ejected drops. MachineTests builds each machine from its prefab ID, feeds
 * it, advances Engine time and counts what the block holds or drops. Several tests call Restart
 * midway, so the asserts after it check what came through a save and reload.
 */
using UnityEngine;
using Xunit;

// Helpers for the machine and power tests: a block's window opened as a tap opens it, slots filled
// by dragging a stack from the bag, as the player does.
public abstract class MachineTest : GameTest
{
    /// <summary>
    /// Calls Interact on the block's IInteractable with the item as the one in hand; the barrel,
    /// crucible and sieve tests assert on the bool it returns.
    /// </summary>
    protected static bool Use(Vector2 cell, int itemID = 0) => Block(cell).GetComponent<IInteractable>().Interact(Item(itemID));

    protected static InventoryScript Open(Vector2 cell)
    {
        Use(cell);
        return Block(cell).GetComponent<IAltUI>().GetInventoryScript();
    }

    protected void Put(InventoryScript window, int slot, int itemID, int amount)
    {
        // Stages the stack in main slot 10 and waits a frame so its icon exists to drag; the whole
        // stack is then dropped on the window slot.
        main.AddMultipleItems(itemID, 10, amount);
        Engine.Frame();
        Drag(Icon(main, 10), window.slots[slot]);
    }

    // Drags an item from the bag onto an auto-crafter's blueprint slot; the item goes back to the bag.
    protected void Blueprint(InventoryScript window, int itemID)
    {
        // Slot 11 keeps the blueprint item apart from the stacks Put stages in slot 10; child 3 of
        // the window is the blueprint slot, as the BlueprintSlot lookup in the output test also
        // shows.
        main.AddMultipleItems(itemID, 11, 1);
        Engine.Frame();
        Drag(Icon(main, 11), window.transform.GetChild(3).gameObject);
    }

    /// <summary>
    /// Counts the item in the block's own inventory, which is where the finished products are
    /// asserted.
    /// </summary>
    protected static int Output(Vector2 cell, int itemID) => Count(Block(cell), itemID);

    // The player walks over the drops a block ejected, half a cell above it.
    protected void PickUp(Vector2 cell)
    {
        // The short run gives the pick-up time to happen before Held is read.
        player.transform.position = cell + new Vector2(0, 0.5f);
        Engine.Run(0.1f);
    }
}

// The machines' jobs on the game's own block prefabs, items and recipes.
public class MachineTests : MachineTest
{
    [Fact]
    public void AFuelledFurnaceSmeltsWhileItsFuelBurnsAndHeatsTheCrucibleAbove()
    {
        Vector2 furnace = new Vector2(0, 1);
        Place(furnace, 13);
        Crucible crucible = Place(new Vector2(0, 2), 22).GetComponent<Crucible>();
        Assert.True(crucible.Interact(Item(0)));
        // Stone sits in the crucible, but with no fuel burning nothing melts in a second.
        Engine.Run(1);
        Assert.Equal(0, crucible.liquidAmount);

        InventoryScript window = Open(furnace);
        Put(window, 0, 75, 2);
        Put(window, 1, 4, 1); // an oak log burns for 15 s; smelting takes 10 s
        // Smelting takes 10 s, so nothing is out at 9.5 s, while the log's heat has already melted
        // the stone into 250 of liquid.
        Engine.Run(9.5f);
        Assert.Equal(0, Output(furnace, 12));
        Assert.Equal(250, crucible.liquidAmount);

        Engine.Run(1);
        Assert.Equal(1, Output(furnace, 12));
        // The log's 15 s run out 5 s into the second smelt, so the count stays at 1 and the second
        // ore is still in slot 0.
        Engine.Run(10);
        Assert.Equal(1, Output(furnace, 12));
        Assert.Equal(75, window.items[0].itemID);
    }

    [Fact]
    public void AFurnaceOutOfFuelResumesItsSmeltWhereItStoppedAfterALoad()
    {
        Vector2 furnace = new Vector2(0, 1);
        Place(furnace, 13);
        InventoryScript window = Open(furnace);
        Put(window, 0, 75, 1);
        Put(window, 1, 10, 1); // a stick burns for 2.5 s of the 10 s smelt
        // After 3 s the stick is spent with 2.5 s of the smelt done.
        Engine.Run(3);

        Restart();
        // Only 7.5 s of the 10 s smelt remain, so 7.7 s yields the ore only if the progress came
        // through the restart.
        Put(Open(furnace), 1, 10, 4);
        Engine.Run(7.7f);
        Assert.Equal(1, Output(furnace, 12));
    }

    [Fact]
    public void TheAutoCrafterMakesTheRecipeOnItsBlueprint()
    {
        Vector2 crafter = new Vector2(0, 1);
        Place(crafter, 32);
        Place(new Vector2(1, 1), 45);
        InventoryScript window = Open(crafter);
        Blueprint(window, 5);
        Put(window, 0, 4, 2);

        // Each log makes four of item 5: one run is out by 7 s, the second by 12 s, and slot 0 is
        // then empty (-1).
        Engine.Run(7);
        Assert.Equal(4, Output(crafter, 5));
        Engine.Run(5);
        Assert.Equal(8, Output(crafter, 5));
        Assert.Equal(-1, window.items[0].itemID);
    }

    // An auto crafter charged by a creative battery beside it, its window open.
    InventoryScript ChargedCrafter(Vector2 crafter)
    {
        Place(crafter, 32);
        Place(crafter + new Vector2(1, 0), 45);
        // The 2 s let the battery charge the crafter before the window opens.
        Engine.Run(2);
        return Open(crafter);
    }

    [Fact]
    public void ABlueprintChangedMidRunCraftsTheNewRecipe()
    {
        Vector2 crafter = new Vector2(0, 1);
        InventoryScript window = ChargedCrafter(crafter);
        Blueprint(window, 5);
        // Item 0 sits in slot 1 beside the log; once the blueprint becomes item 3 a second into
        // the run, the run yields one of item 3 and none of item 5.
        Put(window, 1, 0, 1);
        Put(window, 0, 4, 1);
        Engine.Run(1);
        main.AddMultipleItems(3, 12, 1);
        Engine.Frame();
        Drag(Icon(main, 12), window.transform.GetChild(3).gameObject);

        Engine.Run(4.5f);
        Assert.Equal(1, Output(crafter, 3));
        Assert.Equal(0, Output(crafter, 5));
    }

    [Fact]
    public void TheAutoCrafterWaitsForEveryIngredientOfItsBlueprint()
    {
        Vector2 crafter = new Vector2(0, 1);
        InventoryScript window = ChargedCrafter(crafter);
        Blueprint(window, 11); // 3 stone and 2 sticks
        // Five stone across slots 0 and 1 cover the three needed, but with no sticks nothing is
        // made.
        Put(window, 0, 0, 1);
        Put(window, 1, 0, 4);
        Engine.Run(5.5f);
        Assert.Equal(0, Output(crafter, 11));

        // Two sticks complete the ingredients, and one is made within the next 5.5 s.
        Put(window, 2, 10, 2);
        Engine.Run(5.5f);
        Assert.Equal(1, Output(crafter, 11));
    }

    [Fact]
    public void AMachineWaitsUntilItsOutputHasRoomForAllARunMade()
    {
        Vector2 crafter = new Vector2(0, 1);
        InventoryScript window = ChargedCrafter(crafter);
        Blueprint(window, 5);
        // 61 of item 5 already sit in output slot 4; the four a log makes don't come out beside
        // them, so after the run the output still counts 61.
        Put(window, 4, 5, 61);
        Put(window, 0, 4, 1);
        Engine.Run(5.5f);
        Assert.Equal(61, Output(crafter, 5));

        // Clearing the blueprint keeps what the run owes; it comes out once there is room.
        window.transform.GetChild(3).GetComponent<BlueprintSlot>().OnPointerUp(Pointer(null, Vector2.zero));
        // Once the 61 are moved to main slot 12, only the four the run owed are left in the
        // output.
        Drag(Icon(window, 4), main.slots[12]);
        Assert.Equal(4, Output(crafter, 5));
    }

    [Fact]
    public void TheAutoSieveSievesGravelIntoDust()
    {
        Vector2 sieve = new Vector2(0, 1);
        Place(sieve, 34);
        // A creative battery on its left powers the sieve; any of items 35, 18 or 226 counts as
        // its result, hence the sum.
        Place(new Vector2(-1, 1), 45);
        Put(Open(sieve), 0, 3, 1);

        Engine.Run(7);
        Assert.True(Output(sieve, 35) + Output(sieve, 18) + Output(sieve, 226) > 0);
        Assert.Equal(-1, Block(sieve).GetComponent<BaseMachine>().inventoryScript.items[0].itemID);
    }

    [Fact]
    public void TheBlockBreakerBreaksTheBlockItFaces()
    {
        player.transform.position = new Vector3(6, 1);
        Vector2 breaker = new Vector2(3, 1), target = new Vector2(4, 1);
        Place(target, 0);
        Place(breaker, 36);
        Place(new Vector2(3, 2), 45);

        // The breaker faces right, so within 5 s it breaks the stone at (4, 1) and holds it as
        // output.
        Engine.Run(5);
        Assert.Null(Block(target));
        Assert.Equal(1, Output(breaker, 0));

        Place(target, 1);
        Engine.Run(3.5f);
        Assert.Null(Block(target));
        Assert.Equal(1, Output(breaker, 1));
    }

    [Fact]
    public void ABreakerTurnedMidRunBreaksTheBlockItNowFaces()
    {
        player.transform.position = new Vector3(6, 1);
        Vector2 breaker = new Vector2(3, 1), up = new Vector2(3, 2);
        Place(up, 1);
        Place(breaker, 36);
        Place(new Vector2(3, 0), 45);
        Engine.Run(2); // charged
        // The target to the right appears only after the breaker is charged, and a second later
        // the wrench turns it; the run then ends on the block above, leaving (4, 1) standing.
        Place(new Vector2(4, 1), 0);
        Engine.Run(1);
        Use(breaker, 134); // the wrench turns it from right to up

        Engine.Run(2.5f);
        Assert.Null(Block(up));
        Assert.NotNull(Block(new Vector2(4, 1)));
    }

    [Fact]
    public void ABlockPlacedWhereARemovedBreakerFacedStays()
    {
        player.transform.position = new Vector3(6, 1);
        Vector2 breaker = new Vector2(3, 1), target = new Vector2(4, 1);
        Place(breaker, 36);
        Place(new Vector2(3, 2), 45);
        Engine.Run(2); // charged
        // The breaker is broken after charging; a block then placed where it faced survives 3.5 s,
        // so no run of the removed breaker lands.
        Break(breaker);
        Engine.Frame();

        Place(target, 0);
        Engine.Run(3.5f);
        Assert.NotNull(Block(target));
    }

    [Fact]
    public void TheOreWasherWashesGravelWithWaterFromABucket()
    {
        Vector2 washer = new Vector2(0, 1);
        Place(washer, 38);
        InventoryScript window = Open(washer);
        Put(window, 0, 3, 2);
        // Without water, the washer makes nothing from the gravel in 6 s.
        Engine.Run(6);
        Assert.Equal(0, Output(washer, 18) + Output(washer, 226));

        Put(window, 1, 107, 1);
        Engine.Run(5.5f);
        // After the first wash the bucket in slot 1 has become an empty one (37), yet the second
        // gravel is still washed in the next 5 s.
        Assert.Equal(37, window.items[1].itemID);
        Assert.Equal(1, Output(washer, 18) + Output(washer, 226));
        Engine.Run(5);
        Assert.Equal(2, Output(washer, 18) + Output(washer, 226));
    }

    [Fact]
    public void TheSeedProcessorRunsOnWhenItsInputGrowsMidRun()
    {
        Vector2 processor = new Vector2(0, 1);
        Place(processor, 30);
        InventoryScript window = Open(processor);
        // With no power block beside it, the processor still runs; a second item added 2 s in
        // gives two of item 211 per run, 2 by 5.5 s and 4 by 10.5 s.
        Put(window, 0, 214, 1);
        Engine.Run(2);
        Put(window, 0, 214, 1);

        Engine.Run(3.5f);
        Assert.Equal(2, Output(processor, 211));
        Engine.Run(5);
        Assert.Equal(4, Output(processor, 211));
    }

    [Fact]
    public void ACrucibleOverATorchMeltsStoneIntoLavaThatFillsABucket()
    {
        Place(new Vector2(0, 1), 53);
        Vector2 cell = new Vector2(0, 2);
        Crucible crucible = Place(cell, 22).GetComponent<Crucible>();
        // Four stone go in, one per frame, and each Use must be accepted.
        for (int i = 0; i < 4; i++)
        {
            Assert.True(Use(cell, 0));
            Engine.Frame();
        }
        // The four stones come to 1000 in all, half of it by 19.5 s and the rest by 39.5 s.
        Engine.Run(19.5f);
        Assert.Equal(500, crucible.liquidAmount);
        Engine.Run(20);
        Assert.Equal(1000, crucible.liquidAmount);

        // The empty bucket is staged in main slot 10 so Held can see it become item 106 as the
        // full 1000 is taken.
        main.AddMultipleItems(37, 10, 1);
        Use(cell, 37);
        Assert.Equal(0, crucible.liquidAmount);
        Assert.Equal(0, Held(37));
        Assert.Equal(1, Held(106));

        Use(cell, 3); // gravel melts at 20 a second, stone at 25
        Engine.Run(4.5f);
        Assert.Equal(100, crucible.liquidAmount);
    }

    [Fact]
    public void ABarrelCompostsIntoDirtAndTurnsRainWaterAndDustIntoClay()
    {
        WeatherManager.instance.chanceOfRain = 0; // it rains when the test says so
        Vector2 cell = new Vector2(0, 1);
        Place(cell, 21);
        // Ten of item 6 fill the barrel; the eleventh is refused.
        for (int i = 0; i < 10; i++) Assert.True(Use(cell, 6));
        Assert.False(Use(cell, 6));
        main.AddMultipleItems(107, 12, 1);
        Use(cell, 107); // no water into compost
        Assert.Equal(1, Held(107));
        // 29 s is too short for the compost: a Use then gives no dirt, while one 2 s later does.
        Engine.Run(29);
        Use(cell, 6);
        PickUp(cell);
        Assert.Equal(0, Held(1));
        Engine.Run(2);
        Use(cell, 6);
        PickUp(cell);
        Assert.Equal(1, Held(1));

        // 61 s of rain fill the emptied barrel with water so it accepts dust; 1.5 s later clay
        // comes out.
        WeatherManager.instance.StartRaining();
        Engine.Run(61);
        Assert.True(Use(cell, 35));
        Engine.Run(1.5f);
        Use(cell, 35);
        PickUp(cell);
        Assert.Equal(1, Held(39));
    }

    [Fact]
    public void QuittingSavesAfterABarrelWasBrokenMidCompost()
    {
        Vector2 cell = new Vector2(0, 1);
        Place(cell, 21);
        for (int i = 0; i < 10; i++) Use(cell, 6);
        // The barrel is broken while composting, and the save made on restart must still be
        // written.
        Break(cell);
        Engine.Frame();

        Restart();
        Assert.True(BayatGames.SaveGameFree.SaveGame.Exists("SaveData"));
    }

    [Fact]
    public void TheHandSieveDropsWhatItSievesAfterThirteenShakes()
    {
        Vector2 cell = new Vector2(0, 1);
        Place(cell, 23);
        // The first Use loads the gravel and returns true; the next twelve shakes return false and
        // drop nothing.
        Assert.True(Use(cell, 3));
        for (int i = 0; i < 12; i++) Assert.False(Use(cell, 3));
        PickUp(cell);
        Assert.Equal(0, Held(35) + Held(18) + Held(226));
        Use(cell, 3);
        PickUp(cell);
        Assert.True(Held(35) + Held(18) + Held(226) > 0);
    }

    [Fact]
    public void MachinesComeBackFromASaveInTheStateTheyWereIn()
    {
        // One block of each kind is left midway before the restart: a crafter with a blueprint, a
        // smelting furnace, a melting crucible, a barrel making clay, a barrel of water, a sieve
        // twelve shakes in, a washer holding water and a battery given three crank turns.
        Vector2 crafter = new Vector2(-6, 1), furnace = new Vector2(-4, 1), crucible = new Vector2(0, 2),
            barrel = new Vector2(2, 1), pond = new Vector2(-2, 1), sieve = new Vector2(4, 1), washer = new Vector2(6, 1), battery = new Vector2(9, 1), planks = new Vector2(-8, 1);
        Place(crafter, 32); // first in the save: every block after it loads after it
        Place(planks, 32);
        Place(planks + new Vector2(-1, 0), 45);
        Blueprint(Open(planks), 5);
        Place(furnace, 13);
        InventoryScript window = Open(furnace);
        Put(window, 0, 75, 1);
        Put(window, 1, 4, 1);
        Place(new Vector2(0, 1), 53);
        Place(crucible, 22);
        Use(crucible, 3); // gravel melts at 20 a second over a torch
        Place(barrel, 21);
        main.AddMultipleItems(107, 12, 1);
        Use(barrel, 107);
        Use(barrel, 35);
        Place(pond, 21);
        main.AddMultipleItems(107, 14, 1);
        Use(pond, 107);
        Place(sieve, 23);
        for (int i = 0; i < 12; i++) Use(sieve, 3);
        Place(washer, 38);
        Put(Open(washer), 1, 107, 1);
        Place(new Vector2(8, 1), 42);
        Place(battery, 44);
        for (int i = 0; i < 3; i++) Use(new Vector2(8, 1));
        // 4.5 s in, the smelt has 5.5 s to go and the crucible holds 100.
        Engine.Run(4.5f);
        Assert.Equal(100, Block(crucible).GetComponent<Crucible>().liquidAmount);

        Restart();
        Assert.True(Block(furnace).GetComponent<FueledMachine>().isBurning());
        Assert.True(Use(pond, 35)); // dust goes into the full barrel
        Use(barrel, 35);
        PickUp(barrel);
        Assert.Equal(1, Held(39));
        // The crucible goes on from the 100 it was saved with.
        Engine.Run(1.4f);
        Assert.Equal(140, Block(crucible).GetComponent<Crucible>().liquidAmount);
        // 4.5 s before the restart and 4.9 s after make 9.4 s, short of the 10 s smelt; one more
        // second finishes it, so the smelt progress and the burning log were both kept.
        Engine.Run(3.5f);
        Assert.Equal(0, Output(furnace, 12));
        Engine.Run(1);
        Assert.Equal(1, Output(furnace, 12));
        // Three crank turns of 10 each.
        Assert.Equal(30, Block(battery).GetComponent<IElectrical>().CurrentEnergy());

        Use(sieve, 3);
        PickUp(sieve);
        Assert.Equal(0, Held(35) + Held(18) + Held(226));
        Use(sieve, 3);
        PickUp(sieve);
        Assert.True(Held(35) + Held(18) + Held(226) > 0);
        // Inputs are pushed in as a neighbouring block would push them; the washer still has water
        // from the bucket loaded before the restart, and the crafter still has its blueprint, so
        // both finish a run.
        Block(washer).GetComponent<IItemInput>().AddItem(Item(3), FacingDirect.NULL);
        Block(planks).GetComponent<IItemInput>().AddItem(Item(4), FacingDirect.NULL);
        Engine.Run(5.5f);
        Assert.Equal(1, Output(washer, 18) + Output(washer, 226));
        Assert.Equal(4, Output(planks, 5));
    }
}
