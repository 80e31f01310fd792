using UnityEngine;
using System.Collections.Generic;

public class AndroidPurchaseSystem
{
    private static AndroidPurchaseSystem instance;
    public List<string> purchasedPIDs = new List<string>(); 

    public static AndroidPurchaseSystem Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new AndroidPurchaseSystem();
            }
            return instance;
        }
    }

    public void InitializeIAPSystem()
    {
        string publicKey = "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";
        GoogleIAB.init(publicKey);
    }

    public void GetAllInfosFromGoogle()
    {
        PurchasableContentManager.Instance.InitIAP();
    }

    public void GetAllLocalPurchasableContent()
    {
        PurchasableContentManager.Instance.LoadLocalIAP();
    }

    public void GetPurchasedContentFromFile()
    {
        string savePath = FileManager.Instance.GetSingleplayerSavePath() + "ApplicationData.wb"; 
        if (System.IO.File.Exists(savePath))
        {
            this.purchasedPIDs = PurchasableContentManager.Instance.GetUserIAP(); 
        }
    }

    public void UnlockPurchasedContent()
    {
        if (purchasedPIDs.Count > 0)
        {

            List<string> itemList = new List<string>();
            foreach (string item in this.purchasedPIDs)
            {
                    itemList.Add(item);
            }

            LockableContentManager.Instance.AddUnlockedContent(this.purchasedPIDs);   
            foreach (string purchase in purchasedPIDs)
            {
                try
                {
                    PurchasableContentManager.Instance.UnlockContent(PurchasableContentManager.Instance.m_purchasablePackList[purchase]);
                }
                catch (System.Exception)
                {
                }
            }
            AndroidPurchaseSystem.Instance.RefreshBuyAndPlayButtons(); 
            AndroidPurchaseSystem.Instance.SavePurchasesToFile();
        }
    }

    public void RefreshBuyAndPlayButtons()
    {
        try
        {
            ScenarioChoicePanel page = GUIManager.Instance.GetPage<ScenarioChoicePanel>(UniSWFPageId.ScenarioChoicePanel);
            if (page)
            {
                page.RefreshPlayAndBuyButton();
            }
        }
        catch (System.Exception)
        {
        }
    }

    public void InitializeAllScenarios()
    {
        LockableContentManager.Instance.InitLockableContent();
    }

    public void SavePurchasesToFile()
    {
        PurchasableContentManager.Instance.SaveUserIAP();
    }

}
