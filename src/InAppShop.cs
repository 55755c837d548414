/*
 * Lists purchasable skins, lets the player highlight one and buys it through Purchaser. Start
 * builds one displayer per skin that has a product name and listens for ItemPurchased, so a
 * finished purchase reruns the ownership check that disables owned skins.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InAppShop : MonoBehaviour
{

    public Button purchaseButton;
    public GameObject skinDisplayPrefab;
    public Transform skinDisplayParent;

    public Text currentSkinprice;
    private List<SkinDisplayer> skinDisplays = new List<SkinDisplayer>();

    public string selectedSkin = string.Empty;

    private void Start()
    {
        PopulateShop();
        EventManager.StartListening("ItemPurchased", UpdateShopInformation);


    }

    private void PopulateShop()
    {
        foreach(SkinWrapper sw in IAPManager.instance.skins)
        {
            // Skins with an empty product name get no displayer; Init, with the price, runs only
            // when Purchaser is already initialized.
            if(sw.googleProductName != string.Empty)
            {
                SkinDisplayer sd = Instantiate(skinDisplayPrefab, skinDisplayParent).GetComponent<SkinDisplayer>();
                sd.gameObject.name = sw.skin.productName;
                sd.googleProductName = sw.googleProductName;
                if (Purchaser.instance.IsInitialized())
                {
                    sd.Init(true ,sw.skin, Purchaser.instance.GetPriceOfProduct(sw.googleProductName).ToString(), false, this);
                }
                if (!skinDisplays.Contains(sd))
                {
                    skinDisplays.Add(sd);
                }
            }
        }
        UpdateShopInformation();
    }

    public void CloseShop()
    {
        IAPManager.instance.HideShowShop(transform.GetChild(0));
    }

    /// <summary>
    /// Highlights only the given displayer and shows the chosen skin's price.
    /// </summary>
    public void SelectSkin(string skinToSelect, SkinDisplayer skinDisplayer)
    {
        selectedSkin = skinToSelect;
        foreach(SkinDisplayer sd in skinDisplays)
        {
            if (sd != skinDisplayer)
            {
                sd.skinBackgroundSelect.enabled = false;
            }
            else 
            {
                sd.skinBackgroundSelect.enabled = true;
            }
        }
        UpdateSelectedSkin();
    }

    private void ClearSkinSelection()
    {
        selectedSkin = string.Empty;
        foreach (SkinDisplayer sd in skinDisplays)
        {

            sd.skinBackgroundSelect.enabled = false;
        }
        UpdateSelectedSkin();
    }

    /// <summary>
    /// The selection is cleared right after the purchase request.
    /// </summary>
    public void purchaseSkin()
    {
        Purchaser.instance.BuySkin(selectedSkin);
        ClearSkinSelection();
    }

    private void UpdateShopInformation()
    {
        foreach(SkinDisplayer sd in skinDisplays)
        {
            // A skin counts as owned if Purchaser reports it or PlayerPrefs has a key named after
            // its product; owned displayers are not re-enabled here.
            if(Purchaser.instance.HasProductBeenPurchased(sd.googleProductName) || PlayerPrefs.HasKey(sd.googleProductName))
            {
                sd.skinSelectButton.interactable = false;
                sd.ownedGO.SetActive(true);
            }
        }
    }

    private void UpdateSelectedSkin()
    {
        // With an empty selection nothing changes, so the price text and button keep their last
        // state.
        if(selectedSkin != string.Empty)
        {
            currentSkinprice.text = Purchaser.instance.GetPriceOfProduct(selectedSkin).ToString();
            purchaseButton.interactable = true;
        }
    }
}
