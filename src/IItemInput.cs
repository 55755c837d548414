/// <summary>
/// A block that items can be pushed into.
/// </summary>
public interface IItemInput
{
    bool AddItem(ItemBase item, FacingDirect facingDirect);
    bool IsFullWithItem(int itemID);
    void AddPusher(IItemPusher pusher);
    void RemovePusher(IItemPusher pusher);
}
