/*
 * Exercises the rewarded-ad picker and the skin shop by pressing scene buttons and by raising ad
 * and store events by hand. Offered reads the item IDs in AdsManager's current offer. PickReward
 * opens the picker and taps the first grid entry. Message reads the HUD text that the ad flow
 * writes to. Owned skins and a ready store are set up through PlayerPrefs keys and
 * Purchaser.instance, and the skin shop test puts a fresh Purchaser back at its end.
 */
using System.Collections.Generic;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rewarded-ad offer and the skin shop, through the scene's buttons. The ad service stand-in
// never has an ad, and the store never takes money: only the tests' own calls stand in for them.
public class ShopTests : GameTest
{
    /// <summary>
    /// Only IDs are compared, so the amount offered plays no part in the subset checks.
    /// </summary>
    HashSet<int> Offered() => AdsManager.instance.itemsToDisplay.Select(o => o.item.itemID).ToHashSet();

    // Opens the picker and taps its first reward.
    ItemAndAmount PickReward()
    {
        Press("Hud/AdButton");
        // Each child of the grid holds the reward's AdData as its own first child.
        AdData reward = Ui("Ads/RewardSelection/Grid").transform.GetChild(0).GetChild(0).GetComponent<AdData>();
        // A pointer-down selects the entry. The pointer carries only the entry's position and no
        // pressed object.
        reward.OnPointerDown(Pointer(null, reward.transform.position));
        return reward.item;
    }

    string Message => Ui("Hud/Message").GetComponent<Text>().text;

    [Fact]
    public void TheOfferFollowsTheChaptersAndAsksForANewAdWhileNoneLoads()
    {
        // Subset checks that every offered ID is in this set, so no other item may be offered; it
        // does not require all three IDs.
        Assert.Subset(new HashSet<int> { 4, 12, 53 }, Offered());
        foreach (string objective in new[] { "Craft Oak Planks", "Craft Workbench", "Craft Stone Pickaxe" })
            ProgressManager.instance.ObjectiveComplete(objective);
        // After the three objectives, every offered ID must be 12, 39 or 75, so items 4 and 53 can
        // no longer be offered.
        Assert.Subset(new HashSet<int> { 12, 39, 75 }, Offered());

        ItemAndAmount reward = PickReward();
        // The prompt puts the amount first and then the item name in a yellow color tag, and it is
        // matched character for character.
        Assert.Equal("Watch a video to earn " + reward.amount + " <color=#FDDC0E>" + reward.item.itemName + "</color>", Ui("Ads/RewardSelection/RewardText").GetComponent<Text>().text);
        Press("Ads/RewardSelection/ConfirmButton");
        Assert.False(Ui("Ads/RewardSelection").activeSelf);
        // With no ad loaded, confirming closes the picker and shows the loading text, which is
        // matched exactly as the game writes it.
        Assert.Equal("Ad is stil loading...", Message);

        PickReward();
        Press("Ads/RewardSelection/ConfirmButton");
        // A second confirm with still no ad schedules a new request. After 61 s, just past the 60
        // s shown, the message reports that the request was sent.
        Assert.Equal("Requesting new ad in 60 seconds...", Message);
        Engine.Run(61f, 0.1f);
        Assert.Equal("Requested new ad...", Message);
    }

    [Fact]
    public void TheRewardCarouselScrollsRightAndRecyclesItsItemsAtTheRightAnchor()
    {
        Press("Hud/AdButton");
        Transform carousel = Ui("Ads/RewardSelection/Carousel").transform;
        GameObject first = carousel.GetChild(0).gameObject;
        // The x of child 1 is recorded so that the later first child can be placed relative to it
        // after scrolling.
        float x = carousel.GetChild(1).position.x;

        Engine.Run(41f, 0.1f);
        // In Unity, == null is true for a destroyed object, so this checks that the first item was
        // destroyed and not just moved.
        Assert.True(first == null);
        Assert.Equal(5, carousel.childCount);
        // After 41 s the new first child sits 820 units right of the old second child. Precision 0
        // compares whole units.
        Assert.Equal(x + 820, carousel.GetChild(0).position.x, 0);
    }

    [Fact]
    public void WithNoRewardOnOfferTheCarouselStaysEmpty()
    {
        // The offer is cleared and the carousel refreshed by hand before opening, so both the
        // carousel and the grid must end up with no children.
        AdsManager.instance.itemsToDisplay.Clear();
        Ui("Ads").GetComponent<AdsUI>().RefreshCarouselItems();
        Press("Hud/AdButton");
        Assert.Equal(0, Ui("Ads/RewardSelection/Carousel").transform.childCount);
        Assert.Equal(0, Ui("Ads/RewardSelection/Grid").transform.childCount);
    }

