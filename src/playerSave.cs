using UnityEngine;

/// <summary>
/// The player's saved position, stats and character window slots.
/// </summary>
public class playerSave
{
    public Vector3 playerPosition;
    public CharacterWindowInvSave charWindowSave;
    public float hunger;
    public float health;
}
