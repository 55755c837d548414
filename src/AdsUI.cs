/*
 * Runs a horizontally scrolling carousel of reward items, plus a panel where the player picks one
 * reward before an ad is shown. Init must run first, since it stores the AdsManager whose
 * itemsToDisplay list feeds both the carousel and the selection grid, and measures the panel width
 * used for spacing. RefreshCarouselItems fills a local queue and lays out the first row. Update
 * then moves every item right; each item passing the right anchor is destroyed, its data goes to
 * the back of the queue, and a new item built from the front of the queue is added at the left
 * end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class AdsUI : MonoBehaviour
{
    [SerializeField] private Transform rightAnchor;
    [SerializeField] private Transform leftAnchor;
    [SerializeField] private Transform carouselParent;
    [SerializeField] private float scrollSpeed = 20f;
    /// <summary>
    /// Cleared by the first object ever laid out and never set again, so only the first
    /// RefreshCarouselItems puts item 0 on the left anchor and measures width; later refreshes put
    /// item 0 one gap left of the anchor.
    /// </summary>
    private bool firstItem = true;

    /// <summary>
    /// Live entries in build order; each new entry is appended and placed left of the previous one,
    /// so the last entry is the leftmost.
    /// </summary>
    private List<ItemAndObject> carouselObjects = new List<ItemAndObject>();
    /// <summary>
    /// Filled during Update's movement loop and drained afterwards, because removing from
    /// carouselObjects inside its own foreach would throw.
    /// </summary>
    private List<ItemAndObject> carouselObjectsToRemove = new List<ItemAndObject>();
    /// <summary>
    /// Items leaving on the right are enqueued again, so the queue keeps cycling the same data.
    /// </summary>
    private Queue<ItemAndAmount> itemsToDisplay = new Queue<ItemAndAmount>();

    [SerializeField] private GameObject rewardSelectionObject;
    [SerializeField] private Text rewardText;
    [SerializeField] private Transform rewardItemGrid;
    private string startRewardText = "Please select a reward item!";
    private GameObject selectedItemSlot;
    private ItemAndAmount itemSelected;



    private Vector3 tPos;
    private AdsManager adsManager;


    [SerializeField]
    private int numberOfItemsOnCarousel;

    /// <summary>
    /// Read from the first item's rect right after instantiation and reused as the step between
    /// neighbours.
    /// </summary>
    private float width;

    private RectTransform rectTransform;
    [SerializeField]
    private GameObject carouselItemPrefab;
    [SerializeField]
    private GameObject recipeSlotPrefab;
    [SerializeField]
    private GameObject rewardSelectionPrefab;

    private List<GameObject> selectionSlots = new List<GameObject>();
    private List<GameObject> selectionItems = new List<GameObject>();


    /// <summary>
    /// Distance between the anchors; a quarter of its per-slot share is the gap added between
    /// items.
    /// </summary>
    float widthOfPanel = 0f;

    public void Init(AdsManager adsManager)
    {
        this.adsManager = adsManager;
        rewardText.text = startRewardText;
        widthOfPanel = rightAnchor.position.x - leftAnchor.position.x;
        
    }
    



    /// <summary>
    /// Rebuilds the carousel from adsManager.itemsToDisplay; call after Init and whenever that list
    /// changes.
    /// </summary>
    public void RefreshCarouselItems()
    {
        foreach(ItemAndObject iao in carouselObjects)
        {

            Destroy(iao.obj);
        }
        carouselObjects.Clear();
        itemsToDisplay.Clear();
        // Whole copies of the source list are queued until at least numberOfItemsOnCarousel
        // entries exist, so the queue can hold more than shown. For example, 5 slots and 3 items
        // queue 6. An empty source list leaves the carousel empty.
        if (adsManager.itemsToDisplay.Count == 0)
        {
            return;
        }
        int x = 0;
        while(x < numberOfItemsOnCarousel)
        {
            for (int i = 0; i < adsManager.itemsToDisplay.Count; i++)
            {
                itemsToDisplay.Enqueue(adsManager.itemsToDisplay[i]);
                x++;
            }
        }


        SetupIntialCarousel();
    }

    /// <summary>
    /// Builds numberOfItemsOnCarousel objects from the right end leftwards, dequeuing one item for
    /// each, so the queue must already hold at least that many.
    /// </summary>
    private void SetupIntialCarousel()
    {
        for (int x = 0; x < numberOfItemsOnCarousel; x++)
        {
            GameObject go = Instantiate(carouselItemPrefab);
            go.transform.SetParent(carouselParent, false);

            if (firstItem)
            {
                go.transform.position = leftAnchor.position;
                firstItem = false;
                width = go.GetComponent<RectTransform>().rect.width;
            }
            else
            {
                if(x == 0)
                {
                    // The gap is widthOfPanel / numberOfItemsOnCarousel / 4, e.g. an 800-unit
                    // panel with 5 slots gives 800 / 5 / 4 = 40; width * x is zero here.
                    go.transform.position = leftAnchor.position - new Vector3((width * x) + widthOfPanel / numberOfItemsOnCarousel / 4 , 0f, 0f);
                }
                else
                {
                    // Each later item steps left of the previous one by its width plus the gap,
                    // e.g. width 100 and gap 40 puts it 140 units further left.
                    go.transform.position = carouselObjects[x - 1].obj.transform.position - new Vector3(width + widthOfPanel / numberOfItemsOnCarousel / 4, 0f, 0f);
                }
                
            }


            ItemAndAmount iod = itemsToDisplay.Dequeue();
            go.GetComponent<Image>().sprite = iod.item.itemSprite;
            go.transform.GetChild(0).GetComponent<Text>().text = iod.amount.ToString();
            // The native size is then overwritten by the fixed 100 by 100 size and 0.7 scale, so
            // every item shows at the same size whatever the sprite.
            go.GetComponent<Image>().SetNativeSize();

            go.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 100f);


            carouselObjects.Add(new ItemAndObject(iod, go));
        }
    }

    /// <summary>
    /// Update calls this right after removing one entry, so the list holds numberOfItemsOnCarousel
    /// - 1 entries and index numberOfItemsOnCarousel - 2 is the current leftmost one; the new item
    /// goes one width plus gap to its left.
    /// </summary>
    private void AddItemToCarousel()
    {
        GameObject go = Instantiate(carouselItemPrefab);
        go.transform.SetParent(carouselParent, false);
        go.transform.position = leftAnchor.position - new Vector3(width, 0f, 0f);

        go.transform.position = carouselObjects[numberOfItemsOnCarousel - 2].obj.transform.position - new Vector3(width + widthOfPanel / numberOfItemsOnCarousel / 4, 0f, 0f);


        ItemAndAmount iod = itemsToDisplay.Dequeue();
        go.GetComponent<Image>().sprite = iod.item.itemSprite;
        go.transform.GetChild(0).GetComponent<Text>().text = iod.amount.ToString();
        carouselObjects.Add(new ItemAndObject(iod, go));
        go.GetComponent<Image>().SetNativeSize();

        go.GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 100f);
        go.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);

    }

    /// <summary>
    /// Moves every item right by scrollSpeed * Time.deltaTime, e.g. 20 * 0.0167 ≈ 0.33 units in a
    /// 60 fps frame; an item at or past the right anchor still moves this frame before being
    /// replaced.
    /// </summary>
    void Update()
    {
        foreach (ItemAndObject iao in carouselObjects)
        {
            tPos = iao.obj.transform.position;
            if (tPos.x >= rightAnchor.position.x)
            {
                carouselObjectsToRemove.Add(iao);
            }
            tPos.x += scrollSpeed * Time.deltaTime;
            iao.obj.transform.position = tPos;
        }

        foreach(ItemAndObject iao in carouselObjectsToRemove)
        {
            
            carouselObjects.Remove(iao);
            Destroy(iao.obj);
            // Enqueued before AddItemToCarousel dequeues, so the queue is not empty when the new
            // item is built.
            itemsToDisplay.Enqueue(iao.item);

            AddItemToCarousel();

        }
        carouselObjectsToRemove.Clear();
    }

    /// <summary>
    /// Pairs an item's data with its scene object so the data can be queued again when the object
    /// is destroyed.
    /// </summary>
    public class ItemAndObject 
    {
        public ItemAndAmount item;
        public GameObject obj;
        public ItemAndObject(ItemAndAmount item, GameObject obj)
        {
            this.item = item;
            this.obj = obj;
        }
    }

    /// <summary>
    /// Does nothing until an item is selected; otherwise asks the AdsManager instance to show the
    /// ad for it, then resets the selection and hides the panel.
    /// </summary>
    public void ComfirmationButtonPressed()
    {
        if(itemSelected != null)
        {
            AdsManager.instance.ShowRewardAd(itemSelected);
            ItemDeselected();
            rewardSelectionObject.SetActive(false);
        }
    }

    public void CloseAdSelectButtonPressed()
    {
        ItemDeselected();
        rewardSelectionObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the grid on each opening: one slot per item in adsManager.itemsToDisplay, with the
    /// slot's own children hidden and a stretched selection item inside, which AdData.Init links
    /// back to this UI and its item.
    /// </summary>
    public void AdButtonPressed()
    {
        
        rewardSelectionObject.SetActive(true);

        // Slots and items are added in pairs, so both lists have the same count and one index
        // covers both.
        for (int i = 0; i < selectionSlots.Count; i++)
        {
            Destroy(selectionSlots[i]);
            Destroy(selectionItems[i]);
        }
        selectionItems.Clear();
        selectionSlots.Clear();

        foreach (ItemAndAmount iaa in adsManager.itemsToDisplay)
        {
            GameObject go = Instantiate(recipeSlotPrefab);
            go.transform.SetParent(rewardItemGrid, false);
            ReScaleRect(go);
            selectionSlots.Add(go);
            foreach (Transform child in go.transform)
            {
                child.gameObject.SetActive(false);
            }


            GameObject selectionItem = Instantiate(rewardSelectionPrefab);
            selectionItem.transform.SetParent(go.transform, false);
            ResizeRect(selectionItem);
            selectionItem.GetComponent<AdData>().Init(this, iaa);
            selectionItems.Add(selectionItem);
        }
    }

    /// <summary>
    /// Stretches the object over its parent, 10 units smaller in width and height, at scale 1; the
    /// rectTransform field only serves as scratch.
    /// </summary>
    public void ResizeRect(GameObject go)
    {
        rectTransform = go.GetComponent<RectTransform>();
        rectTransform.anchorMin = new Vector2(0f, 0f);
        rectTransform.anchorMax = new Vector2(1f, 1f);
        rectTransform.sizeDelta = new Vector2(-10f, -10f);
        rectTransform.localScale = new Vector3(1f, 1f, 1f);
    }

    public void ReScaleRect(GameObject go)
    {
        rectTransform = go.GetComponent<RectTransform>();
        rectTransform.localScale = new Vector3(1f, 1f, 1f);
    }

    /// <summary>
    /// Turns off the last slot's outline, clears the chosen item and restores the prompt;
    /// selectedItemSlot itself is kept.
    /// </summary>
    public void ItemDeselected()
    {
        if(selectedItemSlot != null)
        {
            selectedItemSlot.GetComponent<RecipeSlot>().OutlineOff();
        }
        if(itemSelected != null)
        {
            itemSelected = null;
        }

        rewardText.text = startRewardText;
    }

    /// <summary>
    /// Builds a rich-text prompt, e.g. amount 3 gives "Watch a video to earn 3 " followed by the
    /// item name in the colour tag.
    /// </summary>
    public void ItemSelected(ItemAndAmount item, GameObject slot)
    {
        selectedItemSlot = slot;
        selectedItemSlot.GetComponent<RecipeSlot>().OutlineOn();
        itemSelected = item;
        rewardText.text = "Watch a video to earn " + itemSelected.amount + " <color=#FDDC0E>" + item.item.itemName + "</color>";
    }
}