    [Fact]
    public void AWatchedAdPaysTheChosenReward()
    {
        // With the loaded event raised first, confirming must not yet change what the player
        // holds.
        RewardBasedVideoAd.Instance.RaiseAdLoaded();
        ItemAndAmount reward = PickReward();
        int held = Held(reward.item.itemID);
        Press("Ads/RewardSelection/ConfirmButton");
        Assert.Equal(held, Held(reward.item.itemID));

        // Payment comes only after the rewarded and closed events and one frame. For example, 3
        // held plus an amount of 5 gives 8.
        RewardBasedVideoAd.Instance.RaiseAdRewarded(new Reward());
        RewardBasedVideoAd.Instance.RaiseAdClosed();
        Engine.Frame();
        Assert.Equal(held + reward.amount, Held(reward.item.itemID));
    }

    [Fact]
    public void TheSkinShopListsTheSkinsSellsNoneUnpaidAndMarksAnOwnedOne()
    {
        // The store is up, and this phone kept a purchase from before: the test's own doing.
        Purchaser.instance = new Purchaser { initialized = true };
        PlayerPrefs.SetInt("skin_farmer", 1);
        // Restart lets the shop build with the initialized Purchaser and the farmer key already
        // set.
        Restart();
        Press("Hud/ShopButton");
        Transform skins = Ui("Shop/ShopPanel/Skins").transform;
        // Exactly two skins are listed, and Miner and Farmer are found by name.
        Assert.Equal(2, skins.childCount);
        SkinDisplayer miner = skins.Find("Miner").GetComponent<SkinDisplayer>(), farmer = skins.Find("Farmer").GetComponent<SkinDisplayer>();
        Assert.True(farmer.ownedGO.activeSelf);
        // An owned skin shows as owned and its select button cannot be pressed.
        Assert.False(farmer.skinSelectButton.interactable);

        miner.skinSelectButton.onClick.Invoke();
        Assert.True(miner.skinBackgroundSelect.enabled);
        Assert.True(Ui("Shop/ShopPanel/PurchaseButton").GetComponent<Button>().interactable);
        Press("Shop/ShopPanel/PurchaseButton");
        // ItemPurchased is raised without any payment. Afterwards the miner is deselected, is not
        // shown as owned, and can still be selected, so nothing was granted.
        EventManager.TriggerEvent("ItemPurchased");
        Assert.False(miner.skinBackgroundSelect.enabled);
        Assert.False(miner.ownedGO.activeSelf);
        Assert.True(miner.skinSelectButton.interactable);
        // A fresh Purchaser replaces the initialized one, so whatever runs next does not start
        // with a ready store.
        Purchaser.instance = new Purchaser();
    }

    /// <summary>
    /// Single throws unless exactly one child's name ends in "Skin(Clone)", so wearing two skins at
    /// once also fails.
    /// </summary>
    string Worn() => player.transform.Cast<Transform>().Single(t => t.name.EndsWith("Skin(Clone)")).name;

    [Fact]
    public void AnOwnedSkinChosenInTheCharacterWindowIsWornAndKeptThroughARestart()
    {
        // A purchase this phone kept from before: the test's own doing.
        PlayerPrefs.SetInt("skin_farmer", 1);
        Assert.Equal("DefaultSkin(Clone)", Worn());
        Press("Hud/InventoryButton");
        Press("Inventory/Tabs/CharacterTab");
        // The character window is the first child of uiHolder, and its SkinButton is clicked
        // through onClick directly.
        UIManager.uiHolder.transform.GetChild(0).Find("Equipment/SkinButton").GetComponent<Button>().onClick.Invoke();

        // Only Default and the owned Farmer are listed, in that order; Miner is not owned and is
        // left out.
        Assert.Equal(new[] { "Default", "Farmer" }, Ui("SkinChangeWindow/Skins").transform.Cast<Transform>().Select(t => t.name));
        Press("SkinChangeWindow/Skins/Farmer");
        Assert.Equal("FarmerSkin(Clone)", Worn());

        Restart();
        // The chosen skin is still worn after Restart.
        Assert.Equal("FarmerSkin(Clone)", Worn());
    }
}
