/// <summary>
/// The kind of item grid an InventoryScript runs. STANDARD is also "not found" for FindItemInMainInventories.
/// </summary>
public enum InventoryType { NONE, MAIN, TOOLBAR, STANDARD, SPLIT, CRAFTING, CONTAINER, CHARACTER }
