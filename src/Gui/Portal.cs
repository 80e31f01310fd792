using System.Collections;
using UnityEngine;

// Root of the portal scene; it carries the ParametersDataLoader the portal sound is set up with.
public class Portal : MonoBehaviour
{
    private void Awake()
    {
        gameObject.AddComponent<ParametersDataLoader>();
    }

    // The store starts: billing, the scenarios and packs, the store's and the save file's purchases, which
    // are unlocked. The portal texts are loaded, and the portal pages queued once the pages already queued (the
    // persistent set when the manager has just been made) have loaded.
    // Coming back from a battle, the page it asks for (pageToLoadOnPortal) is then the one open.
    public IEnumerator Start()
    {
        AndroidPurchaseSystem store = AndroidPurchaseSystem.Instance;
        store.InitializeIAPSystem();
        store.InitializeAllScenarios();
        store.GetAllLocalPurchasableContent();
        store.GetAllInfosFromGoogle();
        store.GetPurchasedContentFromFile();
        store.UnlockPurchasedContent();
        while (!GUIManager.Instance.ScenePagesLoaded)
        {
            yield return null;
        }
        LocalstringManager.Instance.initPortal();
        GUIManager.Instance.LoadScenePages(UIPages.Portal, string.Empty);
        UniSWFPageId page = PersistantSceneObjectHandler.Instance.pageToLoadOnPortal;
        while (!GUIManager.Instance.ScenePagesLoaded && page != UniSWFPageId.LoadingScreenPanel)
        {
            yield return null;
        }
        for (UniSWFPageId id = UniSWFPageId.BattleChoicePanel; id <= UniSWFPageId.CodeActivationPanel && page != UniSWFPageId.LoadingScreenPanel; id++)
        {
            GUIManager.Instance.GetPage(id).Root.visible = id == page || id == UniSWFPageId.HeadBarPanel;
        }
    }
}
