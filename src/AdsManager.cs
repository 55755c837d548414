using GoogleMobileAds.Api;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdsManager : MonoBehaviour
{
    [Serializable]
    public class AdItemBracket
    {
        public int itemLine;
        public int numOfItemsToShow;
        public int numOfAltItemToShow;
        public List<ItemAndAmount> mainRewardItems = new List<ItemAndAmount>();
        public List<ItemAndAmount> altRewardItems = new List<ItemAndAmount>();
        public List<string> chapterCompletedRequired = new List<string>();
    }

    [NonSerialized] public List<ItemAndAmount> itemsToDisplay = new List<ItemAndAmount>();
    public static AdsManager instance;
    [SerializeField] private float adCooldownTime;
    [SerializeField] private int adsBeforeCooldown = -1;
    [SerializeField] private List<AdItemBracket> adItemBrackets = new List<AdItemBracket>();
    [SerializeField] private InventoryScript playerInv = null;
    [SerializeField] private AdsUI adsUI = null;
    private ItemAndAmount selectedReward;
    bool cooldownActive = false;
    bool rewardAdWatched;
    private RewardBasedVideoAd rewardBasedVideo;
    private int adsWatched = 0;
    private float cooldownTime = 0;
    private int watchAdClicks;
    bool requestedNewAdd;


    public void Awake()
    {
        instance = this;
    }
    public void Start()
    {
#if UNITY_EDITOR
        string appId = "unused";
#else
        string appId = "YOUR_ADMOB_APP_ID";
#endif



        // Initialize the Google Mobile Ads SDK.
        MobileAds.Initialize(appId);

        // Get singleton reward based video ad reference.
        this.rewardBasedVideo = RewardBasedVideoAd.Instance;

        // RewardBasedVideoAd is a singleton, so handlers should only be registered once.
        this.rewardBasedVideo.OnAdLoaded += this.HandleRewardBasedVideoLoaded;
        this.rewardBasedVideo.OnAdFailedToLoad += this.HandleRewardBasedVideoFailedToLoad;
        this.rewardBasedVideo.OnAdOpening += this.HandleRewardBasedVideoOpened;
        this.rewardBasedVideo.OnAdStarted += this.HandleRewardBasedVideoStarted;
        this.rewardBasedVideo.OnAdRewarded += this.HandleRewardBasedVideoRewarded;
        this.rewardBasedVideo.OnAdClosed += this.HandleRewardBasedVideoClosed;
        this.rewardBasedVideo.OnAdLeavingApplication += this.HandleRewardBasedVideoLeftApplication;
        RequestRewardBasedVideo();
        adsUI.Init(this);
        RefreshAdItems();
    }
    private void RequestRewardBasedVideo()
    {
#if UNITY_EDITOR
        string adUnitId = "unused";
#else
        string adUnitId = "YOUR_ADMOB_REWARDED_AD_UNIT_ID";
#endif


        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder()
            .AddExtra("max_ad_content_rating", "G")
            .Build();

        // Load the rewarded video ad with the request.
        this.rewardBasedVideo.LoadAd(request, adUnitId);
    }

    public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoLoaded event received");
    }

    public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        print(
            "HandleRewardBasedVideoFailedToLoad event received with message: "
                             + args.Message);
    }

    public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoOpened event received");
    }

    public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoStarted event received");
    }

    public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoClosed event received");
        RequestRewardBasedVideo();        
    }

    public void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        rewardAdWatched = true;
    }

    public void RefreshAdItems()
    {
        itemsToDisplay.Clear();

        List<int> itemLinesCompleted = new List<int>();
        int biggestAltItems = 0;
        int numOfAltItemToShow = 0;
        List<ItemAndAmount> bestAltRewardItems = new List<ItemAndAmount>();
        List<List<ItemAndAmount>> itemsToAddForBreaks = new List<List<ItemAndAmount>>();
        List<float> amountsToAdd = new List<float>();

        for (int i = adItemBrackets.Count - 1; i >= 0; --i)
        {
            if (!itemLinesCompleted.Contains(adItemBrackets[i].itemLine))
            {
                int chaptersComplete = 0;

                foreach (string chapter in adItemBrackets[i].chapterCompletedRequired)
                {
                    if (ProgressManager.instance.chapterCompleted.ContainsKey(chapter))
                    {
                        if (ProgressManager.instance.chapterCompleted[chapter])
                        {
                            chaptersComplete++;
                        }
                    }
                }

                if (chaptersComplete == adItemBrackets[i].chapterCompletedRequired.Count)
                {
                    itemLinesCompleted.Add(adItemBrackets[i].itemLine);
                    if (adItemBrackets[i].altRewardItems.Count > biggestAltItems)
                    {
                        biggestAltItems = adItemBrackets[i].altRewardItems.Count;
                        bestAltRewardItems = adItemBrackets[i].altRewardItems;
                        numOfAltItemToShow = adItemBrackets[i].numOfAltItemToShow;
                    }

                    amountsToAdd.Add(adItemBrackets[i].numOfItemsToShow / 2f);
                    itemsToAddForBreaks.Add(adItemBrackets[i].mainRewardItems);
                }

            }


        }
        if (itemsToAddForBreaks.Count == 1)
        {
            for (int i = 0; i< (int)(amountsToAdd[0] * 2); ++i)
            {

                itemsToDisplay.Add(itemsToAddForBreaks[0][UnityEngine.Random.Range(0, itemsToAddForBreaks[0].Count)]);

            }
        }
        else
        {
            for (int j = 0; j < itemsToAddForBreaks.Count; ++j)
            {
                for (int i = 0; i < amountsToAdd[j]; ++i)
                {

                    itemsToDisplay.Add(itemsToAddForBreaks[j][UnityEngine.Random.Range(0, itemsToAddForBreaks[j].Count)]);

                }
            }
        }


        for (int i = 0; i < numOfAltItemToShow; ++i)
        {
            itemsToDisplay.Add(bestAltRewardItems[UnityEngine.Random.Range(0, bestAltRewardItems.Count)]);
        }

        adsUI.RefreshCarouselItems();
    }
    public void ShowRewardAd(ItemAndAmount rewardSelected)
    {
        selectedReward = rewardSelected;
        if (rewardBasedVideo.IsLoaded())
        {
            watchAdClicks = 0;
            rewardBasedVideo.Show();
            CancelInvoke("RequestNewAd");
            requestedNewAdd = false;
        }
        else
        {
            watchAdClicks++;
            EventManager.TriggerEventWithString("SendMessage", "Ad is stil loading...");
        }
        if (watchAdClicks >= 2 && !requestedNewAdd)
        {
            requestedNewAdd = true;
            EventManager.TriggerEventWithString("SendMessage", "Requesting new ad in 60 seconds...");
            Invoke("RequestNewAd", 60f);
        }
    }

    void RequestNewAd()
    {
        EventManager.TriggerEventWithString("SendMessage", "Requested new ad...");
        RequestRewardBasedVideo();
        requestedNewAdd = false;
    }
    public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
    {
        print("HandleRewardBasedVideoLeftApplication event received");
    }

    private void Update()
    {
        if (cooldownActive)
        {
            cooldownTime -= Time.deltaTime;
            if (cooldownTime <= 0)
            {
                cooldownActive = false;
            }
        }

        if (rewardAdWatched)
        {
            rewardAdWatched = false;
            PayOutRewardItem();
            if (adsBeforeCooldown != -1)
            {
                adsWatched++;
                if (adsWatched > adsBeforeCooldown)
                {
                    adsWatched = 0;
                    cooldownTime = adCooldownTime;
                    cooldownActive = true;
                }
            }
            RefreshAdItems();
        }
    }

    void PayOutRewardItem()
    {
        EffectsManager.instance.PlayNewSoundEffect(3, 0.3f, UnityEngine.Random.Range(0.9f, 1.6f), false, transform.position, 1);
        playerInv.AddMultipleItems(selectedReward.item.itemID, -1, selectedReward.amount);
    }
}
