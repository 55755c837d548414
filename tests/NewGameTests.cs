using BayatGames.SaveGameFree.Types;
using UnityEngine;
using Xunit;

// A new game as the start begins it, in the start's world: dirt under the spawn point and the
// tutorial's oak tree.
public class NewGameTests : GameTest
{
    public NewGameTests() : base(startWorld: true) { }

    [Fact]
    public void ANewPlayerLandsUnhurtBesideTheFirstTreeAndChoppingItsFourLogsCountsOnce()
    {
        Engine.Run(1);
        Assert.Equal(12.5f, player.transform.position.y, 2);
        Assert.Equal(10, Hearts());
        Assert.Equal("Dirt", Block(new Vector2(0, 11)).name);
        SavableTree tree = GameManager.instance.savedList.savableBlocks.treeDictionary[0];
        Assert.Equal(9, tree.leafPositions.Count);
        Press("Hud/GuideArrow");
        Assert.False(Ui("Hud/GuideArrow").activeSelf);

        // The trunk by hand, bottom to top; the leaves decay once the top log is gone.
        foreach (Vector2 log in TutorialManager.instance.logVecs)
        {
            Assert.Equal("Oak Log", Block(log).name);
            Touch(Screen(log), 2.1f);
        }
        Engine.Run(11);
        foreach (Vector2Save leaf in tree.leafPositions) Assert.Null(Block(leaf));
        Assert.Empty(GameManager.instance.savedList.savableBlocks.treeDictionary);
        Assert.Equal(1f, ProgressManager.instance.statTracker["ChopTree"]);
        Assert.Single(Social.reportedAchievements, "ChopTree");

        // The logs lie where the trunk stood.
        Touch(Ui("Hud/RightButton").transform.position, 0.8f);
        Assert.Equal(4, Held(4));

        Restart();
        Assert.Equal(4, TutorialManager.instance.treeChopped);
        Assert.False(Ui("Hud/GuideArrow").activeSelf);
        Assert.Equal("Dirt", Block(new Vector2(0, 11)).name);
    }
}
