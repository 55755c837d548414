/*
 * Shows a hunger value as a row of icons, using the same quarter-point thresholds as the health
 * hearts, through the public UpdateHungerUI. On respawn it refills icons from the player's current
 * hunger.
 */
using UnityEngine;
using UnityEngine.UI;

public class HungerManager : MonoBehaviour
{
    public Image[] hungerIcons;
    public Sprite fullHunger;
    public Sprite halfHunger;
    public Sprite emptyHunger;

    private void OnEnable()
    {
        Player.OnPlayerRespawn += ResetHunger;
    }
    private void OnDisable()
    {
        Player.OnPlayerRespawn -= ResetHunger;
    }
    public void UpdateHungerUI(float hungerValue)
    {
        for (int i = 0; i < hungerIcons.Length; i++)
        {
            // With hunger 1.8, icons 0 and 1 are full (1.8 >= 1.75) and icon 2 onward are empty.
            if (hungerValue > i + 0.25f && hungerValue < i + 0.75f)
            {
                hungerIcons[i].sprite = halfHunger;
            }
            else if (hungerValue >= i + 0.75f)
            {
                hungerIcons[i].sprite = fullHunger;
            }
            else
            {
                hungerIcons[i].sprite = emptyHunger;
            }
        }
    }
    void ResetHunger(System.Object sender)
    {
        // The respawn sender must be a Player. Only icons with index below CurrentPlayerHunger are
        // set to full, and the others keep their sprites.
        Player player = (Player)sender;
        for (int i = 0; i < player.CurrentPlayerHunger; i++)
        {
            hungerIcons[i].sprite = fullHunger;
        }
    }
}
