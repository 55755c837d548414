/*
 * Block asset adding alternate sprites and a growth time value.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Plant_NAME", menuName = "New Item/New Plant")]
public class BasePlant : BlockBase
{
    public Sprite[] altSprites;
    public float growthTime;
}
