/// <summary>
/// The character window's saved slots, all empty at first.
/// </summary>
public class CharacterWindowInvSave
{
    public InventoryData[] items;

    public CharacterWindowInvSave(int slots)
    {
        items = new InventoryData[slots];
        for (int i = 0; i < slots; i++)
        {
            items[i] = new InventoryData(-1, -1, -1);
        }
    }
}
