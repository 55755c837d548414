using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The owner of an alternative inventory window opened beside the player's bag.
/// </summary>
public interface IAltUI
{
    InventoryScript GetInventoryScript();
    GameObject GetUI();
    void UiClosed();
    void ItemsUpdated(List<ItemBase> InventoryItems, List<ItemData> itemDatas);
}
