/*
 * Checks how water and lava blocks spread, drain and react on a stone floor: each test builds the
 * floor, places liquid blocks with Place, lets Engine.Run advance the liquid ticks, then reads
 * block names cell by cell through Name.
 */
using UnityEngine;
using Xunit;

// Water and lava placed as blocks on the stone floor (y = 0, x from -6 to 6) and left to the
// liquid manager's own ticks.
public class LiquidTests : GameTest
{
    const int Stone = 0, WaterBlock = 55, LavaBlock = 56;

    /// <summary>
    /// Null when no block stands at the cell, so Assert.Null means the cell is empty.
    /// </summary>
    static string Name(float x, float y) => Block(new Vector2(x, y))?.name;

    [Fact]
    public void WaterDrainsFromTheFloorBeyondAHoleBrokenUnderIt()
    {
        Floor();
        // Stone under (2, 0) stops the water one cell down once the floor there is broken.
        Place(new Vector2(2, -1), Stone);
        Place(new Vector2(0, 1), WaterBlock);
        Engine.Run(10);
        Assert.Equal("WaterBlock", Name(5, 1));

        // A 2.5 s touch breaks the floor block at (2, 0); the water right of the hole drains,
        // while the left side stays.
        Touch(Screen(new Vector2(2, 0)), 2.5f);
        Engine.Run(8);
        Assert.Equal("WaterBlock", Name(2, 0));
        Assert.Null(Name(3, 1));
        Assert.Null(Name(5, 1));
        Assert.Equal("WaterBlock", Name(-5, 1));
    }

    [Fact]
    public void WaterTurnsFlowingLavaToStoneAndItsSourceToObsidianAndTheLavaItFedDrains()
    {
        Floor();
        Place(new Vector2(3, 1), LavaBlock);
        Place(new Vector2(-3, 1), WaterBlock);
        Engine.Run(10);
        Assert.Equal("Stone", Name(1, 1));
        Assert.Equal("LavaBlock", Name(6, 1));
        Assert.Equal("LavaBlock", Name(7, -1));

        // Water above the source turns it to obsidian, and the lava it fed drains away.
        Place(new Vector2(3, 2), WaterBlock);
        Engine.Run(10);
        Assert.Equal("Obsidian", Name(3, 1));
        Assert.Null(Name(7, -1));
    }

    [Fact]
    public void ABucketPoursWaterAndAnEmptyOneTakesItsSourceBack()
    {
        Floor();
        Hold(107);
        Touch(Screen(new Vector2(2, 1)), 0.06f);
        Assert.Equal("WaterBlock", Name(2, 1));
        Assert.Equal(0, Held(107));
        Engine.Run(5);
        Assert.Equal("WaterBlock", Name(4, 1));

        // With the empty bucket (37) in hand, the tap takes the source back, and the spread water
        // at (4, 1) drains with it.
        player.ChangeSelectedSlot(toolbar.FindItemSlot(37));
        Touch(Screen(new Vector2(2, 1)), 0.06f);
        Engine.Run(5);
        Assert.Null(Name(2, 1));
        Assert.Null(Name(4, 1));
        Assert.Equal(1, Held(107));
        Assert.Equal(0, Held(37));
    }

    [Fact]
    public void WaterOnBothSidesOfLavaSpreadsOnBeyondItAndTurnsItToObsidian()
    {
        Floor();
        Place(new Vector2(1, 1), Stone);
        Place(new Vector2(3, 1), LavaBlock);
        Place(new Vector2(2, 1), WaterBlock);
        Place(new Vector2(4, 1), WaterBlock);
        Engine.Run(1); // one water tick, before the lava's first
        Assert.Equal("WaterBlock", Name(5, 1));

        Engine.Run(4);
        Assert.Equal("Obsidian", Name(3, 1));
    }
}
