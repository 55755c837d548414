/*
 * Removes whatever enters its trigger: mobs go through their parent BaseMob cleanup, the player is
 * untouched, and anything else is destroyed.
 */
using UnityEngine;

public class Cleaner : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag == "MOB")
        {
            other.GetComponentInParent<BaseMob>().CleanUp();
        }
        else if (other.tag != "Player")
        {
            Destroy(other.gameObject);
        }
    }
}
