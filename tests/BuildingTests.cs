/*
 * Checks building items by touch: every test lays a floor, picks an item with Hold and taps a cell
 * to place it, then reads the placed object, the saved block data for layer 1 and the light values
 * in LightController. Some tests tap the placed item again to use it, or hold item 161 and tap to
 * flip or turn it, checked by localScale.x or by the saved facing. Engine.Run between taps lets
 * cooldowns and the day clock advance.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Doors, hatches, beds, stairs, torches and chimneys placed and used by touch, as a player would.
public class BuildingTests : GameTest
{
    /// <summary>
    /// Touches the screen point of a world cell, passing 0.06 to Touch; every placing and using
    /// step below goes through it.
    /// </summary>
    void Tap(Vector2 cell) => Touch(Screen(cell), 0.06f);

    [Fact]
    public void ADoorGoesOnlyWhereItFitsOpensClosesAndFlips()
    {
        Floor();
        Vector2 cell = new Vector2(3, 1);
        Hold(25);
        // Not where its top would stand in a block.
        Place(new Vector2(-3, 2), 0);
        Tap(new Vector2(-3, 1));
        Assert.Null(Block(new Vector2(-3, 1)));
        Tap(cell);
        GameObject door = Block(cell);
        // The door fills two cells, the tapped one and the one above, and both resolve to the same
        // object.
        Assert.Same(door, Block(cell + Vector2.up));
        Collider2D collider = door.GetComponent<Collider2D>();
        // This saved entry is read once, keyed by layer 1 and the cell as a Vector3, so the later
        // checks pass only if toggling updates this same object.
        SavableLargeBlock saved = GameManager.instance.savedList.savableBlocks.largeBlockDictionary[1][(Vector3)cell];
        Assert.False(collider.isTrigger);

        // A door changes at most once in 0.3 s.
        Engine.Run(0.3f);
        Tap(cell);
        Assert.True(collider.isTrigger);
        Assert.True(saved.activeState);
        // Open, the door's upper cell has light transparency 1; closed, it is 0.
        Assert.Equal(1f, LightController.instance.lvs[1][cell + Vector2.up].transparency);
        // The wait is needed before each tap; without it the tap falls inside the 0.3 s window and
        // changes nothing.
        Engine.Run(0.3f);
        Tap(cell);
        Assert.False(collider.isTrigger);
        Assert.False(saved.activeState);
        Assert.Equal(0f, LightController.instance.lvs[1][cell + Vector2.up].transparency);

        Hold(161);
        Tap(cell);
        // A flip sets scale.x to -1 both on the object and in its saved entry.
        Assert.Equal(-1f, door.transform.localScale.x);
        Assert.Equal(-1f, saved.scale.x);
    }

    [Fact]
    public void AHatchOpensClosesAndFlips()
    {
        Floor();
        Vector2 cell = new Vector2(3, 1);
        Hold(26);
        Tap(cell);
        GameObject hatch = Block(cell);
        var blocks = GameManager.instance.savedList.savableBlocks;
        // The hatch records LEFT as its facing, and its open state is kept in
        // toggleBlockDictionary instead of on a saved large block.
        Assert.Equal(FacingDirect.LEFT, blocks.rotatableBlockDictionary[1][(Vector3)cell]);

        Tap(cell);
        // Open means the collider is disabled, unlike the door, whose collider becomes a trigger,
        // and the hatch's own cell passes light.
        Assert.False(hatch.GetComponent<Collider2D>().enabled);
        Assert.True(blocks.toggleBlockDictionary[1][(Vector3)cell]);
        Assert.Equal(1f, LightController.instance.lvs[1][cell].transparency);
        Tap(cell);
        Assert.True(hatch.GetComponent<Collider2D>().enabled);
        Assert.False(blocks.toggleBlockDictionary[1][(Vector3)cell]);
        Assert.Equal(0f, LightController.instance.lvs[1][cell].transparency);

        Hold(161);
        Tap(cell);
        Assert.Equal(FacingDirect.RIGHT, blocks.rotatableBlockDictionary[1][(Vector3)cell]);
    }

    [Fact]
    public void SleepingInABedAtNightSkipsToMorningAndSetsTheSpawnPointAndAFlippedBedKeepsItsCells()
    {
        Floor();
        Vector2 cell = new Vector2(3, 1);
        Hold(100);
        Tap(cell);
        // The bed takes the tapped cell and the one to its right.
        Assert.NotNull(Block(cell + Vector2.right));
        Text message = Ui("Hud/Message").GetComponent<Text>();
        // A second tap tries to sleep; at the starting hour it is refused with this message.
        Tap(cell);
        Assert.Equal("It's too early to sleep...", message.text);

        // 21:00: the fade ends in the morning with the spawn point above the bed.
        Engine.Run(75, 0.1f);
        Tap(cell);
        // 2.1 s lets the fade finish; the clock then reads 8 to one decimal place.
        Engine.Run(2.1f);
        Assert.Equal(8f, WeatherManager.currentTime, 1);
        // RespawnDelay is called directly so the player moves to the spawn point, which the bed
        // set one cell above its tapped cell, at (3,2).
        player.GetComponent<Player>().RespawnDelay();
        Assert.Equal(new Vector3(3, 2, 0), player.transform.position);
        // A fade raised by its event wakes no bed.
        WeatherManager.instance.SetTime(22);
        EventManager.TriggerEvent("FadeToBlack");
        Engine.Run(2.1f);
        // The clock has only run on past 22 and has not jumped to morning.
        Assert.True(WeatherManager.currentTime > 22);

        // The hammer flips it on the same two cells.
        GameObject bed = Block(cell);
        Hold(161);
        Tap(cell);
        Assert.Equal(-1f, bed.transform.localScale.x);
        Assert.Same(bed, Block(cell));
        Assert.Same(bed, Block(cell + Vector2.right));
    }

    [Fact]
    public void StairsTurnWithTheHammer()
    {
        Floor();
        Vector2 cell = new Vector2(3, 1);
        Hold(27);
        Tap(cell);
        var rotations = GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[1];
        Assert.Equal(FacingDirect.LEFT, rotations[(Vector3)cell]);
        Hold(161);
        Tap(cell);
        // Each hammer tap steps the facing from LEFT to RIGHT, UP, then DOWN.
        Assert.Equal(FacingDirect.RIGHT, rotations[(Vector3)cell]);
        Tap(cell);
        Assert.Equal(FacingDirect.UP, rotations[(Vector3)cell]);
        Tap(cell);
        Assert.Equal(FacingDirect.DOWN, rotations[(Vector3)cell]);
    }

    [Fact]
    public void ATorchSticksToASolidNeighbourAndTheHammerMovesItToTheNext()
    {
        Floor();
        Vector2 cell = new Vector2(3, 1);
        // The block to the right gives the torch a second solid neighbour besides the floor below.
        Place(cell + Vector2.right, 0);
        Hold(53);
        Tap(cell);
        var rotations = GameManager.instance.savedList.savableBlocks.rotatableBlockDictionary[1];
        // The torch first rests on the floor (DOWN); the hammer moves it to the next solid
        // neighbour, RIGHT.
        Assert.Equal(FacingDirect.DOWN, rotations[(Vector3)cell]);
        Hold(161);
        Tap(cell);
        Assert.Equal(FacingDirect.RIGHT, rotations[(Vector3)cell]);

        // The torch now hangs on the right block, so losing the floor leaves it; losing that block
        // removes the torch and its light entry.
        Break(cell + Vector2.down);
        Engine.Frame();
        Assert.NotNull(Block(cell));
        Break(cell + Vector2.right);
        Engine.Frame();
        Assert.Null(Block(cell));
        Assert.False(LightController.instance.lvs[1].ContainsKey(cell));
    }

    [Fact]
    public void AChimneySmokes()
    {
        Floor();
        Vector2 cell = new Vector2(3, 1);
        Hold(28);
        Tap(cell);
        // The smoke is a ParticleSystem among the chimney's children, already playing and half a
        // cell above the cell's centre.
        ParticleSystem smoke = Block(cell).GetComponentInChildren<ParticleSystem>();
        Assert.True(smoke.isPlaying);
        Assert.Equal(new Vector3(3, 1.5f, 0), smoke.transform.position);
    }
}
