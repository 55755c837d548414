// Stand-in for the game's billing wrapper around the store's in-app purchases. The store is not
// rebuilt: it is never initialized, so no price is known and nothing is bought; a test may set
// initialized or add to purchasedProducts itself.
using System.Collections.Generic;

public class Purchaser
{
    public static Purchaser instance = new Purchaser();

    public bool initialized;
    public List<string> purchasedProducts = new List<string>();

    public bool IsInitialized()
    {
        return initialized;
    }

    public string GetPriceOfProduct(string productId)
    {
        return "-";
    }

    public void BuySkin(string productId)
    {
    }

    public bool HasProductBeenPurchased(string productId)
    {
        return purchasedProducts.Contains(productId);
    }
}
