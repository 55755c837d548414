using System.Collections.Generic;
using BayatGames.SaveGameFree.Types;
using UnityEngine;
using Xunit;

// Crops and trees through the game's own prefabs and data, handled by touch as a player would.
public class FarmingTests : GameTest
{
    [Fact]
    public void ACropGrowsByDayFasterInTheRainAndWithFertiliserAndDropsItsHarvest()
    {
        Floor();
        WeatherManager.instance.chanceOfRain = 0;
        Vector2 cell = new Vector2(2, 2);
        GameObject soil = Place(new Vector2(2, 1), 1);
        GameObject plant = Place(cell, 211);
        SavablePlant saved = GameManager.instance.savedList.savableBlocks.savablePlantDictionary[1][(Vector3)cell];

        // Noon: rain waters the soil and halves the two minutes a stage takes.
        WeatherManager.instance.StartRaining();
        Assert.Same(WorldManager.instance.dirtSprites[1], soil.GetComponent<SpriteRenderer>().sprite);
        Engine.Run(59, 0.1f);
        Assert.Equal(0, saved.stage);
        Engine.Run(2, 0.1f);
        Assert.Equal(1, saved.stage);
        // The night (20:00 to 6:00) holds the next stage back.
        Engine.Run(64, 0.1f);
        Assert.Equal(1, saved.stage);

        // Six fertilisers make a stage.
        for (int i = 0; i < 12; i++)
        {
            Hold(50);
            Touch(Screen(cell), 0.06f);
        }
        Assert.Equal(3, saved.stage);
        Assert.Equal("Wheat SeedsGrown", plant.name);
        // A grown crop takes no more.
        Hold(50);
        Touch(Screen(cell), 0.06f);
        Assert.Equal(1, Held(50));

        Touch(Screen(cell), 1f);
        Assert.True(plant == null);
        Assert.Same(WorldManager.instance.dirtSprites[2], soil.GetComponent<SpriteRenderer>().sprite);
        player.transform.position = new Vector3(2, 2.5f, 0);
        Engine.Run(0.5f);
        Assert.Equal(1, Held(214));
        // Its soil, broken later, drops no seed of the crop gone.
        Random.InitState(1);
        Break(new Vector2(2, 1));
        Engine.Run(0.5f);
        Assert.Equal(0, Held(211));
    }

    [Fact]
    public void ASeedIsPlantedOnlyOnDirtAndASaplingOnlyOnABlock()
    {
        Floor();
        Place(new Vector2(3, 1), 1);
        Hold(211);
        Touch(Screen(new Vector2(2, 3)), 0.06f);
        Touch(Screen(new Vector2(2, 1)), 0.06f);
        Assert.Null(Block(new Vector2(2, 3)));
        Assert.Null(Block(new Vector2(2, 1)));
        Touch(Screen(new Vector2(3, 2)), 0.06f);
        Assert.Equal("Wheat Seeds", Block(new Vector2(3, 2)).name);

        Hold(8);
        Touch(Screen(new Vector2(-2, 3)), 0.06f);
        Assert.Null(Block(new Vector2(-2, 3)));
        Assert.Equal(1, Held(8));
    }

    [Fact]
    public void AnUnwateredCropTakesTwoMinutesAStageAndKeepsItsGrowthThroughASave()
    {
        Floor();
        WeatherManager.instance.chanceOfRain = 0;
        Vector2 cell = new Vector2(2, 2);
        Place(new Vector2(2, 1), 1);
        Place(cell, 211);
        SavablePlant saved = GameManager.instance.savedList.savableBlocks.savablePlantDictionary[1][(Vector3)cell];
        for (int i = 0; i < 6; i++)
        {
            Hold(50);
            Touch(Screen(cell), 0.06f);
        }
        Assert.Equal(1, saved.stage);
        Engine.Run(61, 0.1f);
        Assert.Equal(1, saved.stage);

        // 61 s of the stage's 120 s grew before the save: 8 s more until sunset at 20:00, the
        // night until 6:00 (50 s), then the last 51 s.
        Restart();
        WeatherManager.instance.chanceOfRain = 0;
        saved = GameManager.instance.savedList.savableBlocks.savablePlantDictionary[1][(Vector3)cell];
        Engine.Run(108, 0.1f);
        Assert.Equal(1, saved.stage);
        Engine.Run(3, 0.1f);
        Assert.Equal(2, saved.stage);
    }

