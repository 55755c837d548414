/// <summary>
/// Pushes items into an IItemInput; told when space was made there.
/// </summary>
public interface IItemPusher
{
    void SpaceAdded();
}
