using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows and hides the screen's panels: the inventory with its crafting side, the pause menu, the
/// layer controls and the message line. Every alt window is parented under uiHolder.
/// </summary>
public class UIManager : MonoBehaviour
{
    public static GameObject uiHolder;

    public GameObject Tooltip;
    public GameObject Grid;
    public bool canShowLayer;

    [SerializeField] private GameObject windowHolder;
    [SerializeField] private GameObject inventoryPanel;
    [SerializeField] private GameObject craftingPanel;
    [SerializeField] private GameObject pausePanel;
    [SerializeField] private GameObject deathPanel;
    [SerializeField] private GameObject layerPanel;
    [SerializeField] private Text messageText;
    [SerializeField] private float messageTime = 3f;

    [SerializeField] private CharacterWindow characterWindow;

    private void Awake()
    {
        uiHolder = windowHolder;
        EventManager.StartListeningWithString("SendMessage", ShowMessage);
        EventManager.StartListening("PlayerDead", ShowDeathPanel);
    }

    // Its button respawns the player.
    private void ShowDeathPanel()
    {
        deathPanel.SetActive(true);
    }

    public bool ToggleInventory()
    {
        inventoryPanel.SetActive(!inventoryPanel.activeSelf);
        return inventoryPanel.activeSelf;
    }

    public void openInventory()
    {
        inventoryPanel.SetActive(true);
    }

    public void EnableCraftingUI()
    {
        craftingPanel.SetActive(true);
    }

    public void DisableCraftingUI()
    {
        craftingPanel.SetActive(false);
        SetupCharacterGrid();
    }

    /// <summary>
    /// The window just opened is the last one under uiHolder. When it holds the equipment grid,
    /// the grid is tied to the character window, which its changes go to, and shows the worn items.
    /// </summary>
    private void SetupCharacterGrid()
    {
        InventoryScript inv = uiHolder.transform.GetChild(uiHolder.transform.childCount - 1).GetComponentInChildren<InventoryScript>();
        if (inv != null && inv.inventoryType == InventoryType.CHARACTER)
        {
            characterWindow.invScript = inv;
            inv.SetupCharacterInv(characterWindow, characterWindow.playerController);
            for (int i = 0; i < characterWindow.items.Count; i++)
            {
                for (int j = 0; j < characterWindow.items[i].amount; j++)
                {
                    inv.AddItem(characterWindow.items[i].item.itemID, i, characterWindow.items[i].metaData);
                }
            }
        }
    }

    public void ShowPausePanel(bool paused)
    {
        pausePanel.SetActive(paused);
    }

    public void EnableLayerUI()
    {
        layerPanel.SetActive(canShowLayer);
    }

    private void ShowMessage(string message)
    {
        messageText.text = message;
        CancelInvoke("ClearMessage");
        Invoke("ClearMessage", messageTime);
    }

    private void ClearMessage()
    {
        messageText.text = string.Empty;
    }
}
