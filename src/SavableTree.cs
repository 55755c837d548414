using System.Collections.Generic;
using BayatGames.SaveGameFree.Types;
using UnityEngine;

/// <summary>
/// A tree's saved state. It starts as a sapling: root log x -0.5 (no standing tree) and no leaves.
/// </summary>
public class SavableTree
{
    public float growthTime;
    public string treeName;
    public Vector2 position;
    public int layer;
    public Vector3 anchorPos;
    public Vector2Save rootLogPos = new Vector2Save(-0.5f, -0.5f);
    public List<Vector2Save> leafPositions = new List<Vector2Save>();
    public List<bool> infectedLeaves = new List<bool>();

    public SavableTree(float growthTime, string treeName, Vector2 position, int layer, Vector3 anchorPos)
    {
        this.growthTime = growthTime;
        this.treeName = treeName;
        this.position = position;
        this.layer = layer;
        this.anchorPos = anchorPos;
    }
}
