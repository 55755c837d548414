using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One skin in the shop. It can be selected only once the store has given its price.
/// </summary>
public class SkinDisplayer : MonoBehaviour
{
    public string googleProductName;
    public Image skinBackgroundSelect;
    public Button skinSelectButton;
    public GameObject ownedGO;
    [SerializeField] private Text priceText;

    private InAppShop shop;

    public void Init(bool forSale, SkinBase skin, string price, bool owned, InAppShop shop)
    {
        this.shop = shop;
        skinSelectButton.interactable = forSale;
        priceText.text = price;
        ownedGO.SetActive(owned);
    }

    public void SelectSkin()
    {
        shop.SelectSkin(googleProductName, this);
    }
}
