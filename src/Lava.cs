/*
 * Registers this lava tile with the liquid manager and as a light source; on the front block layer
 * it also draws on the Character sorting layer at order 15.
 */
using UnityEngine;

public class Lava : MonoBehaviour
{
    public void Init(BlockBase baseBlock)
    {
        LiquidManagerDalletra.instance.AddLava(transform.position, gameObject, gameObject.layer);
        LightController.instance.AddLightSource(transform.position, 1, gameObject, baseBlock, gameObject.layer, true);
        if (gameObject.layer == (int)LayerTypes.FRONT_BLOCK)
        {
            SpriteRenderer rend = GetComponent<SpriteRenderer>();
            rend.sortingLayerName = "Character";
            rend.sortingOrder = 15;
        }
    }
}
