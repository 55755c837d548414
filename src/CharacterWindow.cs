/*
 * Runs a four-slot equipment panel and a tab bar that switches between a character info window and
 * a guide window. Init and InitFromFile each add four placeholder slots with item ID -1. Init then
 * creates a fresh save record, while InitFromFile waits for the "LevelLoaded" event so Loaded can
 * restore saved slots. ItemsUpdated takes slot contents from the inventory, mirrors them into the
 * save record and redraws the armour sprites. Two flags record which window is open; they decide
 * the highlighted tab, and HideLastWindow closes the previous window before a new one is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
public class CharacterWindow : MonoBehaviour, IAltUI {
    /// <summary>
    /// Slot contents indexed 0 to 3; an item ID of -1 marks an empty slot, and slots 1 and 3 also
    /// drive extra renderers.
    /// </summary>
    public List<ItemAndAmount> items = new List<ItemAndAmount>();
    public InventoryScript invScript;
    /// <summary>
    /// Tab 0 is highlighted for the character window, tab 2 for the guide window, and tab 1 when
    /// neither is open.
    /// </summary>
    public Button[] tabButtons = new Button[3];
    /// <summary>
    /// Index 0 is the active tab sprite and index 1 the inactive one.
    /// </summary>
    public Sprite[] buttonImages = new Sprite[2];

    GameObject ui;
    public GameObject charWindowPrefab;
    public PlayerController playerController;
    GameObject newSkin;
    bool characterWindowDisplayed;

    /// <summary>
    /// Entries 0 to 3 follow slots 0 to 3; entry 4 repeats slot 1 and entry 5 repeats slot 3.
    /// </summary>
    public SpriteRenderer[] armourRenderers = new SpriteRenderer[6];

    CharacterWindowInvSave charSave;
    bool guideWindowDisplayed;
    public GameObject guideWindowPrefab;
    GameObject guideWindowUI;
    /// <summary>
    /// Passed to GuideUI.Init so the guide reopens at the chapter last reported through
    /// UpdateChapterSelected.
    /// </summary>
    int lastChapterSelected;

    public GameObject textPrefab;

    /// <summary>
    /// The placeholders must be added before the save record is created, because the record is
    /// sized from items.Count; with four slots it gets four entries.
    /// </summary>
    public void Init() {
        UpdateButtons();
        for (int i = 0; i < 4; i++) {
            // A fresh ItemBase with ID -1, amount -1 and metadata -1 stands for an empty slot.
            items.Add(new ItemAndAmount(ScriptableObject.CreateInstance<ItemBase>(), -1, -1f));
            items[i].item.itemID = -1;
        }
        GameManager.instance.savedList.playerSave.charWindowSave = new CharacterWindowInvSave(items.Count);
    }

    /// <summary>
    /// Restoring is deferred until "LevelLoaded" fires, when Loaded reads the save.
    /// </summary>
    public void InitFromFile() {
        UpdateButtons();
        for (int i = 0; i < 4; i++) {
            items.Add(new ItemAndAmount(ScriptableObject.CreateInstance<ItemBase>(), -1, -1f));
            items[i].item.itemID = -1;
        }
        EventManager.StartListening("LevelLoaded", Loaded);
    }

    void Loaded() {
        // Only saved slots with a real ID replace the placeholders, and empty ones stay as they
        // are. The loop indexes the saved record by the local slot count, so that record needs at
        // least as many entries.
        charSave = GameManager.instance.LoadGame().playerSave.charWindowSave;
        if (charSave != null) {
            for (int i = 0; i < items.Count; i++) {
                if (charSave.items[i].itemID != -1) {
                    items[i] = new ItemAndAmount(DataManager.instance.GetItemByID(charSave.items[i].itemID), charSave.items[i].quantity, charSave.items[i].metaData);
                }
            }
            UpdateCharacterArmour();
        } else {
            // With no stored record a fresh one is made, so ItemsUpdated always has somewhere to
            // write.
            GameManager.instance.savedList.playerSave.charWindowSave = new CharacterWindowInvSave(items.Count);
        }
    }

    /// <summary>
    /// Kept across window openings: each call to SetupInfo overwrites the values, but keys are
    /// never removed.
    /// </summary>
    Dictionary<string, float> statOrder = new Dictionary<string, float>();
    private void SetupInfo() {
        // Fills the second child's first child of the window with a play-time line, then one line
        // per visible tracker, highest value first.
        Transform infoWindow = ui.transform.GetChild(1).GetChild(0);
        GameObject time = Instantiate(textPrefab, infoWindow);
        Text timeText = time.GetComponent<Text>();

        float timePlayed = GameManager.instance.GetTimePlayed();
        // Whole hours, then leftover whole minutes; 5430 s gives 1h and floor(1830 / 60) = 30,
        // shown as "1h 30m".
        timeText.text = "Time Played: <b><color=#FFD904>" + Mathf.Floor(timePlayed / 3600.0f).ToString("F0") + "h " +
            Mathf.Floor((timePlayed % 3600.0f) / 60.0f).ToString("F0") + "m</color></b>";

        foreach(string key in ProgressManager.instance.trackers.Keys) {
            if (ProgressManager.instance.trackers.ContainsKey(key) && ProgressManager.instance.trackers[key].IsVisible) {
                if (ProgressManager.instance.statTracker.ContainsKey(key)) {
                    if (statOrder.ContainsKey(key)) {
                        // Items made by crafting are subtracted and the result clamped to the
                        // range 0 to picked; 50 picked with 20 crafted shows 30, and 50 with 60
                        // crafted shows 0.
                        if (key == "Items Picked Up") {
                            if (ProgressManager.instance.statTracker.ContainsKey("Items Crafted")) {
                                statOrder[key] = Mathf.Clamp(ProgressManager.instance.statTracker[key] - ProgressManager.instance.statTracker["Items Crafted"], 0.0f, ProgressManager.instance.statTracker[key]);
                            } else {
                                statOrder[key] = ProgressManager.instance.statTracker[key];
                            }
                        } else {
                            statOrder[key] = ProgressManager.instance.statTracker[key];
                        }
                    } else {
                        if (key == "Items Picked Up") {
                            if (ProgressManager.instance.statTracker.ContainsKey("Items Crafted")) {
                                statOrder.Add(key, Mathf.Clamp(ProgressManager.instance.statTracker[key] - ProgressManager.instance.statTracker["Items Crafted"], 0.0f, ProgressManager.instance.statTracker[key]));
                            } else {
                                statOrder.Add(key, ProgressManager.instance.statTracker[key]);
                            }
                        } else {
                            statOrder.Add(key, ProgressManager.instance.statTracker[key]);
                        }
                    }
                } else {
                    // A visible tracker with no recorded stat is still listed, with the value 0.
                    if (statOrder.ContainsKey(key)) {
                        statOrder[key] = 0.0f;
                    } else {
                        statOrder.Add(key, 0.0f);
                    }
                }
            }
        }

        // Sorted ascending, then reversed so the largest values come first.
        Dictionary<string, float> sortedStats = statOrder.OrderBy(x => x.Value).Reverse().ToDictionary(pair => pair.Key, pair => pair.Value);

        foreach(string key in sortedStats.Keys) {
            GameObject text = Instantiate(textPrefab, infoWindow);
            Text statText = text.GetComponent<Text>();

            // Stats missing from statTracker print a literal 0, while the others use the value
            // from sortedStats, which holds the adjusted "Items Picked Up" figure.
            if (ProgressManager.instance.statTracker.ContainsKey(key)) {
                statText.text = ProgressManager.instance.trackers[key].statDisplayName + ": <b><color=#FFD904>" + sortedStats[key] + "</color></b>";
            } else {
                statText.text = ProgressManager.instance.trackers[key].statDisplayName + ": <b><color=#FFD904>" + 0 + "</color></b>";
            }
        }
    }

    public void DisplayCharacterWindow() {
        if (!characterWindowDisplayed) {
            // Runs before the new window is built, so any window already open is closed first.
            HideLastWindow();

            ui = Instantiate(charWindowPrefab);
            ui.transform.SetParent(UIManager.uiHolder.transform, false);

            SetupInfo();

            playerController.OpenAltInventory(this);

            // The first button under the first child opens the skin-change window.
            ui.transform.GetChild(0).GetChild(0).GetComponent<Button>().onClick.AddListener(SkinManager.instance.SetupSkinChangeWindow);

            // Set before UpdateButtons so tab 0 gets the active look.
            characterWindowDisplayed = true;
            UpdateButtons();
        }
    }

    /// <summary>
    /// Every branch asks the player controller to close the inventory. Only the guide branch clears
    /// its flag here; the character branch keeps its flag and does not refresh the tabs.
    /// </summary>
    public void HideLastWindow() {
        if (characterWindowDisplayed) {
            playerController.closeInventory();
        } else if (guideWindowDisplayed) {
            guideWindowDisplayed = false;
            playerController.closeInventory();
            UpdateButtons();
        } else {
            playerController.closeInventory();
            UpdateButtons();
        }
    }

    /// <summary>
    /// Clears whichever window flag is set, checking the character window first, then resets the
    /// tab look.
    /// </summary>
    public void UiClosed() {
        if (characterWindowDisplayed) {
            characterWindowDisplayed = false;
        } else if (guideWindowDisplayed) {
            guideWindowDisplayed = false;
        }

        UpdateButtons();
    }

    /// <summary>
    /// When the guide is not shown, it is built and registered as the player's large window. When
    /// it is already open, only button 1 does anything: it closes the guide and opens the
    /// inventory.
    /// </summary>
    public void DisplayGuideWindow(int button) {
        if (!guideWindowDisplayed) {
            HideLastWindow();
            guideWindowUI = Instantiate(guideWindowPrefab);
            guideWindowUI.transform.SetParent(UIManager.uiHolder.transform, false);
            guideWindowUI.GetComponent<GuideUI>().Init(this, lastChapterSelected);

            playerController.OpenAltInventory(this);
            playerController.currentLargeWindow = guideWindowUI;
            playerController.largeWindowOpen = true;

            guideWindowDisplayed = true;
            UpdateButtons();
        } else {
            if (button == 1) {
                playerController.closeLargeWindow();
                playerController.OpenInventory();
            }
        }
    }
    
    public InventoryScript GetInventoryScript() {
        return invScript;
    }

    public GameObject GetUI() {
        return ui;
    }

    /// <summary>
    /// Both lists are read by the same index as items. A null ItemData means an empty slot, so
    /// amount and metadata become -1. The slot values are then copied into the save record before
    /// the armour sprites are redrawn.
    /// </summary>
    public void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas) {
        for (int i = 0; i < items.Count; i++) {
            items[i].item = InventoryItems[i];

            if (itemDatas[i] == null) {
                items[i].amount = -1;
                items[i].metaData = -1.0f;
            } else {
                items[i].amount = itemDatas[i].Amount;
                items[i].metaData = itemDatas[i].metaData;
            }
        }

        for(int i = 0; i < items.Count; i++) {
            GameManager.instance.savedList.playerSave.charWindowSave.items[i].itemID = items[i].item.itemID;
            GameManager.instance.savedList.playerSave.charWindowSave.items[i].quantity = items[i].amount;
            GameManager.instance.savedList.playerSave.charWindowSave.items[i].metaData = items[i].metaData;
        }

        UpdateCharacterArmour();
    }

    private void UpdateButtons() {
        int activeButton = 1;
        if (characterWindowDisplayed) {
            activeButton = 0;
        } else if (guideWindowDisplayed) {
            activeButton = 2;
        }

        for (int j = 0; j < tabButtons.Length; j++) {
            if (j != activeButton) {
                tabButtons[j].GetComponent<Image>().sprite = buttonImages[1];
                tabButtons[j].GetComponent<Image>().color = new Color32(145, 145, 145, 255);
            }
        }
        tabButtons[activeButton].GetComponent<Image>().sprite = buttonImages[0];
        tabButtons[activeButton].GetComponent<Image>().color = new Color32(172, 171, 167, 255);
    }

    public void UpdateChapterSelected(int selection) {
        lastChapterSelected = selection;
    }

    /// <summary>
    /// A slot with ID -1 clears its sprites; otherwise the item sprite is shown, and slots 1 and 3
    /// each also set a second renderer.
    /// </summary>
    private void UpdateCharacterArmour() {
        for (int i = 0; i < items.Count; i++) {
            if (items[i].item.itemID != -1) {
                if (i == 1) {
                    armourRenderers[i].sprite = items[i].item.itemSprite;
                    armourRenderers[4].sprite = items[i].item.itemSprite;
                } else if (i == 3) {
                    armourRenderers[i].sprite = items[i].item.itemSprite;
                    armourRenderers[5].sprite = items[i].item.itemSprite;
                } else {
                    armourRenderers[i].sprite = items[i].item.itemSprite;
                }
            } else {
                if (i == 1) {
                    armourRenderers[i].sprite = null;
                    armourRenderers[4].sprite = null;
                } else if (i == 3) {
                    armourRenderers[i].sprite = null;
                    armourRenderers[5].sprite = null;
                } else {
                    armourRenderers[i].sprite = null;
                }
            }
        }
    }
}
