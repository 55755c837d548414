using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Progress as the game counts it: "Tracking" events from crafting, machines and the tutorial,
// chapters of the Canvas's ProgressManager, the guide and achievements windows.
public class ProgressTests : GameTest
{
    static ProgressManager Progress => ProgressManager.instance;

    static void Craft(params int[] ids)
    {
        foreach (int id in ids) Progress.ItemCrafted(Item(id));
    }

    [Fact]
    public void CraftingCompletesTheChaptersSendingAchievementsAndTheMilestoneTime()
    {
        main.AddMultipleItems(4, -1, 1);
        Press("Hud/InventoryButton");
        InventoryScript crafting = Ui("Inventory/Crafting/RecipeList").GetComponent<InventoryScript>();
        crafting.slots[0].transform.GetChild(0).GetComponent<RecipeData>().OnPointerDown(Pointer(null, crafting.slots[0].transform.position));
        Press("Inventory/Crafting/CraftButton");
        Assert.True(Progress.objectiveTracker["Craft Oak Planks"]);

        Craft(17, 11);
        Assert.True(Progress.chapterCompleted["Getting Started"]);
        Assert.Contains("Getting Started", Social.reportedAchievements);
        Assert.Equal(new[] { "3/3", "0/4" }, Progress.chapterCompletionStrings);
        Assert.Equal(6f, Progress.statTracker["Items Crafted"]);
        Assert.True(Ui("LayerPanel").activeSelf);

        Engine.Run(2);
        Craft(13, 40, 43);
        Progress.ItemOutput(Item(12));
        Assert.Contains("Industry", Social.reportedAchievements);
        long time = Progress.savedTimes["Industry"];
        Assert.InRange(time, 2000, 2100);
        Assert.Contains(new KeyValuePair<string, long>("Industry", time), Social.reportedScores);
    }
}
