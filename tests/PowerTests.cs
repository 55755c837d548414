/*
 * Checks power flow between blocks: cranks, a solid fuel generator, cables and batteries are
 * placed beside powered furnaces, and each test reads stored energy through IElectrical or counts
 * the furnace output after a stretch of Engine time.
 */
using UnityEngine;
using Xunit;

// Power on the game's own blocks: generators, cables and batteries feeding powered machines.
public class PowerTests : MachineTest
{
    static float Energy(Vector2 cell) => Block(cell).GetComponent<IElectrical>().CurrentEnergy();

    [Fact]
    public void AnElectricFurnacePaysForEachRunAndPausesWithoutPowerTillTheCrankTurns()
    {
        Vector2 crank = new Vector2(0, 1), furnace = new Vector2(1, 1);
        Place(crank, 42);
        Place(furnace, 31);
        InventoryScript window = Open(furnace);
        Put(window, 0, 75, 1);
        for (int i = 0; i < 5; i++) Use(crank); // five turns of 10: the 50 one run costs
        Engine.Run(5);
        // The run has used all 50.
        Assert.Equal(0, Energy(furnace));

        Put(window, 0, 75, 1); // the run sees an empty store and pauses
        Engine.Run(10);
        Assert.Equal(0, Output(furnace, 12));

        // A single turn of 10 is enough to resume the paused run, and the store still holds those
        // 10 once the run is done.
        Use(crank);
        Engine.Run(6.5f);
        Assert.Equal(1, Output(furnace, 12));
        Assert.Equal(10, Energy(furnace));
        Assert.Equal(75, window.items[0].itemID);
    }

    [Fact]
    public void ASolidFuelGeneratorPowersAFurnaceOverCables()
    {
        Vector2 generator = new Vector2(0, 1), furnace = new Vector2(3, 1);
        Place(generator, 40);
        Place(new Vector2(1, 1), 43);
        Place(new Vector2(2, 1), 43);
        Place(furnace, 31);
        Block(furnace).GetComponent<IItemInput>().AddItem(Item(75), FacingDirect.NULL);
        Engine.Run(5);
        // With no fuel in the generator, nothing reaches the furnace through the two cables.
        Assert.Equal(0, Energy(furnace));

        Put(Open(generator), 0, 4, 1);
        Engine.Run(20);
        Assert.Equal(1, Output(furnace, 12));
    }

    [Fact]
    public void ABatteryStoresWhatItIsGivenAndPassesItOn()
    {
        Vector2 crank = new Vector2(0, 1), battery = new Vector2(1, 1), furnace = new Vector2(2, 1);
        Place(crank, 42);
        Place(battery, 44);
        for (int i = 0; i < 11; i++) Use(crank);
        Engine.Run(12);
        // Eleven turns of 10.
        Assert.Equal(110, Energy(battery), 3);

        Place(furnace, 31);
        for (int i = 0; i < 2; i++) Block(furnace).GetComponent<IItemInput>().AddItem(Item(75), FacingDirect.NULL);
        Engine.Run(13);
        // The battery's 110 go to the furnace, enough for two runs at 50 each, and the battery is
        // left empty.
        Assert.Equal(2, Output(furnace, 12));
        Assert.Equal(0, Energy(battery), 3);
    }

    [Fact]
    public void AGeneratorFeedsAMachineBeforeABatteryThatHoldsLess()
    {
        Vector2 crank = new Vector2(0, 1), furnace = new Vector2(0, 2), battery = new Vector2(0, 0);
        Place(crank, 42);
        Place(furnace, 31);
        Use(crank);
        Engine.Run(2);
        Assert.Equal(10, Energy(furnace));

        Place(battery, 44); // below the crank, seen after the furnace above it
        Use(crank);
        Use(crank);
        Engine.Run(2);
        Assert.Equal(30, Energy(furnace));
        Assert.Equal(0, Energy(battery));
    }
}