    [Fact]
    public void AWateredCropKeepsWhatIsLeftOfItsWateringThroughTwoSaves()
    {
        Floor();
        WeatherManager.instance.chanceOfRain = 0;
        WeatherManager.instance.minRainLength = WeatherManager.instance.maxRainLength = 0.5f;
        Place(new Vector2(2, 1), 1);
        Place(new Vector2(2, 2), 211);
        // 30 s of rain and 600 s after it: 630 s of watering, 40 s of it gone before the first
        // save and 10 s more before the second, 580 s left.
        WeatherManager.instance.StartRaining();
        Engine.Run(40, 0.1f);
        Restart();
        WeatherManager.instance.chanceOfRain = 0;
        Engine.Run(10, 0.1f);
        Restart();
        Engine.Run(1, 0.1f);

        SavablePlant saved = GameManager.instance.savedList.savableBlocks.savablePlantDictionary[1][new Vector3(2, 2, 0)];
        Assert.True(saved.watered);
        Assert.InRange(saved.wateredStartTime + saved.wateredLength - Time.time, 578f, 580f);
    }

    [Fact]
    public void ACropWateredPartWayThroughAStageKeepsItsGrowthThroughASave()
    {
        Floor();
        WeatherManager.instance.chanceOfRain = 0;
        WeatherManager.instance.minRainLength = WeatherManager.instance.maxRainLength = 0.1f;
        WeatherManager.instance.SetTime(6);
        Place(new Vector2(2, 1), 1);
        Place(new Vector2(2, 2), 211);
        Engine.Run(30, 0.1f);
        WeatherManager.instance.StartRaining();
        Engine.Run(10, 0.1f);

        // 40 s of the stage's 120 s before the save; the other 80 at twice the speed.
        Restart();
        WeatherManager.instance.chanceOfRain = 0;
        SavablePlant saved = GameManager.instance.savedList.savableBlocks.savablePlantDictionary[1][new Vector3(2, 2, 0)];
        Engine.Run(30, 0.1f);
        Assert.Equal(0, saved.stage);
        Engine.Run(12, 0.1f);
        Assert.Equal(1, saved.stage);
    }

    [Fact]
    public void ACropWhoseWateringEndsPartWayThroughAStageKeepsItsGrowthThroughASave()
    {
        Floor();
        WeatherManager.instance.chanceOfRain = 0;
        WeatherManager.instance.minRainLength = WeatherManager.instance.maxRainLength = 0.1f;
        WeatherManager.instance.SetTime(21);
        Engine.Frame();
        // Planted in the rain at night: 606 s of watering, the night held for 590 s of it.
        WeatherManager.instance.StartRaining();
        Place(new Vector2(2, 1), 1);
        Place(new Vector2(2, 2), 211);
        WeatherManager.instance.daySpeedMultiplier = 0;
        Engine.Run(590, 0.1f);
        WeatherManager.instance.daySpeedMultiplier = 0.1f;
        WeatherManager.instance.SetTime(5);
        // Sunrise 5 s on; the watering ends 11 s into the stage and 9 s go by before the save.
        Engine.Run(25, 0.1f);

        // 20 s of the stage's 120 s grew before the save; 100 s are left.
        Restart();
        WeatherManager.instance.chanceOfRain = 0;
        SavablePlant saved = GameManager.instance.savedList.savableBlocks.savablePlantDictionary[1][new Vector3(2, 2, 0)];
        Assert.False(saved.watered);
        Engine.Run(98, 0.1f);
        Assert.Equal(0, saved.stage);
        Engine.Run(4, 0.1f);
        Assert.Equal(1, saved.stage);
    }

    [Fact]
    public void ACropGrowsOnWhenTheLeafThatKeptTheRainOffIsBroken()
    {
        Floor();
        WeatherManager.instance.chanceOfRain = 0;
        WeatherManager.instance.minRainLength = WeatherManager.instance.maxRainLength = 0.1f;
        WeatherManager.instance.SetTime(6);
        Place(new Vector2(2, 1), 1);
        Place(new Vector2(2, 2), 211);
        Place(new Vector2(2, 3), 6);
        SavablePlant saved = GameManager.instance.savedList.savableBlocks.savablePlantDictionary[1][new Vector3(2, 2, 0)];
        // The leaf lets the light through and keeps the rain off.
        WeatherManager.instance.StartRaining();
        Engine.Run(40, 0.1f);
        Assert.False(saved.watered);
        Break(new Vector2(2, 3));
        Engine.Run(79, 0.1f);
        Assert.Equal(0, saved.stage);
        Engine.Run(2, 0.1f);
        Assert.Equal(1, saved.stage);
    }

