/*
 * Checks that game state survives a quit followed by a new start, using the GameTest helpers:
 * Floor lays ground, Engine.Run advances simulated time, and Restart saves and starts again.
 * SaveGame.Exists("SaveData") shows whether a save has been written. The first test asserts that
 * no save exists at the start. Two tests set state, restart, and then read it back through the
 * toolbar, main, player and manager objects. One compares inventory, player, weather, progress and
 * block records; the other times a fuel burn across two restarts.
 */
using System;
using System.Collections;
using System.Reflection;
using BayatGames.SaveGameFree;
using BayatGames.SaveGameFree.Types;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Quitting saves the game and the next start loads it: what the player built, carried and was
// doing comes back.
public class SaveLoadTests : GameTest
{
    [Fact]
    public void WithoutASaveANewGameHasEveryRecordReadyAndEmpty()
    {
        // With no save, LoadGame returns null, so every record checked below comes from the
        // default savedList and not from a file.
        Assert.False(SaveGame.Exists("SaveData"));
        Assert.Null(GameManager.instance.LoadGame());
        SaveData save = GameManager.instance.savedList;
        Assert.NotNull(save.playerSave.charWindowSave);
        Assert.NotNull(save.tutorialSave);
        Assert.NotNull(save.weatherSave);
        Assert.NotNull(save.progressTracker);
        // Every per-layer record has its five layers, each a dictionary a block can be put in.
        foreach (FieldInfo member in typeof(savableBlocks).GetFields())
        {
            object value = member.GetValue(save.savableBlocks);
            // A field that is not an array is wrapped in a one-element array so the same loop can
            // check it. Only array fields must have exactly five layers.
            Array layers = value as Array ?? new[] { value };
            if (value is Array) Assert.Equal(5, layers.Length);
            // The foreach casts each element to IDictionary, so an element that is not a
            // dictionary fails the cast instead of being skipped.
            foreach (IDictionary dictionary in layers) Assert.Empty(dictionary);
        }
    }

    [Fact]
    public void ThePhoneSavesOnItsOwnEveryFiveMinutes()
    {
        Floor();
        // 299 s in 0.1 s steps stays just under five minutes. The next 1.5 s passes 300 s, so the
        // save file appears only after that.
        Engine.Run(299, 0.1f);
        Assert.False(SaveGame.Exists("SaveData"));
        Engine.Run(1.5f, 0.1f);
        Assert.True(SaveGame.Exists("SaveData"));
        // The autosave also writes its message to the HUD text, which is matched exactly.
        Assert.Equal("Auto Saving...", Ui("Hud/Message").GetComponent<Text>().text);
    }

