/*
 * Block asset adding a two-dimensional size and a prefab reference.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "LargeBlock_", menuName = "New Item/Large Block")]
public class LargeBlockBase : BlockBase
{
    public Vector2 size;
    public GameObject prefab;

}
