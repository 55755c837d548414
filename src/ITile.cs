using System.Collections.Generic;

/// <summary>
/// A block that joins its neighbours of a shared tile type.
/// </summary>
public interface ITile
{
    List<TileType> GetTileType();
    bool IsTileable();
    void UpdateSelf();
}
