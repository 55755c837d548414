/*
 * Shows the player's remaining health as a row of heart images, updated on damage events and
 * refilled on respawn while enabled. Heart i reflects health between i and i+1.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthManager : MonoBehaviour
{
    public Image[] hearts;
    public Sprite fullHeart;
    public Sprite halfHeart;
    public Sprite emptyHeart;

    void OnEnable()
    {
        Player.OnTakenDamage += UpdateHealth;
        Player.OnPlayerRespawn += ResetHealth;
    }

    void OnDisable()
    {
        Player.OnTakenDamage -= UpdateHealth;
        Player.OnPlayerRespawn -= ResetHealth;
    }

    public void ResetHealth(System.Object sender)
    {
        for (int i = 0; i < hearts.Length; i++)
        {
            hearts[i].sprite = fullHeart;
        }
    }

    public void UpdateHealth(TakenDamageEventArgs args)
    {
        float health = args.healthRemaining;
        for (int i = 0; i < hearts.Length; i++)
        {
            // With health 2.5, hearts 0 and 1 are full, heart 2 is half (2.25 < 2.5 < 2.75), and
            // heart 3 onward are empty.
            if (health > i + 0.25f && health < i + 0.75f)
            {
                hearts[i].sprite = halfHeart;
            }
            else if (health > i + 0.75f)
            {
                hearts[i].sprite = fullHeart;
            }
            else
            {
                hearts[i].sprite = emptyHeart;
            }
        }
    }
}
