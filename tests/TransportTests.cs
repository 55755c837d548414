/*
 * Builds small pipe layouts with Place and Chest, runs the engine until items have moved, and then
 * counts what each chest or machine holds. Chest fills a chest through IItemInput.AddItem with
 * FacingDirect.NULL. Several tests push items straight into pipes with the same call, giving a
 * facing. A wrench held with Hold is used on a pipe by tapping its cell. RebuiltBeside breaks a
 * pipe, places a chest beside its cell and rebuilds the pipe, so the rebuilt block has to find a
 * neighbour that arrived after the break.
 */
using UnityEngine;
using Xunit;

// Item transport through the game's own pipe prefabs and items: blocks placed as the world places
// them, chests filled as a pipe fills them, the player's hand used by touch. The player stands at
// (0, 1.5), so a pipe placed left of and above it faces right, one above it faces down.
public class TransportTests : GameTest
{
    /// <summary>
    /// Item IDs for the blocks and items used here; every block is placed by its ID.
    /// </summary>
    const int Wheat = 214, IronOre = 75, ChestID = 19, ItemPipe = 46, ExportPipe = 47, OneWayExportPipe = 48,
        FilterPipe = 49, Hopper = 51, OneWayPipe = 52, SplitPipe = 54, Wrench = 134;

    static GameObject Chest(Vector2 cell, int itemID = -1, int amount = 0)
    {
        GameObject chest = Place(cell, ChestID);
        // One AddItem call per unit, so amount 3 makes three calls. Amount 0 leaves the chest
        // empty and never uses the default ID of -1.
        for (int i = 0; i < amount; i++) chest.GetComponent<IItemInput>().AddItem(Item(itemID), FacingDirect.NULL);
        return chest;
    }

    [Fact]
    public void ItemPipesCarryWhatAnExportPipePullsFromAChestIntoAMachine()
    {
        Floor();
        // The chain runs from the wheat chest at (-2, 3) through the export pipe and two item
        // pipes to block 30 at (2, 3). Block 30 is then counted for item 211, not for wheat.
        GameObject chest = Chest(new Vector2(-2, 3), Wheat, 2);
        Place(new Vector2(-1, 3), ExportPipe);
        Place(new Vector2(0, 3), ItemPipe);
        Place(new Vector2(1, 3), ItemPipe);
        GameObject processor = Place(new Vector2(2, 3), 30);

        Engine.Run(20);
        Assert.Equal(0, Count(chest, Wheat));
        Assert.True(Count(processor, 211) >= 2);
    }

    [Fact]
    public void AnExportPipeIsWokenWhenTheHopperItPullsFromFills()
    {
        Floor();
        GameObject top = Chest(new Vector2(0, 4));
        Place(new Vector2(0, 3), Hopper);
        Place(new Vector2(1, 3), ExportPipe);
        Place(new Vector2(2, 3), ItemPipe);
        GameObject end = Chest(new Vector2(3, 3));
        // The layout runs 3 s with nothing in it before any wheat is added, so moving the wheat
        // depends on the export pipe acting after that quiet period.
        Engine.Run(3);

        // The wheat goes into the chest above the hopper. It must travel from the chest through
        // the hopper, the export pipe and the item pipe to the end chest, and both units must
        // arrive within 10 s.
        for (int i = 0; i < 2; i++) top.GetComponent<IItemInput>().AddItem(Item(Wheat), FacingDirect.NULL);
        Engine.Run(10);
        Assert.Equal(2, Count(end, Wheat));
    }

    [Fact]
    public void AnExportPipesSidesPullAgainOnceItHasPushedAnotherItemOn()
    {
        // Each export pipe between a chest of wheat and one of iron ore, pushing through an item pipe.
        Floor();
        Chest(new Vector2(-3, 4), Wheat, 2);
        Chest(new Vector2(-3, 2), IronOre, 2);
        // The one-way export pipe at (-3, 3) sits between wheat above and iron ore below and
        // pushes right to the chest at (-1, 3).
        Place(new Vector2(-3, 3), OneWayExportPipe);
        Place(new Vector2(-2, 3), ItemPipe);
        GameObject oneWayEnd = Chest(new Vector2(-1, 3));
        Chest(new Vector2(2, 3), Wheat, 2);
        Chest(new Vector2(4, 3), IronOre, 2);
        // The export pipe at (3, 3) sits between wheat on its left and iron ore on its right and
        // pushes up through (3, 4) to the chest at (3, 5).
        Place(new Vector2(3, 3), ExportPipe);
        Place(new Vector2(3, 4), ItemPipe);
        GameObject end = Chest(new Vector2(3, 5));
        Engine.Run(20);

        // Only iron ore is counted. Both end chests must get both units from the second side, so
        // each pipe pulled again after its first push.
        Assert.Equal(2, Count(oneWayEnd, IronOre));
        Assert.Equal(2, Count(end, IronOre));
    }

