using System;
using System.Collections;
using System.Reflection;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The world's jobs through the game's own prefabs and data: the managers and the scene (player,
/// camera, canvas) are instantiated, blocks placed through WorldManager and broken as the game
/// breaks them (destroy, then RemoveTile).
/// </summary>
public class WorldTests : IDisposable
{
    static readonly string dataPath = Path.Combine(Path.GetTempPath(), "WorldTests-" + Guid.NewGuid());

    public WorldTests()
    {
        if (Directory.Exists(dataPath))
        {
            Directory.Delete(dataPath, true);
        }
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
        StartGame();
    }

    public void Dispose()
    {
        Engine.Reset();
    }

    /// <summary>
    /// A fresh start: the engine reset and, as a new scene would, the static event listeners of the
    /// objects gone with it dropped.
    /// </summary>
    internal static void StartGame()
    {
        Engine.Reset();
        foreach (FieldInfo listeners in typeof(EventManager).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
        {
            ((IDictionary)listeners.GetValue(null)).Clear();
        }
        Object.Instantiate(Resources.Load<GameObject>("Prefabs/Managers"));
        Object.Instantiate(Resources.Load<GameObject>("Prefabs/Scene"));
        Engine.Frame();
    }

    static WorldManager World => WorldManager.instance;

    static ItemBase Item(string name) => DataManager.instance.GetItemByName(name);

    static GameObject Place(string item, float x, float y, int layer = 26) => World.SpawnTile(new Vector2(x, y), Item(item), layer);

    static void Break(float x, float y, int layer = 26)
    {
        Object.Destroy(World.GetObjectFromPosition(new Vector2(x, y), layer));
        World.RemoveTile(new Vector2(x, y), layer);
    }

    static int Count(IIntemOutput output, string item)
    {
        int count = 0;
        foreach (ItemAndAmount stack in output.GetItems())
        {
            if (stack.item == Item(item))
            {
                count += stack.amount;
            }
        }
        return count;
    }

    [Fact]
    public void ABrokenChestDropsWhatItHeldForThePlayerToPickUp()
    {
        GameObject chest = Place("Chest", 3, 0);
        Assert.Same(chest, World.GetObjectFromPosition(new Vector2(3, 0), 26));
        Assert.True(chest.GetComponent<IItemInput>().AddItem(Item("Torch"), FacingDirect.NULL));

        Break(3, 0);
        Engine.Frame();
        Assert.False(World.CheckSpaceAvailable(new Vector2(3, 0), 26));
        Assert.False(GameManager.instance.savedList.savableBlocks.containerDictionary[1].ContainsKey(new Vector3(3, 0, 0)));

        // A new game starts with three torches in the bag's first slot; the dropped one joins them.
        InventoryScript bag = Player.instance.GetComponent<PlayerController>().InventoryRef;
        Player.instance.transform.position = new Vector3(3, 0, 0);
        Engine.Run(0.1f);
        Assert.Equal(4, bag.itemDatas[0].Amount);
    }

    [Fact]
    public void AnExportPipePullsFromAChestAndFeedsAMachinePlacedBehindIt()
    {
        GameObject chest = Place("Chest", 1, 0);
        for (int i = 0; i < 3; i++)
        {
            chest.GetComponent<IItemInput>().AddItem(Item("Wheat"), FacingDirect.NULL);
        }
        GameObject pipe = Place("Export Pipe", 0, 0);
        Engine.Run(3);

        GameObject processor = Place("Seed Processor", 0, 0, 27);
        Engine.Run(20);
        Assert.Equal(0, Count(chest.GetComponent<IIntemOutput>(), "Wheat"));
        Assert.True(Count(chest.GetComponent<IIntemOutput>(), "Wheat Seeds") + Count(pipe.GetComponent<IIntemOutput>(), "Wheat Seeds")
            + Count(processor.GetComponent<IIntemOutput>(), "Wheat Seeds") >= 4);
    }

    [Fact]
    public void ASolarPanelPowersABatteryOverACableOnceTheBlockShadingItGoes()
    {
        Place("Stone", 0, 3);
        Place("Solar Panel", 0, 0);
        IElectrical cable = Place("Cable", 1, 0).GetComponent<IElectrical>();
        IElectrical battery = Place("Battery", 2, 0).GetComponent<IElectrical>();
        Engine.Run(5);
        Assert.Equal(0, cable.CurrentEnergy() + battery.CurrentEnergy());

        Break(0, 3);
        Engine.Run(5);
        Assert.True(cable.CurrentEnergy() + battery.CurrentEnergy() > 0);
    }

    [Fact]
    public void WaterFlowsAlongTheFloorAndDownAGap()
    {
        for (int x = -3; x <= 3; x++)
        {
            Place("Stone", x, 0);
        }
        Place("Stone", 4, -1);
        Place("WaterBlock", 0, 1);
        Engine.Run(10);

        Assert.Equal("WaterBlock", World.GetObjectFromPosition(new Vector2(-2, 1), 26).name);
        Assert.Equal("WaterBlock", World.GetObjectFromPosition(new Vector2(3, 1), 26).name);
        Assert.Equal("WaterBlock", World.GetObjectFromPosition(new Vector2(4, 0), 26).name);
        Assert.Null(World.GetObjectFromPosition(new Vector2(0, 2), 26));
    }

    [Fact]
    public void ATorchLightsItsCellAndDropsWhenItsBlockBreaks()
    {
        LightController.instance.UpdateRawLightLevel(0);
        Place("Stone", 5, 0);
        Place("Torch", 6, 0);
        Engine.Frame();
        Assert.Equal(4, LightController.instance.lvs[1][new Vector2(6, 0)].lightLevel);
        Assert.Equal(3, LightController.instance.lvs[1][new Vector2(5, 0)].lightLevel);

        Break(5, 0);
        Engine.Frame();
        Assert.Null(World.GetObjectFromPosition(new Vector2(6, 0), 26));
        Assert.False(LightController.instance.lvs[1].ContainsKey(new Vector2(6, 0)));
    }

    [Fact]
    public void ASavedWorldComesBackWithItsBlocksInTheirState()
    {
        Place("Stone", 7, 0);
        Place("Stone", 7, 0, 27);
        GameObject chest = Place("Chest", 8, 0);
        chest.GetComponent<IItemInput>().AddItem(Item("Iron Ore"), FacingDirect.NULL);
        Place("Torch", 7, 1);
        Engine.Frame();
        EventManager.TriggerEvent("SaveGame");

        StartGame();
        Assert.Equal("Stone", World.GetObjectFromPosition(new Vector2(7, 0), 26).name);
        Assert.Equal("Stone", World.GetObjectFromPosition(new Vector2(7, 0), 27).name);
        Assert.Equal(1, Count(World.GetObjectFromPosition(new Vector2(8, 0), 26).GetComponent<IIntemOutput>(), "Iron Ore"));
        Assert.Equal(FacingDirect.DOWN, GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[1][new Vector3(7, 1, 0)]);

        Engine.Frame();
        Break(7, 0);
        Engine.Frame();
        Assert.Null(World.GetObjectFromPosition(new Vector2(7, 1), 26));
    }
}
