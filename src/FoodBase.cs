/*
 * Food item asset: inspector-limited food value (0 to 10) and lifetime.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Food_NAME", menuName = "New Item/New Food")]
public class FoodBase : ItemBase
{
    [Range(0, 10)] public float foodValue;
    public float lifeTime;
    
}
