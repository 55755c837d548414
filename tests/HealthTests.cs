/*
 * Drives the player's health and hunger through the running game GameTest sets up, reading most
 * results off the HUD hearts, where a full heart counts 1 and a half heart 0.5. Tests stand the
 * player on the stone floor and then use a held item on open sky, move the player onto damaging
 * blocks or call Player's damage and hunger methods directly. The engine is then run for set
 * seconds. Where a damage source could be cut short by a burn ending, the burn is started and then
 * put out first.
 */
using UnityEngine;
using Xunit;

// The player's health and hunger, read from the hearts on the HUD.
public class HealthTests : GameTest
{
    /// <summary>
    /// Looked up on every use, so it follows the player object that GameTest's Begin creates.
    /// </summary>
    Player body => player.GetComponent<Player>();

    // Holds a finger on the open sky, where the held item is used.
    void HoldOnTheSky(float seconds) => Touch(Screen(new Vector2(3, 5)), seconds);

    [Fact]
    public void EatingAnAppleFillsTheStomach()
    {
        Floor();
        // AddItem puts the item in toolbar slot 0 and ChangeSelectedSlot(0) makes it the held
        // item.
        toolbar.AddItem(24, 0);
        player.ChangeSelectedSlot(0);
        body.UseHunger(4);

        // A 3.2 s hold is long enough for the item to be used up, leaving slot 0 empty at -1.
        HoldOnTheSky(3.2f);

        // The third argument is the number of decimal places compared.
        Assert.Equal(8, body.CurrentPlayerHunger, 3);
        Assert.Equal(-1, toolbar.items[0].itemID);
    }

    [Fact]
    public void UsingARainCharmMakesItRain()
    {
        Floor();
        toolbar.AddItem(153, 0);
        player.ChangeSelectedSlot(0);

        HoldOnTheSky(3.2f);

        Assert.True(WeatherManager.instance.raining);
        Assert.Equal(-1, toolbar.items[0].itemID);
    }

    [Fact]
    public void AFallOfMoreThanFiveBlocksHurts()
    {
        Floor();
        player.transform.position = new Vector3(0, 5.5f, 0);
        // Standing height is 1.5, so this is a 4-unit fall that costs nothing, while the 8-unit
        // fall from 9.5 costs 4 hearts.
        Engine.Run(1f);
        Assert.Equal(10, Hearts());

        player.transform.position = new Vector3(0, 9.5f, 0);
        Engine.Run(1f);
        Assert.Equal(6, Hearts());
    }

    [Fact]
    public void LavaBurns()
    {
        Floor();
        Place(new Vector2(3, 1), 56);
        player.transform.position = new Vector3(3, 1.5f, 0);

        Engine.Run(1f);

        // One second in block 56 costs two hearts.
        Assert.Equal(8, Hearts());

        // Out of the lava the burn runs on for its 5 s; lava entered again burns again.
        player.transform.position = new Vector3(0, 1.5f, 0);
        Engine.Run(5f);
        float hearts = Hearts();
        player.transform.position = new Vector3(3, 1.5f, 0);
        Engine.Run(1f);
        // Re-entering must lower the hearts further from wherever the expired burn left them.
        Assert.True(Hearts() < hearts);
    }

    [Fact]
    public void TheVoidHurts()
    {
        // A lone block far below the floor's level; the player stands on it and loses 3 hearts in
        // 1.2 s.
        Place(new Vector2(0, -120), 0);
        player.transform.position = new Vector3(0, -118.5f, 0);

        Engine.Run(1.2f);

        Assert.Equal(7, Hearts());
    }

    [Fact]
    public void TheVoidGoesOnHurtingAfterWaterPutsOutABurn()
    {
        for (int x = -3; x <= 3; x++) Place(new Vector2(x, -120), 0);
        Place(new Vector2(3, -119), 56);
        Place(new Vector2(-3, -119), 55);
        player.transform.position = new Vector3(3, -118.5f, 0);
        // A tenth of a second in block 56 starts a burn and a tenth in block 55 ends it, before
        // the player moves to plain floor.
        Engine.Run(0.1f);
        player.transform.position = new Vector3(-3, -118.5f, 0);
        Engine.Run(0.1f);
        player.transform.position = new Vector3(0, -118.5f, 0);
        float hearts = Hearts();

        Engine.Run(1.2f);

        Assert.True(Hearts() < hearts);
    }

    [Fact]
    public void StarvingHurtsDownToHalfAHeart()
    {
        Floor();
        // Hunger used up by 10; 45 s of starving is expected to leave one heart and the player
        // alive.
        body.UseHunger(10);

        Engine.Run(45f);

        Assert.Equal(1, Hearts());
        Assert.False(body.isDead);
    }

    [Fact]
    public void StarvingGoesOnAfterWaterPutsOutABurn()
    {
        Floor();
        Place(new Vector2(3, 1), 56);
        Place(new Vector2(-3, 1), 55);
        body.UseHunger(10);
        player.transform.position = new Vector3(3, 1.5f, 0);
        Engine.Run(0.1f);
        player.transform.position = new Vector3(-3, 1.5f, 0);
        Engine.Run(0.1f);
        player.transform.position = new Vector3(0, 1.5f, 0);
        // The brief touch of block 56 has cost one heart.
        Assert.Equal(9, Hearts());

        Engine.Run(10f);

        // Ten more seconds of starving cost two hearts after the burn was put out.
        Assert.Equal(7, Hearts());
    }

    [Fact]
    public void AFullStomachHeals()
    {
        Floor();
        // Four damage from full leaves six hearts; 33 s with a full stomach restores all ten at
        // the cost of some hunger.
        body.TakeDamage(4, player.transform.position);
        Assert.Equal(6, Hearts());

        Engine.Run(33f);

        Assert.Equal(10, Hearts());
        Assert.True(body.CurrentPlayerHunger < 10);
    }

    // Respawning at a bed slept in is in BuildingTests.
    [Fact]
    public void DyingEmptiesTheBagsAndTheDeathPanelRespawnsAtTheStartPoint()
    {
        Floor();
        toolbar.AddItem(4, 0);

        // Ten damage from full health kills, which opens the death panel and disables the
        // controller.
        body.TakeDamage(10, player.transform.position);
        Assert.True(Ui("DeathPanel").activeSelf);
        Assert.False(player.enabled);

        Press("DeathPanel/RespawnButton");
        // The respawn point is expected within 0.1 of (0.5, 13), with the first slot of both bag
        // and toolbar emptied.
        Assert.True(Vector3.Distance(new Vector3(0.5f, 13, 0), player.transform.position) < 0.1f);
        Assert.Equal(10, Hearts());
        Assert.Equal(-1, main.items[0].itemID);
        Assert.Equal(-1, toolbar.items[0].itemID);
        Assert.False(Ui("DeathPanel").activeSelf);
    }
}