    [Fact]
    public void OneWayPipesPushOnlyTheWayTheyFaceAndTheWrenchTurnsThem()
    {
        Floor();
        // The wrench is in hand for the later 0.06 s tap on the pipe at (-2, 3).
        Hold(Wrench);
        GameObject source = Chest(new Vector2(-3, 4), Wheat, 2);
        Place(new Vector2(-3, 3), OneWayExportPipe);
        Place(new Vector2(-2, 3), OneWayPipe);
        GameObject right = Chest(new Vector2(-1, 3));
        GameObject above = Chest(new Vector2(-2, 4));
        Engine.Run(8);
        // After 8 s both wheat are in the chest to the right, and the chest above the one-way pipe
        // got none.
        Assert.Equal(2, Count(right, Wheat));
        Assert.Equal(0, Count(above, Wheat));

        // After the tap, two fresh wheat go only to the chest above; the right chest stays at 2.
        Touch(Screen(new Vector2(-2, 3)), 0.06f);
        for (int i = 0; i < 2; i++) source.GetComponent<IItemInput>().AddItem(Item(Wheat), FacingDirect.NULL);
        Engine.Run(8);
        Assert.Equal(2, Count(right, Wheat));
        Assert.Equal(2, Count(above, Wheat));
    }

    [Fact]
    public void AOneWayExportPipeDoesNotPullFromTheSideItFacesAlsoAfterATurn()
    {
        Floor();
        Hold(Wrench);
        GameObject left = Chest(new Vector2(2, 3));
        GameObject right = Chest(new Vector2(4, 3), Wheat, 2);
        Place(new Vector2(3, 3), OneWayExportPipe);
        Engine.Run(8);
        // As placed, the pipe pulls from the right chest into the left one.
        Assert.Equal(2, Count(left, Wheat));

        // After the tap, the wheat ends back in the right chest, which the pipe now faces, and is
        // not pulled out of it again.
        Touch(Screen(new Vector2(3, 3)), 0.06f);
        Engine.Run(8);
        Assert.Equal(0, Count(left, Wheat));
        Assert.Equal(2, Count(right, Wheat));
    }

    [Fact]
    public void AFilterPipeSendsTheFilteredItemToItsSideAndTheRestElsewhere()
    {
        Floor();
        main.AddMultipleItems(IronOre, 10, 1);
        Place(new Vector2(0, 3), FilterPipe);
        Touch(Screen(new Vector2(0, 3)), 0.06f);
        FilterPipeUI filter = UIManager.uiHolder.GetComponentInChildren<FilterPipeUI>();
        // Bag slot 10 holds iron ore, and dragging it onto Left0 sets the filter for the left
        // side.
        Drag(Icon(main, 10), filter.transform.Find("Left0").gameObject);

        GameObject left = Chest(new Vector2(-1, 3));
        GameObject right = Chest(new Vector2(1, 3));
        Place(new Vector2(0, 4), ExportPipe);
        GameObject source = Chest(new Vector2(0, 5), Wheat, 2);
        // The source chest above the export pipe holds 2 wheat and 2 iron ore, and the export pipe
        // feeds down into the filter pipe.
        for (int i = 0; i < 2; i++) source.GetComponent<IItemInput>().AddItem(Item(IronOre), FacingDirect.NULL);
        Engine.Run(12);

        // Iron ore matches the left filter and goes only left; wheat goes only right.
        Assert.Equal(2, Count(left, IronOre));
        Assert.Equal(0, Count(left, Wheat));
        Assert.Equal(2, Count(right, Wheat));
        Assert.Equal(0, Count(right, IronOre));
    }

    [Fact]
    public void ASplitPipeSendsItemsToItsTwoSidesInTurn()
    {
        Floor();
        GameObject left = Chest(new Vector2(-1, 3));
        GameObject right = Chest(new Vector2(1, 3));
        Place(new Vector2(0, 3), SplitPipe);
        Place(new Vector2(0, 4), ExportPipe);
        Chest(new Vector2(0, 5), Wheat, 4);
        Engine.Run(12);

        // Four wheat split evenly, 2 to each side.
        Assert.Equal(2, Count(left, Wheat));
        Assert.Equal(2, Count(right, Wheat));
    }

    [Fact]
    public void AnExportPipeStoppedByASplitPipeHoldingAnotherItemIsWokenWhenTheSplitPipeGivesItOn()
    {
        Floor();
        // The split pipe starts with one wheat, with no chest beside it to take it, and the export
        // pipe above feeds into it.
        Place(new Vector2(0, 3), SplitPipe).GetComponent<IItemInput>().AddItem(Item(Wheat), FacingDirect.UP);
        Place(new Vector2(0, 4), ExportPipe);
        Chest(new Vector2(0, 5), IronOre, 2);
        Engine.Run(5);
        // The side chests arrive only after 5 s, so the iron ore can move only once the held wheat
        // has left.
        GameObject left = Chest(new Vector2(-1, 3));
        GameObject right = Chest(new Vector2(1, 3));
        Engine.Run(10);

        // Either side may get the ore, so only the total is checked.
        Assert.Equal(2, Count(left, IronOre) + Count(right, IronOre));
    }