    [Fact]
    public void TheNextStartLoadsWhatQuittingSaved()
    {
        Floor();
        // The assertions after Restart confirm the argument order: toolbar slot 2 holds item 11
        // with metadata 40, and bag slot 7 holds 20 of item 5.
        toolbar.AddMultipleItems(11, 2, 1);
        toolbar.ChangeMetaData(40, 2);
        main.AddMultipleItems(5, 7, 20);
        player.transform.position = new Vector3(2, 1.5f, 0);
        Player body = player.GetComponent<Player>();
        body.UseHunger(4);
        // The damage is checked after the reload through the heart icons: Heart6 must still be
        // full and Heart7 empty.
        body.TakeDamage(3, player.transform.position);
        WeatherManager.instance.StartRaining();
        ProgressManager.instance.ItemCrafted(Item(5));
        Vector3 pipe = new Vector3(-6, 1, 0);
        // The pipe at (-6, 1) is given one item with facing LEFT. That facing must come back in
        // entry [1][pipe] of itemTransferDictionary.
        Place(pipe, 46).GetComponent<BaseItemTransfer>().AddItem(Item(1), FacingDirect.LEFT);
        SavableTree tree = new SavableTree(60, "Oak", new Vector2(5, 1), 26, new Vector3(5, 0, 0));
        tree.leafPositions.Add(new Vector2Save(5.5f, 3));
        // The tree record is put straight into savedList with a single leaf position, so it goes
        // to the file as it is; the asserts at the end show where it is dropped.
        GameManager.instance.savedList.savableBlocks.treeDictionary.Add(0, tree);
        Engine.Run(0.5f);
        // The clock is set after running and just before the restart, so the restored time can be
        // checked against 14.5.
        WeatherManager.currentTime = 14.5f;
        // These values are sampled after every change, so the comparisons below measure only what
        // the save and load kept.
        float hunger = body.CurrentPlayerHunger, rain = WeatherManager.rainIntensity, played = GameManager.instance.GetTimePlayed();

        Restart();

        // Each ground cell from x = -6 to 6 on row 0 must come back as Stone.
        for (int x = -6; x <= 6; x++) Assert.Equal("Stone", Block(new Vector2(x, 0)).name);
        Assert.Equal(11, toolbar.items[2].itemID);
        Assert.Equal(40, toolbar.itemDatas[2].metaData);
        Assert.Equal(20, main.itemDatas[7].Amount);
        Assert.Equal(2, player.transform.position.x, 1);
        Assert.Equal(hunger, body.CurrentPlayerHunger, 2);
        Sprite full = canvas.GetComponent<HealthManager>().fullHeart, empty = canvas.GetComponent<HealthManager>().emptyHeart;
        Assert.Same(full, Ui("Hud/Hearts/Heart6").GetComponent<Image>().sprite);
        Assert.Same(empty, Ui("Hud/Hearts/Heart7").GetComponent<Image>().sprite);
        Assert.True(WeatherManager.instance.raining);
        Assert.Equal(rain, WeatherManager.rainIntensity);
        Assert.True(ProgressManager.instance.objectiveTracker["Craft Oak Planks"]);
        Assert.Equal(1f, ProgressManager.instance.statTracker["Items Crafted"]);
        // Restart may run a little time, so the clock and the time played are checked within a 0.1
        // window instead of exactly.
        Assert.InRange(WeatherManager.currentTime, 14.5f, 14.6f);
        Assert.InRange(GameManager.instance.GetTimePlayed() - played, 0f, 0.1f);
        Assert.Equal(FacingDirect.LEFT, GameManager.instance.savedList.savableBlocks.itemTransferDictionary[1][pipe].storedItems[0].facingDirect);
        // The loaded world drops the tree (its leaf is missing) from savedList, not from the file.
        Assert.True(GameManager.instance.LoadGame().savableBlocks.treeDictionary.ContainsKey(0));
        Assert.False(GameManager.instance.savedList.savableBlocks.treeDictionary.ContainsKey(0));
    }

    // Taps a block beside the player and drags bag slots 10, 11, ... into its window's slots 0, 1, ...
    void Fill(Vector2 cell, int count)
    {
        // A 0.06 s touch opens the block's window. GetComponentInChildren returns the first
        // InventoryScript under uiHolder, and that is expected to be this window.
        Touch(Screen(cell), 0.06f);
        InventoryScript window = UIManager.uiHolder.GetComponentInChildren<InventoryScript>();
        for (int i = 0; i < count; i++) Drag(Icon(main, 10 + i), window.slots[i]);
        Press("Inventory/CloseButton");
    }

    [Fact]
    public void AFuelSavedMidBurnBurnsOnlyWhatWasLeft()
    {
        Floor();
        Vector2 furnace = new Vector2(2, 1), generator = new Vector2(-2, 1);
        Place(furnace, 13);
        Place(generator, 40);
        // The furnace's slots 0 and 1 get 2 of item 75 from bag slot 10 and 1 of item 4 from bag
        // slot 11. Slot 10 is then refilled with 1 of item 4 for the generator's slot 0.
        main.AddMultipleItems(75, 10, 2);
        main.AddMultipleItems(4, 11, 1);
        Fill(furnace, 2);
        main.AddMultipleItems(4, 10, 1);
        Fill(generator, 1);
        Assert.True(Block(furnace).GetComponent<FueledMachine>().isBurning());
        Assert.True(Block(generator).GetComponent<SolidFuelGenerator>().isBurning());

        // A log burns 15 s: 6 s before the first quit, 3 s before the second, so 6 s are left.
        Engine.Run(6f);
        Restart();
        Engine.Run(3f);
        Restart();
        // After the second restart 6 s of burn remain: both machines are still burning at 5 s and
        // have stopped by 7 s. If a load restored the full 15 s, they would still be burning here.
        Engine.Run(5f);
        Assert.True(Block(furnace).GetComponent<FueledMachine>().isBurning());
        Assert.True(Block(generator).GetComponent<SolidFuelGenerator>().isBurning());
        Engine.Run(2f);
        Assert.False(Block(furnace).GetComponent<FueledMachine>().isBurning());
        Assert.False(Block(generator).GetComponent<SolidFuelGenerator>().isBurning());
    }
}
