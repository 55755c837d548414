using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small helpers shared by the blocks, trees and mobs.
/// </summary>
public static class Utilities
{
    /// <summary>
    /// The opposite side: LEFT and RIGHT, UP and DOWN, FRONT and BACK swap; NULL stays NULL.
    /// </summary>
    public static FacingDirect InverseFacingDirection(FacingDirect facingDirect)
    {
        switch (facingDirect)
        {
            case FacingDirect.LEFT: return FacingDirect.RIGHT;
            case FacingDirect.RIGHT: return FacingDirect.LEFT;
            case FacingDirect.UP: return FacingDirect.DOWN;
            case FacingDirect.DOWN: return FacingDirect.UP;
            case FacingDirect.BACK: return FacingDirect.FRONT;
            case FacingDirect.FRONT: return FacingDirect.BACK;
        }
        return FacingDirect.NULL;
    }

    public static Texture2D GetTexture(Sprite sprite)
    {
        return sprite.texture;
    }

    public static Color32 GetAverageColour(Texture2D texture)
    {
        Color32[] pixels = texture.GetPixels32();
        float r = 0, g = 0, b = 0;
        foreach (Color32 pixel in pixels)
        {
            r += pixel.r;
            g += pixel.g;
            b += pixel.b;
        }
        return new Color32((byte)(r / pixels.Length), (byte)(g / pixels.Length), (byte)(b / pixels.Length), 255);
    }

    /// <summary>
    /// The first key from start upwards that no tree uses.
    /// </summary>
    public static int FirstFreeTree(Dictionary<int, SavableTree> trees, int start)
    {
        while (trees.ContainsKey(start))
        {
            start++;
        }
        return start;
    }

    public static int FirstFreeMob(Dictionary<int, BaseMob> mobs, int start)
    {
        while (mobs.ContainsKey(start))
        {
            start++;
        }
        return start;
    }
}
