/*
 * Block asset adding a sprite list and a light level to a block.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Deco_NAME", menuName = "New Item/New Deco")]
public class DecorativeBase : BlockBase
{
    public List<Sprite> sprites = new List<Sprite>();
    [Tooltip(" between zero and one")]
    public float lightLevel;
}
