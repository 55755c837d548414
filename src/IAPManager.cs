using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The skins sold in the shop, and the shop's open and closed state.
/// </summary>
public class IAPManager : MonoBehaviour
{
    public static IAPManager instance;

    public List<SkinWrapper> skins = new List<SkinWrapper>();

    private void Awake()
    {
        instance = this;
    }

    public void HideShowShop(Transform shop)
    {
        shop.gameObject.SetActive(!shop.gameObject.activeSelf);
    }
}
