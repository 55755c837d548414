/*
 * Registers this water block with the liquid manager and draws front-layer water on the Character
 * sorting layer.
 */
using UnityEngine;


public class Water : MonoBehaviour
{
    public void Init()
    {
        LiquidManagerDalletra.instance.AddWater(transform.position, gameObject,gameObject.layer);

        if (gameObject.layer == (int)LayerTypes.FRONT_BLOCK)
        {
            var spriteRend = GetComponent<SpriteRenderer>();
            spriteRend.sortingLayerName = "Character";
            spriteRend.sortingOrder = 15;
        }
    }
}
