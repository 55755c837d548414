/// <summary>
/// What a tileable block joins with: blocks sharing a tile type connect to each other.
/// </summary>
public enum TileType { ITEM, POWER }
