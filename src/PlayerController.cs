/*
 * Turns touch and mouse input into player actions each frame and manages the selected toolbar
 * item, hold-to-use food and consumables, inventory windows, pausing and saving. Update attacks
 * mobs through Player.Attack when a tap hits one, and reads on-screen buttons into movement, jump
 * and a debounced crouch toggle. It then passes touches to BlockInteraction when no attack
 * happened, times item consumption, and finally calls Player.Move once. The selected item lives in
 * currentItem, which UpdateCurrentItem refreshes from ToolBarInv whenever the slot, pause state or
 * inventory changes. SaveGame writes position, stats and four inventories into GameManager's save
 * list before SaveAll.
 */
using BayatGames.SaveGameFree;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;



/// <summary>
/// Awake takes the Player from this same object.
/// </summary>
[RequireComponent(typeof(Player))]
public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// While set, Update passes no input to Player.Move. Pause also sets Time.timeScale to 0, which
    /// halts physics steps and the Invoke-based damage and heal timers.
    /// </summary>
    public static bool isGamePaused;
    /// <summary>
    /// Layer passed to BlockInteraction for taps; ChangeInteractionLayer replaces it.
    /// </summary>
    private int interactionLayer = (int)LayerTypes.FRONT_BLOCK;


    public GameObject leftButton, rightButton, jumpButton, crouchButton;
    [SerializeField] private LayerMask mobMask;
    [SerializeField] public ParticleSystem foodParticleSystem;
    [SerializeField] private Image currentItemImage;
    [SerializeField] private Text currentItemText;

    /// <summary>
    /// Auto-save interval in minutes, for example 2 gives a save every 120 s; it is used only on
    /// Android and iPhone.
    /// </summary>
    [SerializeField] private float autoSaveTimeMinutes;


    /// <summary>
    /// Seconds a food or consumable must be held before one is used.
    /// </summary>
    [SerializeField] private float consumeTime = 3f;

    private Player m_Character;
    private Vector2 tappedPosition;
    private BlockInteraction blockInteractor;
    private PointerEventData pointerEventData;
    public UIManager UIManangerRef;

    [SerializeField]
    public SpriteRenderer toolSpriteRend;

    /// <summary>
    /// Accumulates frame time while an item is held; UpdateCurrentItem resets it, so switching
    /// items loses the progress.
    /// </summary>
    private float consumeTimer;



    public InventoryScript InventoryRef;
    public InventoryScript ToolBarInv;
    [SerializeField] InventoryScript CraftingInventory;
    [SerializeField] InventoryScript SplitInventory;
    [SerializeField] CharacterWindow charWindow;
    [SerializeField] ParticleSystem consumablePS;

    /// <summary>
    /// Reset every frame; when a tap lands an attack, block interaction is skipped for that frame.
    /// </summary>
    private bool attacked = false;



    /// <summary>
    /// False while an alternate inventory UI replaces the crafting panel; closeInventory restores
    /// it.
    /// </summary>
    public static bool isCraftingUIActive = true;

    private Light playerLight;

    /// <summary>
    /// Index into ToolBarInv of the selected slot.
    /// </summary>
    int activeSlot;
    ItemBase currentItem;

    /// <summary>
    /// Read by Player.FixedUpdate to decide whether non-stair blocks trigger a hop.
    /// </summary>
    public bool autoJump = true;

    bool inventoryOpen = false;
    bool consuming = false;

    /// <summary>
    /// Alternate UI opened last, torn down by closeInventory and told by closeLargeWindow that it
    /// closed.
    /// </summary>
    IAltUI lastAltUI;

    public bool tutorialPause;
    public bool largeWindowOpen;
    public GameObject currentLargeWindow;

    public bool isCinematic;

    public Camera cineCamera;

    /// <summary>
    /// jump and horizontalMovement are cleared after each unpaused frame, while crouch persists as
    /// a toggle.
    /// </summary>
    private bool jump;
    private bool crouch;
    private float horizontalMovement;

    /// <summary>
    /// Debounce for the crouch button, re-enabled 0.4 s after each toggle.
    /// </summary>
    private bool canPress = true;

    public GraphicRaycaster raycaster;
    public EventSystem eventSystem;

    private void Awake()
    {
        // A placeholder item with id −1 and type NULL, so currentItem is never null before a slot
        // is selected.
        currentItem = ScriptableObject.CreateInstance<ItemBase>();
        currentItem.itemID = -1;
        currentItem.itemType = ItemTypes.NULL;
        currentItemImage.enabled = false;
        isGamePaused = false;
        m_Character = GetComponent<Player>();
        blockInteractor = GetComponent<BlockInteraction>();
        EventManager.StartListening("SaveGame", SaveGame);

        // Stored preference 1 turns auto jump on and 0 turns it off. A missing key, or any other
        // value such as 2, turns it on and stores 1.
        if (PlayerPrefs.HasKey("AutoJump") && PlayerPrefs.GetInt("AutoJump") == 1)
        {
            autoJump = true;
        }
        else if(PlayerPrefs.HasKey("AutoJump") && PlayerPrefs.GetInt("AutoJump") == 0)
        {
            autoJump = false;
        }
        else
        {
            autoJump = true;
            PlayerPrefs.SetInt("AutoJump", 1);
        }
    }

    // Use this for initialization
    private void Start()
    {
        // With a save present, the player is placed at the saved position and the character window
        // loads from file; otherwise it starts fresh.
        if (BayatGames.SaveGameFree.SaveGame.Exists("SaveData"))
        {
            transform.position = GameManager.instance.LoadGame().playerSave.playerPosition;
            charWindow.InitFromFile();
        }
        else
        {
            charWindow.Init();
        }


        float saveTime = autoSaveTimeMinutes * 60f;

        if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // The first auto-save comes one interval after start and then repeats at the same
            // interval.
            InvokeRepeating("AutoSave", saveTime, saveTime);
        }

    }

    void AutoSave()
    {
        EventManager.TriggerEventWithString("SendMessage", "Auto Saving...");     
        SaveGame(); 
    }

    /// <summary>
    /// Toggles the inventory. On opening it records usage and, until the "Craft Oak Planks"
    /// objective is done, switches the recipe list to the BLOCKS category.
    /// </summary>
    public void OpenInventory()
    {
        if (inventoryOpen)
        {
            closeInventory();
        }
        else
        {
            EventManager.TriggerEventWithStringFloat("Tracking", "Use Inventory", 1);

            if (!ProgressManager.instance.objectiveTracker["Craft Oak Planks"])
            {
                RecipeManager.instance.ChangeRecipeCatagory("BLOCKS");
            };
        }           

        // The final open state comes from UIManager.ToggleInventory, replacing what closeInventory
        // set; recipes are refreshed both when opening and when closing.
        inventoryOpen = UIManangerRef.ToggleInventory();
        RecipeManager.instance.CallPopulate();
        RecipeManager.instance.DoesPlayerHaveItems(ToolBarInv, InventoryRef);
        RecipeManager.instance.ReselectRecipe();
        Tooltip.instance.Deactivate();
    }

    public void OpenInventoryFromBench()
    {
        // The workbench flag widens the recipe list until closeInventory or closeLargeWindow
        // clears it.
        RecipeManager.instance.usingWorkBench = true;
        inventoryOpen = true;
        UIManangerRef.openInventory();
        RecipeManager.instance.CallPopulate();
        RecipeManager.instance.DoesPlayerHaveItems(ToolBarInv, InventoryRef);
        RecipeManager.instance.ReselectRecipe();
        Tooltip.instance.Deactivate();
       
    }

    /// <summary>
    /// Opens the inventory with an alternate UI in place of crafting. The first closeInventory
    /// afterwards only removes that UI and keeps the inventory open.
    /// </summary>
    public void OpenAltInventory(IAltUI altUI)
    {
        lastAltUI = altUI;
        inventoryOpen = true;
        UIManangerRef.openInventory();
        UIManangerRef.DisableCraftingUI();
        isCraftingUIActive = false;
    }

    private void Update()
    {
        attacked = false;

        if (!isGamePaused)
        {
            if (!inventoryOpen)
            {
                // Only the first touch, or a left mouse press, is tested against mobs.
                if (Input.touchCount > 0 || Input.GetMouseButtonDown(0))
                {
                    if (Input.touchCount > 0)
                    {
                        tappedPosition = Input.touches[0].position;
                    }
                    else
                    {
                        tappedPosition = Input.mousePosition;
                    }
                    Ray ray = Camera.main.ScreenPointToRay(tappedPosition);
                    RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, Mathf.Infinity, mobMask);

                    if (hit)
                    {
                        attacked = m_Character.Attack(currentItem);
                    }
                }
                // Handle screen touches.
                if (Input.touchCount > 0)
                {
                    var touches = Input.touches;
                    // Every touch is raycast against the UI. Left and right set the move
                    // direction, and a later match in the same frame overrides an earlier one.
                    for (int i = 0; i < Input.touchCount; ++i)
                    {
                        tappedPosition = touches[i].position;
                        pointerEventData = new PointerEventData(eventSystem);
                        pointerEventData.position = tappedPosition;
                        System.Collections.Generic.List<RaycastResult> results = new System.Collections.Generic.List<RaycastResult>();
                        raycaster.Raycast(pointerEventData, results);

                        foreach(RaycastResult r in results)
                        {
                            if (r.gameObject == leftButton)
                            {
                                horizontalMovement = -1;
                                EventManager.TriggerEventWithStringFloat("Tracking", "Move", 1);
                            }
                            else if (r.gameObject == rightButton)
                            {
                                horizontalMovement = 1;
                                EventManager.TriggerEventWithStringFloat("Tracking", "Move", 1);
                            }

                            if (r.gameObject == jumpButton)
                            {
                                jump = true;
                                EventManager.TriggerEventWithStringFloat("Tracking", "Jump", 1);
                            }

                            if (r.gameObject == crouchButton)
                            {
                                if (canPress)
                                {
                                    // Without the 0.4 s lock, a held touch would flip crouch on
                                    // every frame.
                                    crouch = !crouch;
                                    EventManager.TriggerEventWithStringFloat("Tracking", "Crouch", 1);
                                    canPress = false;
                                    Invoke("WaitForButton", 0.4f);
                                }
                            }
                        }
                    }

                    if (!attacked) 
                    {
                        // Block interaction runs only with touch input and no attack this frame.
                        // When it returns the held item's id and that item is real, one item is
                        // taken from the active slot.
                        if (blockInteractor.InteractWithBlocks(interactionLayer, currentItem) == currentItem.itemID && currentItem.itemID != -1) ToolBarInv.UseItemInSlot(activeSlot);
                    }
                }

                if (currentItem.itemType == ItemTypes.Food)
                {
                    if (!PinchZoom.zooming)
                    {
                        // Holding on the world (not over UI and not while breaking a block)
                        // advances eating. A right mouse press counts only on its first frame,
                        // adding one frame of progress per click.
                        if ((blockInteractor.inputHeld && !blockInteractor.IsPointerOverUIObject() && !blockInteractor.processBreaking) || Input.GetMouseButtonDown(1))
                        {
                            FoodBase currentFood = currentItem as FoodBase;

                            var currentSpriteTex = Utilities.GetTexture(currentFood.itemSprite);
                            Color32 currentSpriteColour = Utilities.GetAverageColour(currentSpriteTex);


                            // Eating runs only while CanEat allows it. The particles take the
                            // average colour of the food sprite, and after consumeTime of holding
                            // one food is used and its value added to hunger.
                            if (m_Character.CanEat(currentFood.foodValue) == true)
                            {
                                if (!foodParticleSystem.isPlaying)
                                {
                                    var main = foodParticleSystem.main;
                                    main.duration = consumeTime;
                                    main.startColor = new ParticleSystem.MinMaxGradient(currentSpriteColour);
                                    foodParticleSystem.Play();
                                }

                                if (!m_Character.eatingAS.isPlaying) m_Character.eatingAS.Play();

                                consuming = true;
                                consumeTimer += Time.deltaTime;
                                if (consumeTimer >= consumeTime)
                                {
                                    consumeTimer = 0;
                                    m_Character.eatingAS.Stop();
                                    foodParticleSystem.Stop();

                                    if(currentItem.itemID == 24)
                                    {
                                        // Item 24 also fires an extra tracking event when eaten.
                                        EventManager.TriggerEventWithStringFloat("Tracking", "Eat an Apple", 1f);
                                    }

                                    ToolBarInv.UseItem(currentItem.itemID);
                                    m_Character.AddHunger(currentFood.foodValue);
                                    consuming = false;
                                }
                            }
                        }
                        else if (consuming)
                        {
                            consuming = false;
                            consumeTimer = 0;
                            m_Character.eatingAS.Stop();
                            foodParticleSystem.Stop();
                            foodParticleSystem.Clear();
                        }
                    }
                }
                else if (currentItem.itemType == ItemTypes.CONSUMABLE)
                {
                    if (!PinchZoom.zooming)
                    {
                        // Consumables skip the CanEat check and play the consume animation on
                        // animator layer 5 while held.
                        if ((blockInteractor.inputHeld && !blockInteractor.IsPointerOverUIObject() && !blockInteractor.processBreaking) || Input.GetMouseButtonDown(1))
                        {
                            consuming = true;
                            consumeTimer += Time.deltaTime;

                            m_Character.m_Anim.Play("CharacterConsumeAnimation", 5);
                            if (currentItem.itemID == 153)
                            {
                                consumablePS.transform.position = m_Character.toolHolder.transform.position;
                                if (!consumablePS.isPlaying) consumablePS.Play();
                            }

                            if (consumeTimer >= consumeTime)
                            {
                                consumeTimer = 0;

                                // Finishing item 153 plays a sound effect, starts rain and stops
                                // its particles.
                                if (currentItem.itemID == 153)
                                {
                                    EffectsManager.instance.PlayNewSoundEffect(7, 0.6f, 1f, false, this.gameObject.transform.position);
                                    WeatherManager.instance.StartRaining();
                                    if (consumablePS.isPlaying) consumablePS.Stop();
                                }

                                ToolBarInv.UseItem(currentItem.itemID);
                                m_Character.m_Anim.Play("StopConsuming", 5);
                                consuming = false; 
                            }
                        }
                        else if (consuming)
                        {
                            consuming = false;
                            consumeTimer = 0;
                            m_Character.m_Anim.Play("StopConsuming", 5);
                            if (consumablePS.isPlaying) consumablePS.Stop();
                        }
                    }
                }

                UpdateCurrentItemText();

                // Move runs every unpaused frame. With the inventory open only crouch is passed,
                // and while paused crouch is also dropped.
                m_Character.Move(horizontalMovement, crouch, jump);
            }
            else
                m_Character.Move(0, crouch, false);

            jump = false;
            horizontalMovement = 0;
        }
        else
            m_Character.Move(0, false, false);
    }

    void WaitForButton()
    {
        canPress = true;
    }

    public void DamageCurrentTool()
    {
        if (currentItem.itemType == ItemTypes.Tool || currentItem.itemType == ItemTypes.WEAPONS)
        {
            // metaData holds remaining durability: 3 becomes 2 and is stored, while 1 becomes 0
            // and removes the tool so a replacement can be sought.
            float metaData = ToolBarInv.itemDatas[activeSlot].metaData - 1;
            if (metaData > 0)
            {
                ToolBarInv.ChangeMetaData(ToolBarInv.itemDatas[activeSlot].metaData - 1, activeSlot);
                UpdateCurrentItemText();
            }
            else
            {
                ItemBase lastTool = currentItem;
                ToolBarInv.UseItemInSlot(activeSlot);
                StartCoroutine(TryReplaceTool(lastTool));
                
            }
        }
    }

    /// <summary>
    /// Looks for another tool with the same id, first in the main inventory and then on the
    /// toolbar, and moves one into the active slot with a sound. The body runs to its single yield
    /// as soon as the coroutine starts, so the swap happens in the same frame.
    /// </summary>
    IEnumerator TryReplaceTool(ItemBase lastTool)
    {
        if(lastTool != null)
        {
            if (InventoryRef.FindItemInMainInventories(lastTool) == InventoryType.MAIN)
            {
                int slot = InventoryRef.FindItemSlot(lastTool.itemID);
                InventoryRef.UseItemInSlot(slot);

                ToolBarInv.AddItem(lastTool.itemID, activeSlot);

                EffectsManager.instance.PlayNewSoundEffect(3, 0.3f, Random.Range(0.9f, 1.6f), false, this.gameObject.transform.position);
                UpdateCurrentItem();
            }
            else if (InventoryRef.FindItemInMainInventories(lastTool) == InventoryType.TOOLBAR)
            {
                int slot = ToolBarInv.FindItemSlot(lastTool.itemID);
                ToolBarInv.UseItemInSlot(slot);

                ToolBarInv.AddItem(lastTool.itemID, activeSlot);

                EffectsManager.instance.PlayNewSoundEffect(3, 0.3f, Random.Range(0.9f, 1.6f), false, this.gameObject.transform.position);
                UpdateCurrentItem();
            }
        }      

        yield return null;
    }


    public void ChangeInteractionLayer(int layerNum)
    {
        interactionLayer = layerNum;
    }

    public bool isInventoryOpen() { return inventoryOpen; }

    public void TogglePause()
    {
        if (!isGamePaused)
            Pause();
        else
            Resume();
    }

    public void Pause()
    {
        // Refreshes the held item and shows the pause panel; a time scale of 0 freezes physics and
        // timed invokes.
        isGamePaused = true;
        UpdateCurrentItem();
        UIManangerRef.ShowPausePanel(true);
        Time.timeScale = 0;
    }

    public void Resume()
    {
        isGamePaused = false;
        UIManangerRef.ShowPausePanel(false);
        Time.timeScale = 1;
        UpdateCurrentItem();
    }

    public void SaveGame()
    {
        GameManager.instance.savedList.playerSave.playerPosition = transform.position;

        m_Character.SaveStats();

        // The list is cleared first, so each save writes the four inventory entries fresh.
        GameManager.instance.savedList.SavedInventories.Clear();
        GameManager.instance.savedList.SavedInventories.Add("Toolbar", ToolBarInv.SaveInventory());
        GameManager.instance.savedList.SavedInventories.Add("Main", InventoryRef.SaveInventory());
        GameManager.instance.savedList.SavedInventories.Add("CraftingInventory", CraftingInventory.SaveInventory());
        GameManager.instance.savedList.SavedInventories.Add("StackManager", SplitInventory.SaveInventory());

        GameManager.instance.SaveAll();
    }

    public void ChangeSelectedSlot(int i)
    {
        // Moves the outline from the old slot to the new one before switching the held item.
        ToolBarInv.slots[activeSlot].GetComponent<Slot>().OutlineOff();
        ToolBarInv.slots[i].GetComponent<Slot>().OutlineOn();
        activeSlot = i;
        UpdateCurrentItem();
    }

    private void UpdateCurrentItemText()
    {
        if (currentItem.itemType == ItemTypes.NULL)
        {
            currentItemText.text = string.Empty;
        }
        else if (currentItem.itemType == ItemTypes.Tool && (currentItem as ToolBase).toolType != ToolType.BUCKET || currentItem.itemType == ItemTypes.WEAPONS)
        {
            ToolBase currentTool = currentItem as ToolBase;

            toolSpriteRend.transform.localScale = new Vector3(1, 1, 1);
            currentItemText.text = ToolBarInv.itemDatas[activeSlot].metaData + "/" + currentTool.durability;
        }
        else
        {
            toolSpriteRend.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            currentItemText.text = ToolBarInv.itemDatas[activeSlot].Amount.ToString();
        }
    }

    private void UpdateCurrentItem()
    {
        // Also resets consumeTimer, so switching items cancels any eating in progress.
        currentItem = ToolBarInv.items[activeSlot];
        consumeTimer = 0;
        if (currentItem.itemType != ItemTypes.NULL)
        {
            currentItemImage.enabled = true;
            toolSpriteRend.sprite = currentItem.itemSprite;
            currentItemImage.sprite = currentItem.itemSprite;

            if (currentItem.itemType == ItemTypes.Tool || currentItem.itemType == ItemTypes.WEAPONS)
            {
                toolSpriteRend.transform.localScale = new Vector3(1, 1, 1);
            }
            else
            {
                toolSpriteRend.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            }
        }
        else
        {
            toolSpriteRend.sprite = null;
            currentItemImage.enabled = false;
        }
    }
    public void RefreshSelectedSlot()
    {
        UpdateCurrentItem();
    }

    public void closeInventory()
    {
        inventoryOpen = false;
        // When an alternate UI replaced crafting, this close removes that UI and restores crafting
        // but leaves the inventory open. Either way an open large window is closed, workbench mode
        // ends and the crafting and split slots are emptied.
        if (!isCraftingUIActive)
        {
            inventoryOpen = true;
            UIManangerRef.EnableCraftingUI();
            isCraftingUIActive = true;

            if (lastAltUI != null)
            {
                if (lastAltUI.GetInventoryScript()) lastAltUI.GetInventoryScript().DeactiveInventory(); 
                Destroy(lastAltUI.GetUI());
                lastAltUI.UiClosed();  
            }
        }
      
        if(largeWindowOpen) { closeLargeWindow(); }

        UpdateCurrentItem();
        RecipeManager.instance.usingWorkBench = false;
        EmptyCraftSlots();
    }

    private void EmptyCraftSlots()
    {
        SplitInventory.EmptyItems();
        CraftingInventory.EmptyItems();
    }

    public void closeLargeWindow()
    {
        // An open large window keeps the inventory open and restores crafting; the window object
        // is destroyed in both cases.
        inventoryOpen = false;
        if (largeWindowOpen)
        {
            inventoryOpen = true;
            UIManangerRef.EnableCraftingUI();
            isCraftingUIActive = true;
            lastAltUI.UiClosed();
        }
        Destroy(currentLargeWindow);
        currentLargeWindow = null;
        largeWindowOpen = false;
        RecipeManager.instance.usingWorkBench = false;
    }

    public void lastItemUsed()
    {
        // Scans the first nine toolbar slots and selects each non-empty one in turn, so the last
        // non-empty slot ends up selected.
        for (int i = 1; i <= 9; i++)
        {
            if (ToolBarInv.items[i - 1].itemID != -1)
            {
                ToolBarInv.slots[activeSlot].GetComponent<Slot>().OutlineOff();
                currentItem = ToolBarInv.items[i - 1];
                ToolBarInv.slots[i - 1].GetComponent<Slot>().OutlineOn();
                activeSlot = i - 1;
                UpdateCurrentItem();
            }
        }
    }

}
