/*
 * Drives the player through the loaded scene as a player would: on-screen buttons are held at
 * their screen positions, world cells and mobs are touched through Screen, and toolbar icons get
 * pointer events. Each test then reads the player's position, the hand display, tool durability or
 * the progress stats. Mob spawns a mob prefab directly under the scene's MobManager, so fights
 * don't wait on the game's own spawning.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The player's body and hand, driven through the scene prefab as a player would: the on-screen
// buttons, touches on the world and presses on the toolbar.
public class PlayerTests : GameTest
{
    /// <summary>
    /// Holds a UI button; the Hold(int) overload used elsewhere puts an item in hand instead.
    /// </summary>
    void Hold(string button, float seconds) => Touch(Ui(button).transform.position, seconds);

    GameObject Mob(float x, bool isDay)
    {
        MobManager mobs = player.transform.parent.Find("Mobs").GetComponent<MobManager>();
        // Spawned at height 1.5, half a cell above the floor top, and parented to the manager's
        // transform.
        GameObject mob = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Mobs/Mob"), new Vector3(x, 1.5f, 0), Quaternion.identity, mobs.transform);
        mob.GetComponent<BaseMob>().Init(player.gameObject, 0, mobs, isDay);
        return mob;
    }

    [Fact]
    public void CrouchingKeepsTheWalkFromGoingOverAnEdge()
    {
        Floor();
        player.transform.position = new Vector3(5, 1.5f, 0);

        // A short tap turns crouch on; the 2 s walk right then carries the player past x = 6,
        // where the floor ends, without dropping below y = 1.5.
        Hold("Hud/CrouchButton", 0.1f);
        Hold("Hud/RightButton", 2f);

        Assert.True(player.transform.position.x > 6);
        Assert.Equal(1.5f, player.transform.position.y, 3);
    }

    [Fact]
    public void TheFirstJumpOfANewGameJumps()
    {
        Floor();

        Hold("Hud/JumpButton", 0.2f);

        Assert.True(player.transform.position.y > 2f);
    }

    [Fact]
    public void HoldingJumpClimbsALadder()
    {
        Floor();
        for (int y = 1; y <= 4; y++) Place(new Vector2(2, y), 29);
        player.transform.position = new Vector3(2, 1.5f, 0);

        Hold("Hud/JumpButton", 3f);

        Assert.True(player.transform.position.y > 3.5f);
    }

    [Fact]
    public void HoldingJumpSwimsUpThroughWater()
    {
        Floor();
        for (int y = 1; y <= 5; y++)
        {
            // A one-wide water column walled with stone on both sides.
            Place(new Vector2(-1, y), 0);
            Place(new Vector2(0, y), 55);
            Place(new Vector2(1, y), 0);
        }

        Hold("Hud/JumpButton", 4f);

        Assert.True(player.transform.position.y > 3.5f);
    }

    [Fact]
    public void WalkingIntoAOneBlockStepJumpsOntoIt()
    {
        Floor();
        Place(new Vector2(2, 1), 0);

        Hold("Hud/RightButton", 1f);

        Assert.True(player.transform.position.x > 2.5f);
    }

    [Fact]
    public void WalkingIntoStairsStepsUpOntoThemEvenWithoutAutoJump()
    {
        Floor();
        player.autoJump = false;
        Place(new Vector2(2, 1), 27);

        Hold("Hud/RightButton", 1f);

        Assert.True(player.transform.position.x > 2.5f);
    }

    [Fact]
    public void PressingAToolbarItemPutsItInHand()
    {
        // Two adds of item 24 to slot 3 stack to 2, which the hand's count text must show.
        toolbar.AddItem(24, 3);
        toolbar.AddItem(24, 3);
        Engine.Frame();

        Icon(toolbar, 3).OnPointerDown(Pointer(null, toolbar.slots[3].transform.position));
        Engine.Frame();

        Assert.Same(Item(24).itemSprite, Ui("Hud/CurrentItem").GetComponent<Image>().sprite);
        Assert.Equal("2", Ui("Hud/CurrentItem/Text").GetComponent<Text>().text);
    }

    [Fact]
    public void TheLastItemButtonPutsTheLastFilledToolbarSlotInHand()
    {
        // Item 4 goes to slot 2 and item 24 to slot 5, so slot 5 is the last filled one.
        toolbar.AddItem(4, 2);
        toolbar.AddItem(24, 5);

        Press("Hud/LastItemButton");

        Assert.Same(Item(24).itemSprite, Ui("Hud/CurrentItem").GetComponent<Image>().sprite);
    }

    [Fact]
    public void PauseStopsTheGameUntilResumed()
    {
        Floor();
        float x = player.transform.position.x;

        Press("Hud/PauseButton");
        // While paused, a held move button moves nothing.
        Hold("Hud/RightButton", 0.5f);
        Assert.True(Ui("PausePanel").activeSelf);
        Assert.Equal(x, player.transform.position.x);

        Press("PausePanel/ResumeButton");
        Hold("Hud/RightButton", 0.5f);
        Assert.False(Ui("PausePanel").activeSelf);
        Assert.True(player.transform.position.x > x + 1);
    }

    [Fact]
    public void HoldingAFingerOnAMobHitsItWithTheToolWhichWearsOutAndASpareTakesItsPlace()
    {
        Floor();
        // The toolbar axe in slot 0 has 2 uses left, and the spare waits in main slot 5.
        toolbar.AddItem(16, 0, 2);
        main.AddItem(16, 5);
        player.ChangeSelectedSlot(0);
        GameObject mob = Mob(1.5f, true);
        Engine.Run(0.2f);

        Touch(Screen(mob.transform.position), 0.2f);

        // Two hits of the axe's 3 take the mob's 5 health and the axe's last 2 uses.
        Assert.True(mob == null);
        // The worn-out axe is replaced by the spare at full durability, leaving main slot 5 empty
        // (-1).
        Assert.Equal(16, toolbar.items[0].itemID);
        Assert.Equal(((ToolBase)Item(16)).durability, toolbar.itemDatas[0].metaData);
        Assert.Equal(-1, main.items[5].itemID);
        // One pick-up counted for each axe put into a slot: the two given and the spare moved in.
        Assert.Equal(3, ProgressManager.instance.statTracker["Items Picked Up"]);
    }

    [Fact]
    public void AMobNearbyComesToThePlayerAndHurtsThemAndAKilledOneDropsItsLoot()
    {
        Floor();
        Hold(16);
        GameObject mob = Mob(4.5f, false);
        HealthManager health = canvas.GetComponent<HealthManager>();

        // The night mob walks from x = 4.5 to below 1, and its hit empties the last heart.
        Engine.Run(2f);
        Assert.True(mob.transform.position.x < 1);
        Assert.Same(health.emptyHeart, health.hearts[9].sprite);

        Touch(Screen(mob.transform.position), 0.5f);
        Assert.True(mob == null);
        // Its loot, silk or iron ore, lies where it fell.
        Hold("Hud/RightButton", 1f);
        Assert.Equal(1, Held(9) + Held(75));
    }

    [Fact]
    public void ATapHitsOnlyAMobUnderTheFingerAndAHitPushesItAway()
    {
        Floor();
        Hold(16);
        float durability = toolbar.itemDatas[0].metaData;
        // The last touch lifted where the mob now stands.
        Touch(Screen(new Vector2(2.5f, 1.5f)), 0.02f);
        GameObject mob = Mob(2.5f, true);

        // A tap away from the mob uses no durability; only the tap on it does, and that hit throws
        // it past x = 4.
        Touch(Screen(new Vector2(-4.5f, 4.5f)), 0.02f);
        Assert.Equal(durability, toolbar.itemDatas[0].metaData);

        Touch(Screen(mob.transform.position), 0.02f);
        Assert.NotEqual(durability, toolbar.itemDatas[0].metaData);
        Engine.Run(0.2f);
        Assert.True(mob.transform.position.x > 4);
    }

    [Fact]
    public void AMouseClickOnAMobHitsIt()
    {
        Floor();
        Hold(16);
        float durability = toolbar.itemDatas[0].metaData;
        GameObject mob = Mob(2.5f, true);
        Engine.Run(0.1f);

        // Mouse input alone, with no touch, also hits.
        Input.SetMousePosition(Screen(mob.transform.position));
        Input.SetMouseButton(0, true);
        Engine.Frame();
        Input.SetMouseButton(0, false);

        Assert.NotEqual(durability, toolbar.itemDatas[0].metaData);
    }

    [Fact]
    public void WalkingOverADropPicksItUp()
    {
        Floor();
        // Two of item 4 are dropped at (3, 1); walking right puts both in toolbar slot 0 and
        // counts 2 pick-ups.
        WorldManager.instance.SpawnDropObject(Item(4), -1, 2, new Vector2(3, 1));

        Hold("Hud/RightButton", 1f);

        Assert.Equal(4, toolbar.items[0].itemID);
        Assert.Equal(2, toolbar.itemDatas[0].Amount);
        Assert.Equal(2, ProgressManager.instance.statTracker["Items Picked Up"]);
    }
}
