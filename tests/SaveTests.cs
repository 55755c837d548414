using System;
using System.Collections;
using System.IO;
using System.Reflection;
using BayatGames.SaveGameFree;
using UnityEngine;
using Xunit;

// The save as the game uses it: the Managers and Scene prefabs, the "SaveGame" event or quitting,
// then a fresh start of both reading the file back.
[Collection("Engine")]
public class SaveTests : IDisposable
{
    readonly string dataPath = Path.Combine(Path.GetTempPath(), "SaveTests");
    static readonly Vector3 chestPos = new Vector3(2, 1, 0);
    static readonly Vector3 sievePos = new Vector3(-3, 1, 0);
    static readonly Vector3 pipePos = new Vector3(-6, 1, 0);

    public SaveTests()
    {
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
    }

    public void Dispose() => Engine.Reset();

    static PlayerController StartGame()
    {
        Engine.Reset();
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Managers"));
        GameObject scene = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Scene"));
        Engine.Frame();
        return scene.GetComponentInChildren<PlayerController>();
    }

    static ItemBase Item(string name) => DataManager.instance.GetItemByName(name);

    [Fact]
    public void WithoutSaveANewGameHasEveryRecordEmpty()
    {
        StartGame();

        Assert.False(SaveGame.Exists("SaveData"));
        Assert.Null(GameManager.instance.LoadGame());
        SaveData save = GameManager.instance.savedList;
        Assert.NotNull(save.playerSave.charWindowSave);
        Assert.NotNull(save.tutorialSave);
        Assert.NotNull(save.weatherSave);
        Assert.NotNull(save.progressTracker);
        Assert.Empty(save.SavedInventories);
        FieldInfo[] members = typeof(savableBlocks).GetFields();
        Assert.Equal(20, members.Length);
        foreach (FieldInfo member in members)
        {
            object value = member.GetValue(save.savableBlocks);
            Array layers = value as Array ?? new[] { value };
            if (value is Array) Assert.Equal(5, layers.Length);
            foreach (IDictionary dictionary in layers) Assert.Empty(dictionary);
        }
    }

    [Fact]
    public void SaveGameThenAFreshStartGivesBackBlocksInventoriesPlayerWeatherAndProgress()
    {
        PlayerController player = StartGame();
        WorldManager.instance.SpawnTile(chestPos, Item("Chest"), 26);
        WorldManager.instance.GetObjectFromPosition(chestPos, 26).GetComponent<Container>().AddItem(Item("Dirt"), FacingDirect.UP);
        WorldManager.instance.SpawnTile(pipePos, Item("Item Pipe"), 26);
        WorldManager.instance.GetObjectFromPosition(pipePos, 26).GetComponent<BaseItemTransfer>().AddItem(Item("Dirt"), FacingDirect.LEFT);
        player.ToolBarInv.AddItem(Item("Stone").itemID);
        player.GetComponent<Player>().UseHunger(2.5f);
        ProgressManager.instance.statTracker["Saved"] = 3;
        SavableTree tree = new SavableTree(60, "Oak", new Vector2(5, 1), 26, new Vector3(5, 0, 0));
        tree.leafPositions.Add(new BayatGames.SaveGameFree.Types.Vector2Save(5.5f, 3));
        GameManager.instance.savedList.savableBlocks.treeDictionary.Add(0, tree);
        Engine.Run(1f);
        player.transform.position = new Vector3(3, 4, 0);
        WeatherManager.currentTime = 14.5f;
        WeatherManager.rainIntensity = 0.25f;
        EventManager.TriggerEvent("SaveGame");

        player = StartGame();

        Assert.InRange(GameManager.instance.GetTimePlayed(), 1f, 1.1f);
        // The loaded world drops the tree (its leaf is missing) from savedList, not from the file.
        Assert.Equal(new Vector2(5.5f, 3), (Vector2)GameManager.instance.LoadGame().savableBlocks.treeDictionary[0].leafPositions[0]);
        foreach (SaveData save in new[] { GameManager.instance.LoadGame(), GameManager.instance.savedList })
        {
            Assert.Equal(Item("Dirt").itemID, save.savableBlocks.containerDictionary[1][chestPos].items[0].itemID);
            Assert.Equal(16, save.savableBlocks.containerDictionary[1][chestPos].items.Count);
            Assert.Equal("Chest", save.savableBlocks.basicBlockArray[1][chestPos]);
            Assert.Equal(FacingDirect.LEFT, save.savableBlocks.itemTransferDictionary[1][pipePos].storedItems[0].facingDirect);
            Assert.Contains(save.SavedInventories["Toolbar"].inventoryItems, slot => slot.itemID == Item("Stone").itemID);
            Assert.Equal(new Vector3(3, 4, 0), save.playerSave.playerPosition);
            Assert.Equal(7.5f, save.playerSave.hunger);
            Assert.Equal(14.5f, save.weatherSave.currentTime);
            Assert.Equal(0.25f, save.weatherSave.rainAmount);
            Assert.Equal(3f, save.progressTracker.SavedStats["Saved"]);
        }
        Assert.Contains(Item("Stone"), player.ToolBarInv.items);
        Assert.InRange(Vector3.Distance(new Vector3(3, 4, 0), player.transform.position), 0f, 0.1f);
        Assert.Equal(0.25f, WeatherManager.rainIntensity);
        Assert.Equal(3f, ProgressManager.instance.statTracker["Saved"]);
    }

    [Fact]
    public void QuittingSavesBeforeBlocksAreTornDown()
    {
        StartGame();
        WorldManager.instance.SpawnTile(chestPos, Item("Chest"), 26);
        WorldManager.instance.SpawnTile(sievePos, Item("Sieve"), 26);
        bool quitting = false;
        EventManager.StartListening("Quitting", () => quitting = true);

        Application.Quit();

        Assert.True(quitting);
        StartGame();
        Assert.True(GameManager.instance.LoadGame().savableBlocks.containerDictionary[1].ContainsKey(chestPos));
        Assert.True(GameManager.instance.LoadGame().savableBlocks.sieveDictionary[1].ContainsKey(sievePos));
    }
}
