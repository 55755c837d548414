/*
 * Checks progress tracking: items crafted through the inventory UI or reported straight to
 * ProgressManager complete objectives and chapters, which send achievements, milestone times and
 * rewards. The guide and achievements windows are then read and their buttons invoked. Social and
 * ScreenShotSystem keep what was reported or shared in lists the tests read.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Progress as the game counts it: "Tracking" events from crafting, machines and the tutorial,
// chapters of the Canvas's ProgressManager, the guide and achievements windows.
public class ProgressTests : GameTest
{
    static ProgressManager Progress => ProgressManager.instance;

    public ProgressTests()
    {
        // Cleared first, so the asserts see only this test's reports and shares.
        Social.reportedAchievements.Clear();
        Social.reportedScores.Clear();
        ScreenShotSystem.instance.shared.Clear();
    }

    /// <summary>
    /// Reports each crafted item straight to ProgressManager, without the crafting UI.
    /// </summary>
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
        // Selects the first listed recipe, then crafts it from the log just added.
        crafting.slots[0].transform.GetChild(0).GetComponent<RecipeData>().OnPointerDown(Pointer(null, crafting.slots[0].transform.position));
        Press("Inventory/Crafting/CraftButton");
        Assert.True(Progress.objectiveTracker["Craft Oak Planks"]);

        Craft(17, 11);
        Assert.True(Progress.chapterCompleted["Getting Started"]);
        Assert.Contains("Getting Started", Social.reportedAchievements);
        // Chapter one shows 3 of 3 done, and chapter two 0 of its 4.
        Assert.Equal(new[] { "3/3", "0/4" }, Progress.chapterCompletionStrings);
        Assert.Equal(6f, Progress.statTracker["Items Crafted"]);
        Assert.True(Ui("LayerPanel").activeSelf);

        // Two seconds pass first, so the Industry milestone time lands between 2000 and 2100, and
        // the same time is sent as a score.
        Engine.Run(2);
        Craft(13, 40, 43);
        Progress.ItemOutput(Item(12));
        Assert.Contains("Industry", Social.reportedAchievements);
        long time = Progress.savedTimes["Industry"];
        Assert.InRange(time, 2000, 2100);
        Assert.Contains(new KeyValuePair<string, long>("Industry", time), Social.reportedScores);
    }

    [Fact]
    public void AMilestoneDoneAgainAfterAnUpdateGaveItAnObjectiveUnlocksAndKeepsItsTime()
    {
        Craft(5, 17, 11, 13, 40, 43);
        Progress.ItemOutput(Item(12));
        long time = Progress.savedTimes["Industry"];
        // A save from before an update that gave the chapter its cable objective.
        Progress.objectiveTracker.Remove("Craft Cable");
        Restart();
        Social.reportedAchievements.Clear();

        Craft(43);

        // The achievement is sent again, yet the saved time is not overwritten.
        Assert.Contains("Industry", Social.reportedAchievements);
        Assert.Equal(time, Progress.savedTimes["Industry"]);
    }

    [Fact]
    public void TheGuideHandsOutACompletedChaptersRewardOnceAndSharesIt()
    {
        Craft(5, 17, 11);
        Press("Hud/InventoryButton");
        Press("Inventory/Tabs/GuideTab");
        GuideUI guide = UIManager.uiHolder.GetComponentInChildren<GuideUI>();
        Transform chapter = guide.chaptersParent.GetChild(0);
        // Chapter one lists three objectives, and the first is ticked.
        Assert.Equal(3, chapter.childCount);
        Assert.True(chapter.GetChild(0).Find("Tick").gameObject.activeSelf);
        Assert.Equal("0/4", guide.chapterButtons[1].transform.GetChild(1).GetComponent<UnityEngine.UI.Text>().text);

        guide.transform.Find("RewardPanel/ClaimButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        guide.transform.Find("RewardScreen/CollectButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        guide.transform.Find("RewardScreen/ShareButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        // Claiming and collecting the reward leaves 7 in main slot 0, and sharing records the
        // chapter name.
        Assert.Equal(7, main.itemDatas[0].Amount);
        Assert.True(Progress.chaptersRewarded["Getting Started"]);
        Assert.Equal("Getting Started", ScreenShotSystem.instance.shared[^1]);
        Assert.False(guide.transform.Find("RewardPanel").gameObject.activeSelf);

        // The next chapter's reward is shown, but not claimable before its objectives are done.
        guide.chapterButtons[1].onClick.Invoke();
        Assert.True(guide.transform.Find("RewardPanel").gameObject.activeSelf);
        Assert.False(guide.transform.Find("RewardPanel/ClaimButton").gameObject.activeSelf);
    }

    [Fact]
    public void TheAchievementsListTicksWhatIsDoneAndSharesIt()
    {
        Craft(5, 17, 11);
        // Counts the first tree as chopped, through the same Tracking event the game sends.
        EventManager.TriggerEventWithStringFloat("Tracking", "ChopTree", 1);
        Press("Hud/PauseButton");
        Press("PausePanel/AchievementsButton");
        Press("PausePanel/AchievementsButton");

        Transform list = Ui("Achievements/List").transform;
        // Three entries: chapter one at 0, an undone one at 1 with no tick or share button, and
        // the tree at 2.
        Assert.Equal(3, list.childCount);
        Assert.Equal("Chop the first tree", list.GetChild(2).Find("Name").GetComponent<UnityEngine.UI.Text>().text);
        Assert.False(list.GetChild(1).Find("Tick").gameObject.activeSelf);
        Assert.False(list.GetChild(1).Find("Share").gameObject.activeSelf);
        list.GetChild(0).Find("Share").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        list.GetChild(2).Find("Share").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal(new[] { "Getting Started", "Chop the first tree" }, ScreenShotSystem.instance.shared);
    }

    [Fact]
    public void OnceChapterOneIsDoneMobsSpawnOnDarkGroundAwayFromThePlayer()
    {
        Floor();
        // Extra stone from x = 7 to 12 and a torch at (10, 1) make ground to the right, away from
        // the player, where a mob can spawn once the time is set to 0.
        for (int x = 7; x <= 12; x++) Place(new Vector2(x, 0), 0);
        Place(new Vector2(10, 1), 53);
        WeatherManager.instance.SetTime(0);
        // Until chapter one is done, no mob spawns, even in 10 s.
        Engine.Run(10);
        Transform mobs = player.transform.parent.Find("Mobs");
        Assert.Equal(0, mobs.childCount);

        Craft(5, 17, 11, 13, 40, 43);
        Progress.ItemOutput(Item(12));
        // Once the chapter is complete, one mob appears within 5.1 s.
        Engine.Run(5.1f);
        Assert.Equal(1, mobs.childCount);
        // The ground at 10 and 11 is lit by the torch standing at 10; the mob has since stepped toward the player.
        Assert.Equal(12, mobs.GetChild(0).position.x, 0);
    }
}
