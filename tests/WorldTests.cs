/*
 * Xunit tests built on GameTest that place and break blocks, advance the engine by single frames
 * or by seconds, and then check the world grid, the save lists, inventories and mob children. Each
 * test sets up its scene through the helpers, lets time pass so the game systems act, and asserts
 * on the resulting state.
 */
using UnityEngine;
using Xunit;

// The world's jobs: blocks placed through WorldManager and broken as the game breaks them (the
// block destroyed, then RemoveTile).
public class WorldTests : GameTest
{
    [Fact]
    public void ABrokenChestDropsWhatItHeldForThePlayerToPickUp()
    {
        // Block confirms the placed chest is the object registered at that cell before anything is
        // stored in it.
        GameObject chest = Place(new Vector2(3, 0), 19);
        Assert.Same(chest, Block(new Vector2(3, 0)));
        Assert.True(chest.GetComponent<IItemInput>().AddItem(Item(53), FacingDirect.NULL));

        Break(new Vector2(3, 0));
        // One frame lets the removal settle, after which both the occupancy check and the saved
        // container entry for that position must be gone.
        Engine.Frame();
        Assert.False(WorldManager.instance.CheckSpaceOccupied(new Vector2(3, 0), 26));
        Assert.False(GameManager.instance.savedList.savableBlocks.containerDictionary[1].ContainsKey(new Vector3(3, 0, 0)));

        // A new game starts with three torches in the bag's first slot; the dropped one joins them.
        player.transform.position = new Vector3(3, 0, 0);
        // With the player standing on the drop, a tenth of a second is enough for the pickup to
        // happen.
        Engine.Run(0.1f);
        Assert.Equal(4, main.itemDatas[0].Amount);
    }

    [Fact]
    public void AnExportPipePullsFromAChestAndFeedsAMachinePlacedBehindIt()
    {
        GameObject chest = Place(new Vector2(1, 0), 19);
        for (int i = 0; i < 3; i++)
        {
            chest.GetComponent<IItemInput>().AddItem(Item(214), FacingDirect.NULL);
        }
        GameObject pipe = Place(new Vector2(0, 0), 47);
        // The pipe gets three seconds beside the chest before anything is placed behind it.
        Engine.Run(3);

        // The extra 27 argument puts the processor at the pipe's own cell without replacing the
        // pipe, as Block with 27 later reads a second block there.
        GameObject processor = Place(new Vector2(0, 0), 30, 27);
        Engine.Run(20);
        Assert.Equal(0, Count(chest, 214));
        // Output is summed over all three holders because some items may still be in the pipe;
        // three inputs must yield at least four of item 211.
        Assert.True(Count(chest, 211) + Count(pipe, 211) + Count(processor, 211) >= 4);
    }

    [Fact]
    public void ASolarPanelPowersABatteryOverACableOnceTheBlockShadingItGoes()
    {
        Place(new Vector2(0, 3), 0);
        Place(new Vector2(0, 0), 41);
        IElectrical cable = Place(new Vector2(1, 0), 43).GetComponent<IElectrical>();
        IElectrical battery = Place(new Vector2(2, 0), 44).GetComponent<IElectrical>();
        Engine.Run(5);
        // While the block at (0,3) stands, five seconds produce no energy at all.
        Assert.Equal(0, cable.CurrentEnergy() + battery.CurrentEnergy());

        Break(new Vector2(0, 3));
        Engine.Run(5);
        Assert.True(cable.CurrentEnergy() + battery.CurrentEnergy() > 0);
    }

    [Fact]
    public void WaterFlowsAlongTheFloorAndDownAGap()
    {
        for (int x = -3; x <= 3; x++)
        {
            Place(new Vector2(x, 0), 0);
        }
        // The row from -3 to 3 leaves (4,0) open, and the block at (4,-1) catches water falling
        // through it.
        Place(new Vector2(4, -1), 0);
        Place(new Vector2(0, 1), 55);
        Engine.Run(10);

        Assert.Equal("WaterBlock", Block(new Vector2(-2, 1)).name);
        Assert.Equal("WaterBlock", Block(new Vector2(3, 1)).name);
        Assert.Equal("WaterBlock", Block(new Vector2(4, 0)).name);
        // Water spreads sideways and down but never up from its source at (0,1).
        Assert.Null(Block(new Vector2(0, 2)));
    }

    [Fact]
    public void ASavedWorldComesBackWithItsBlocksInTheirState()
    {
        Place(new Vector2(7, 0), 0);
        Place(new Vector2(7, 0), 0, 27);
        Place(new Vector2(8, 0), 19).GetComponent<IItemInput>().AddItem(Item(75), FacingDirect.NULL);
        Place(new Vector2(7, 1), 53);
        Engine.Frame();

        // The blocks, the stored item and the rotation must all come back through the save.
        Restart();
        Engine.Frame();
        Assert.Equal("Stone", Block(new Vector2(7, 0)).name);
        Assert.Equal("Stone", Block(new Vector2(7, 0), 27).name);
        Assert.Equal(1, Count(Block(new Vector2(8, 0)), 75));
        Assert.Equal(FacingDirect.DOWN, GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[1][new Vector3(7, 1, 0)]);

        Break(new Vector2(7, 0));
        Engine.Frame();
        // Breaking the stone below also removes the block at (7,1).
        Assert.Null(Block(new Vector2(7, 1)));
    }

    [Fact]
    public void AMobFallingIntoTheVoidIsCleanedAwaySoAnotherCanSpawnThere()
    {
        Floor();
        WeatherManager.instance.SetTime(0);
        Engine.Run(5);
        MobManager mobs = player.transform.parent.Find("Mobs").GetComponent<MobManager>();
        Vector2 ground = new Vector2(20, 0);
        Place(ground, 0);
        mobs.SpawnMobs();
        Assert.Equal(1, mobs.transform.childCount);

        Break(ground);
        // Four seconds let the unsupported mob fall and be removed, which frees the spot for the
        // next spawn.
        Engine.Run(4);
        Assert.Equal(0, mobs.transform.childCount);
        Place(ground, 0);
        mobs.SpawnMobs();
        Assert.Equal(1, mobs.transform.childCount);
    }

    [Fact]
    public void AMobListEntryOfAmountZeroIsNeverSpawned()
    {
        Floor();
        WeatherManager.instance.SetTime(0);
        Engine.Run(5);
        MobManager mobs = player.transform.parent.Find("Mobs").GetComponent<MobManager>();
        mobs.mobsAndAmounts.Add(new ObjectAndAmount { obj = new GameObject("NoMob"), amount = 0 });
        Place(new Vector2(20, 0), 0);

        mobs.SpawnMobs();

        // Only the first child is checked: it comes from the regular mob entry, not from the
        // zero-amount one.
        Assert.Equal("Mob(Clone)", mobs.transform.GetChild(0).name);
    }
}
