/*
 * Asset pairing a skin prefab with a display prefab, an owned flag and a product name.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Skin_", menuName = "New Item/New Skin")]
public class SkinBase : ScriptableObject
{
    public GameObject skinPrefab;
    public GameObject skinDisplayPrefab;
    public bool owned;
    public string productName;
}