    [Fact]
    public void AnExportPipeBesideAHopperPullsWhatThePlayerOrAPipePutsInIt()
    {
        Floor();
        main.AddMultipleItems(Wheat, 10, 2);
        Place(new Vector2(0, 3), Hopper); // faces down, to an empty cell
        Place(new Vector2(1, 3), ExportPipe);
        Place(new Vector2(2, 3), ItemPipe);
        GameObject end = Chest(new Vector2(3, 3));
        // The layout runs 3 s with an empty hopper before the player adds anything.
        Engine.Run(3);

        Touch(Screen(new Vector2(0, 3)), 0.06f);
        // The hopper's window opens from the 0.06 s tap, and bag slot 10 (2 wheat) is dragged into
        // its slot 0.
        Drag(Icon(main, 10), Block(new Vector2(0, 3)).GetComponent<IAltUI>().GetInventoryScript().slots[0]);
        Engine.Run(10);
        Assert.Equal(2, Count(end, Wheat));

        // A pipe left of the hopper is given one wheat and must pass it into the hopper, so the
        // end chest goes from 2 to 3.
        Place(new Vector2(-1, 3), ItemPipe).GetComponent<IItemInput>().AddItem(Item(Wheat), FacingDirect.NULL);
        Engine.Run(10);
        Assert.Equal(3, Count(end, Wheat));
    }

    [Fact]
    public void AHopperPullsFromTheBlockAboveAndPushesTheWayItFaces()
    {
        Floor();
        GameObject below = Chest(new Vector2(0, 2));
        Place(new Vector2(0, 3), Hopper);
        GameObject above = Chest(new Vector2(0, 4), Wheat, 3);
        Engine.Run(8);

        // All 3 wheat move from the chest above through the hopper into the chest below.
        Assert.Equal(0, Count(above, Wheat));
        Assert.Equal(3, Count(below, Wheat));
    }

    [Fact]
    public void ASplitPipeGoesOnFeedingOneSideWhileTheOtherTakesNothing()
    {
        Floor();
        GameObject left = Chest(new Vector2(-1, 3));
        GameObject split = Place(new Vector2(0, 3), SplitPipe);
        for (int i = 0; i < 3; i++) split.GetComponent<IItemInput>().AddItem(Item(Wheat), FacingDirect.UP);
        // The right side holds iron ore in its one slot, so it takes no wheat.
        Place(new Vector2(1, 3), ItemPipe).GetComponent<IItemInput>().AddItem(Item(IronOre), FacingDirect.NULL);
        Engine.Run(8);

        // All three wheat reach the left chest while the right side, holding iron ore, takes none.
        Assert.Equal(3, Count(left, Wheat));
    }

    // A pipe broken, then a chest placed beside the cell, then a pipe put back in the cell.
    GameObject RebuiltBeside(int pipe, Vector2 chest)
    {
        Floor();
        Place(new Vector2(0, 3), pipe);
        Break(new Vector2(0, 3));
        // A frame passes between the break and the new chest, so the chest is placed after the
        // break has been processed.
        Engine.Frame();
        GameObject source = Chest(chest, Wheat, 2);
        Place(new Vector2(0, 3), pipe);
        return source;
    }

    [Fact]
    public void AnExportPipePutBackWhereOneWasBrokenPullsFromAChestPlacedBetween()
    {
        // The wheat chest is right of the rebuilt export pipe, with an item pipe and the end chest
        // added on its left.
        GameObject source = RebuiltBeside(ExportPipe, new Vector2(1, 3));
        Place(new Vector2(-1, 3), ItemPipe);
        GameObject end = Chest(new Vector2(-2, 3));
        Engine.Run(10);

        Assert.Equal(0, Count(source, Wheat));
        Assert.Equal(2, Count(end, Wheat));
    }

    [Fact]
    public void AOneWayExportPipePutBackWhereOneWasBrokenPullsFromAChestPlacedBetween()
    {
        GameObject source = RebuiltBeside(OneWayExportPipe, new Vector2(1, 3));
        // The end chest is directly below the rebuilt one-way export pipe.
        GameObject end = Chest(new Vector2(0, 2));
        Engine.Run(8);

        Assert.Equal(0, Count(source, Wheat));
        Assert.Equal(2, Count(end, Wheat));
    }

    [Fact]
    public void AHopperPutBackWhereOneWasBrokenPullsFromAChestPlacedAboveBetween()
    {
        // The lower chest is placed before the rebuild and the wheat chest above during it, and
        // both wheat must move down.
        GameObject below = Chest(new Vector2(0, 2));
        GameObject source = RebuiltBeside(Hopper, new Vector2(0, 4));
        Engine.Run(8);

        Assert.Equal(0, Count(source, Wheat));
        Assert.Equal(2, Count(below, Wheat));
    }
}
