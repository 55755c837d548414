/*
 * Asset gathering recipe assets into one full list and eight separate lists named by crafting
 * category. Nothing here links the lists, so a recipe added to one category list is not placed in
 * the full list automatically.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "RecipeTracker", menuName = "New Item/RecipeTracker")]
public class RecipeTrackerBase : ScriptableObject
{
    public List<RecipeBase> recipeTrackerList = new List<RecipeBase>();
    public List<RecipeBase> baseRecipeList = new List<RecipeBase>();
    public List<RecipeBase> toolsRecipeList = new List<RecipeBase>();
    public List<RecipeBase> weaponsarmourRecipeList = new List<RecipeBase>();
    public List<RecipeBase> blocksRecipeList = new List<RecipeBase>();
    public List<RecipeBase> poweredMachineRecipeList = new List<RecipeBase>();
    public List<RecipeBase> cablespipesRecipeList = new List<RecipeBase>();
    public List<RecipeBase> machinesRecipeList = new List<RecipeBase>();
    public List<RecipeBase> decorativeRecipeList = new List<RecipeBase>();
}
