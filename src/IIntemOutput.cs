using System.Collections.Generic;

/// <summary>
/// A block that items can be pulled out of.
/// </summary>
public interface IIntemOutput
{
    bool IsEmpty();
    bool TakeItem(ItemBase item);
    List<ItemAndAmount> GetItems();
    void AddOutput(IItemPuller puller, FacingDirect side);
    void RemoveOutput(FacingDirect side);
}
