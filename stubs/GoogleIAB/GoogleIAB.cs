// Stand-in for the Google Play billing plug-in (GoogleIAB). It answers unpaid: no product is owned
// unless a test records a purchase with RecordTestPurchase. No key is checked or needed.
using System.Collections.Generic;
using System.Linq;

public static class GoogleIAB
{
    static readonly List<string> s_purchases = new List<string>();

    // Starts a billing session with an empty store.
    public static void init(string publicKey)
    {
        s_purchases.Clear();
        UnityEngine.Debug.Log("GoogleIAB stand-in: billing started");
    }

    // The products among productIds that the store holds as bought.
    public static List<string> GetOwnedProducts(IEnumerable<string> productIds)
    {
        return productIds.Where(s_purchases.Contains).ToList();
    }

    // Tests only: records a purchase of productId in the store.
    public static void RecordTestPurchase(string productId)
    {
        s_purchases.Add(productId);
    }
}
