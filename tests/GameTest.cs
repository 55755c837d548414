using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The engine is one static world, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A game started as the start program starts it: the Managers and Scene prefabs in a fresh world,
// with a save folder of the test class's own. Restart() quits (which saves) and starts again.
// A new game's world is cleared before it is built, so tests lay their own blocks, unless the
// test class keeps it (startWorld).
public abstract class GameTest : IDisposable
{
    protected PlayerController player;
    protected InventoryScript main;
    protected InventoryScript toolbar;
    protected GameObject canvas;
    readonly bool startWorld;

    protected GameTest(bool startWorld = false)
    {
        this.startWorld = startWorld;
        string dataPath = Path.Combine(Path.GetTempPath(), "GameTests", GetType().Name);
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
        Begin();
    }

    public void Dispose() => Engine.Reset();

    void Begin()
    {
        Engine.Reset();
        // Statics left by the objects just gone (listeners, the rain's strength), as a new process wouldn't have them.
        foreach (FieldInfo f in typeof(EventManager).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
            ((IDictionary)f.GetValue(null)).Clear();
        WeatherManager.rainIntensity = 0;
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Managers"));
        savableBlocks blocks = GameManager.instance.savedList.savableBlocks;
        if (!startWorld && !BayatGames.SaveGameFree.SaveGame.Exists("SaveData"))
        {
            foreach (var layer in blocks.basicBlockArray) layer.Clear();
            blocks.treeDictionary.Clear();
        }
        GameObject scene = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Scene"));
        player = scene.GetComponentInChildren<PlayerController>();
        main = player.InventoryRef;
        toolbar = player.ToolBarInv;
        canvas = GameObject.Find("Canvas");
        Engine.Frame();
    }

    protected void Restart()
    {
        Application.Quit();
        Begin();
    }

    // The player's health as the HUD's hearts show it.
    protected float Hearts()
    {
        HealthManager health = canvas.GetComponent<HealthManager>();
        return health.hearts.Sum(h => h.sprite == health.fullHeart ? 1 : h.sprite == health.halfHeart ? 0.5f : 0);
    }

    protected static ItemBase Item(int id) => DataManager.instance.GetItemByID(id);

    protected static GameObject Block(Vector2 cell, int layer = 26) => WorldManager.instance.GetObjectFromPosition(cell, layer);

    protected static GameObject Place(Vector2 cell, int itemID, int layer = 26) => WorldManager.instance.SpawnTile(cell, Item(itemID), layer);

    // A block broken as the game breaks it: destroyed, then RemoveTile.
    protected static void Break(Vector2 cell, int layer = 26)
    {
        UnityEngine.Object.Destroy(Block(cell, layer));
        WorldManager.instance.RemoveTile(cell, layer);
    }

    // What a block holds of an item.
    protected static int Count(GameObject block, int itemID)
    {
        int n = 0;
        foreach (ItemAndAmount stack in block.GetComponent<IIntemOutput>().GetItems())
            if (stack.item.itemID == itemID) n += stack.amount;
        return n;
    }

    // What the player carries of an item, toolbar and bag.
    protected int Held(int itemID)
    {
        int n = 0;
        foreach (InventoryScript inv in new[] { toolbar, main })
            for (int i = 0; i < inv.items.Count; i++)
                if (inv.items[i].itemID == itemID) n += inv.itemDatas[i].Amount;
        return n;
    }

    // The item in the toolbar's first slot, in hand.
    protected void Hold(int itemID)
    {
        toolbar.AddItem(itemID, 0, -1);
        player.ChangeSelectedSlot(0);
    }

    // A floor of stone from x = -6 to 6 at y = 0, the player standing on it.
    protected void Floor()
    {
        for (int x = -6; x <= 6; x++) Place(new Vector2(x, 0), 0);
        player.transform.position = new Vector3(0, 1.5f, 0);
        Camera.main.transform.position = new Vector3(0, 1.5f, -10);
        Engine.Run(0.5f);
    }

    protected static Vector2 Screen(Vector2 world) => Camera.main.WorldToScreenPoint(world);

    // Holds a finger on a screen point for the given time, then lifts it; what the lift opened
    // starts on the frame after.
    protected static void Touch(Vector2 screen, float seconds)
    {
        Input.SetTouches(new Touch { position = screen });
        Engine.Run(seconds);
        Input.SetTouches();
        Engine.Run(0.04f);
    }

    protected GameObject Ui(string path) => canvas.transform.Find(path).gameObject;

    // The icon of the stack in an inventory's slot.
    protected static ItemData Icon(InventoryScript inv, int slot) => inv.slots[slot].transform.GetChild(0).GetComponent<ItemData>();

    protected static PointerEventData Pointer(GameObject dragged, Vector2 position) =>
        new PointerEventData(null) { pointerDrag = dragged, position = position };

    // Press on an icon, drag it, release it over a slot: pointer up, drop on the slot, end drag
    // (which the event system skips when the drop cleared pointerDrag).
    protected static void Drag(ItemData icon, GameObject slot)
    {
        PointerEventData e = Pointer(icon.gameObject, slot.transform.position);
        icon.OnPointerDown(e);
        icon.OnDrag(e);
        icon.OnPointerUp(e);
        slot.GetComponent<Slot>().OnDrop(e);
        if (e.pointerDrag != null) icon.OnEndDrag(e);
        Engine.Frame();
    }

    protected void Press(string button)
    {
        Ui(button).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Engine.Frame();
    }
}
