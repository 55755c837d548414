/// <summary>
/// A block the player can use. Returns true when the held item was used, so one is taken from the toolbar.
/// </summary>
public interface IInteractable
{
    bool Interact(ItemBase item);
}
