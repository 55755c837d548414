/*
 * Checks DataManager's look-ups by name, by ID and by recipe name against assets loaded from
 * Resources. Assert.Same compares references, so the same item instance must come back however it
 * is reached: through a recipe, a tree asset or a machine's own recipe list.
 */
using UnityEngine;
using Xunit;

// Item and recipe look-ups over the game's data in Resources.
public class DataManagerTests
{
    readonly DataManager data;

    public DataManagerTests()
    {
        // xUnit builds a new instance of the class for every test, so each one starts from a reset
        // engine and a DataManager of its own.
        Engine.Reset();
        data = new GameObject("DataManager").AddComponent<DataManager>();
    }

    [Fact]
    public void LooksUpTheObjectsRecipesTreesAndMachinesReference()
    {
        RecipeBase planks = data.GetRecipeByName("Oak Planks");
        Assert.Same(data.GetItemByName("Oak Log"), planks.recipeItems[0].item);
        Assert.Same(data.GetItemByID(planks.finalItem.item.itemID), planks.finalItem.item);
        Assert.Same(data.GetItemByName("Oak Log"), Resources.Load<TreeBase>("Items/TREES/OakTree").log);
        MachineBase furnace = (MachineBase)data.GetItemByName("Stone Furnace");
        Assert.Same(data.GetItemByID(13), furnace);
        // The furnace is reached two ways here: as item 13, and its first recipe's first
        // ingredient as item 75.
        Assert.Same(data.GetItemByID(75), furnace.recipes[0].recipeItems[0].item);
        // A name with no recipe is expected to give null rather than throw.
        Assert.Null(data.GetRecipeByName("Stone"));
    }

    [Fact]
    public void EmptySlotIdGivesNoItem()
    {
        // -1 is what an emptied inventory slot holds as its itemID in the other tests.
        Assert.Null(data.GetItemByID(-1));
    }

    [Fact]
    public void RenamedTilesResolve()
    {
        Assert.Same(Resources.Load<TreeBase>("Items/TREES/OakTree").infectedLeaf, data.GetItemByName("Infested Oak Leaf"));
        // The grown tile's name is item 211's name with "Grown" appended.
        Assert.NotNull(data.GetItemByName(data.GetItemByID(211).itemName + "Grown"));
    }

    [Fact]
    public void EveryIdTheCodeNamesResolves()
    {
        foreach (int id in new[] { 0, 13, 18, 24, 33, 35, 37, 39, 50, 53, 75, 80, 97, 100, 104, 105, 106, 107, 114, 134, 153, 161, 211, 214, 215, 217, 221, 225, 226 })
        {
            Assert.NotNull(data.GetItemByID(id));
        }
    }
}
