using System.Collections.Generic;
using System.IO;

public class PurchasablePack
{
    public string ProductId;
    public NonConsumableItem Item;
}

public class PurchasableContentManager
{
    private const string UserIAPFileName = "ApplicationData.wb";
    private static PurchasableContentManager m_instance = null;
    public Dictionary<string, PurchasablePack> m_purchasablePackList = new Dictionary<string, PurchasablePack>();
    private List<string> m_userIAP = new List<string>();

    public static PurchasableContentManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new PurchasableContentManager();
            }
            return m_instance;
        }
    }

    // Products from the store: the pack list, and the packs the store holds as bought join the user's purchases.
    public void InitIAP()
    {
        // Rebuilds the pack list first, so the store is asked about every known product.
        LoadLocalIAP();
        List<string> owned = GoogleIAB.GetOwnedProducts(m_purchasablePackList.Keys);
        UnityEngine.Debug.Log("InitIAP> owned in the store: " + owned.Count + " of " + m_purchasablePackList.Count + " products");
        // When nothing is owned, the save file is left untouched.
        if (owned.Count > 0)
        {
            // Reloads the saved purchases before merging, so the file keeps them and does not hold
            // only the store's list.
            GetUserIAP();
            foreach (string productId in owned)
            {
                if (!m_userIAP.Contains(productId))
                {
                    m_userIAP.Add(productId);
                }
            }
            SaveUserIAP();
        }
    }

    public void LoadLocalIAP()
    {
        m_purchasablePackList.Clear();
        foreach (KeyValuePair<string, string> battle in IAPList.BattleIdProductIdMap)
        {
            // Keyed by product id, so battles that share a product id keep only the last.
            m_purchasablePackList[battle.Value] = new PurchasablePack { ProductId = battle.Value, Item = new IAP_BattleItem(battle.Value, battle.Key) };
        }
    }

    // The user's purchases (product ids, one a line) from the save file; none when it is missing.
    public List<string> GetUserIAP()
    {
        string path = FileManager.Instance.GetSingleplayerSavePath() + UserIAPFileName;
        // Replaces the in-memory list, so ids added by UnlockContent and not yet saved are
        // dropped.
        m_userIAP = new List<string>();
        if (File.Exists(path))
        {
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim() != string.Empty)
                {
                    m_userIAP.Add(line.Trim());
                }
            }
        }
        // A copy, so callers cannot change the held list.
        return new List<string>(m_userIAP);
    }

    public void SaveUserIAP()
    {
        string directory = FileManager.Instance.GetSingleplayerSavePath();
        if (!FileManager.Instance.CheckDirectory(directory))
        {
            FileManager.Instance.CreateDirectory(directory);
        }
        // The folder string ends with a separator. Any existing file is overwritten.
        File.WriteAllLines(directory + UserIAPFileName, m_userIAP.ToArray());
    }

    /// <summary>
    /// Records the purchase in memory only; it is kept only once SaveUserIAP runs.
    /// </summary>
    public void UnlockContent(PurchasablePack pack)
    {
        pack.Item.UnlockContent();
        if (!m_userIAP.Contains(pack.ProductId))
        {
            m_userIAP.Add(pack.ProductId);
        }
    }
}
