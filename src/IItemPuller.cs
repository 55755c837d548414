/// <summary>
/// Pulls items from an IIntemOutput; told when an item was added on the given side.
/// </summary>
public interface IItemPuller
{
    void ItemAdded(FacingDirect side);
}