    [Fact]
    public void ACropGoneWithItsSoilNoLongerFollowsTheSunAndCanBePlantedAgain()
    {
        Floor();
        Place(new Vector2(2, 1), 1);
        Place(new Vector2(2, 2), 211);
        Break(new Vector2(2, 1));
        Engine.Run(0.1f);
        Assert.Null(Block(new Vector2(2, 2)));
        Assert.False(GameManager.instance.savedList.savableBlocks.basicBlockArray[1].ContainsKey(new Vector3(2, 1, 0)));
        List<string> heard = new List<string>();
        EventManager.StartListening("SunSet", () => heard.Add("SunSet"));
        WeatherManager.instance.SetTime(19);
        Engine.Run(5.1f);
        Assert.Single(heard);

        // New soil takes a new crop.
        Place(new Vector2(2, 1), 1);
        Place(new Vector2(2, 2), 211);
        Assert.NotNull(Block(new Vector2(2, 2)).GetComponent<PlantScript>());
    }

    // Plants a sapling on the floor, taps it and lets it grow; the tree's saved record.
    SavableTree GrowTree()
    {
        Floor();
        Vector2 cell = new Vector2(3, 1);
        Place(cell, 8);
        Touch(Screen(cell), 0.06f);
        Assert.True(WorldManager.instance.saplingPS.isPlaying);
        Engine.Run(60, 0.1f);
        Assert.Equal("Oak Log", Block(cell).name);
        return GameManager.instance.savedList.savableBlocks.treeDictionary[0];
    }

    // Fells the tree by touch, its trunk from the bottom to the top log, lets the leaves decay and
    // walks along the floor through what fell.
    void Fell(SavableTree tree, List<Vector2> leaves)
    {
        for (float y = tree.position.y; y <= tree.rootLogPos.y; y++) Touch(Screen(new Vector2(tree.position.x, y)), 2.5f);
        Engine.Run(10, 0.1f);
        foreach (Vector2 pos in leaves) Assert.Null(Block(pos));
        Touch(Ui("Hud/RightButton").transform.position, 1f);
        Assert.False(GameManager.instance.savedList.savableBlocks.treeDictionary.ContainsKey(0));
    }

    [Fact]
    public void ASaplingGrowsIntoATreeWhoseLeavesDropFruitAndSaplingsOnceItIsFelled()
    {
        Random.InitState(2);
        SavableTree tree = GrowTree();
        List<Vector2> leaves = new List<Vector2>();
        int apples = 0, saplings = 0;
        foreach (Vector2Save pos in tree.leafPositions)
        {
            leaves.Add(pos);
            ItemBase drop = Block(pos).GetComponent<Leaf>().itemToSpawn;
            if (drop == Item(24)) apples++;
            if (drop == Item(8)) saplings++;
        }
        Assert.True(apples > 0 && saplings > 0);

        Fell(tree, leaves);
        Assert.Equal(apples, Held(24));
        Assert.Equal(saplings, Held(8));
    }

    [Fact]
    public void AFelledTreeWhoseLeafIsMissingFromTheSaveIsDroppedOnLoad()
    {
        Random.InitState(2);
        SavableTree tree = GrowTree();
        Break(tree.rootLogPos);
        Engine.Frame();
        GameManager.instance.savedList.savableBlocks.basicBlockArray[1].Remove((Vector2)tree.leafPositions[0]);
        Restart();
        Assert.False(GameManager.instance.savedList.savableBlocks.treeDictionary.ContainsKey(0));
    }

    [Fact]
    public void ASilkWormInfestsLeavesThatDropSilk()
    {
        Random.InitState(2);
        SavableTree tree = GrowTree();
        List<Vector2> leaves = new List<Vector2>();
        foreach (Vector2Save pos in tree.leafPositions) leaves.Add(pos);
        Vector2 leaf = leaves[leaves.Count - 1];

        Hold(33);
        Touch(Screen(leaf), 0.06f);
        Assert.Equal(0, Held(33));
        Assert.Contains(true, tree.infectedLeaves);
        Engine.Run(26, 0.1f);
        Assert.Equal("Infested Oak Leaf", Block(leaf).name);
        // It has spread to one neighbour.
        Assert.Equal(2, leaves.FindAll(pos => Block(pos).GetComponent<Leaf>().isInfected).Count);

        Fell(tree, leaves);
        Assert.True(Held(9) > 0);
    }
}
