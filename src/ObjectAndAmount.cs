using UnityEngine;

/// <summary>
/// An object with a "1 in amount" chance of being picked.
/// </summary>
[System.Serializable]
public class ObjectAndAmount
{
    public GameObject obj;
    public float amount;
}
