using System.Collections;
using pumpkin.display;

// Scene transitions; the loading screen is the persistent LoadingScreenPanel page.
public class TransitionManager
{
    public enum TransitionType
    {
        FROMGAMEAXIS,
        FROMGAMEALLIED,
        TOGAME
    }

    private static TransitionManager m_instance;

    public static TransitionManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new TransitionManager();
            }
            return m_instance;
        }
    }

    public LoadingScreen LoadingScreenInstance
    {
        get { return GUIManager.Instance.GetPage(UniSWFPageId.LoadingScreenPanel) as LoadingScreen; }
    }
}

public class LoadingScreen : GuiUniSWF
{
    // Loading progress, out of 100.
    public int Progress { get; private set; }

    public override void Load()
    {
        base.Load();
        Root.getChildByName<MovieClip>("progressBar").scaleX = 0f;
    }

    // The progress bar grows to the new progress over the given seconds.
    public void AddProgress(int amount, float time)
    {
        Progress += amount;
        var bar = Root.getChildByName<MovieClip>("progressBar");
        GUIManager.AddTween(bar, new Hashtable { { "scaleX", Progress / 100f }, { "time", time } });
    }

    // Shown over the change of scene: the leaving scene's pages are unloaded when asked, then the
    // engine loads the named scene, whose start loads its own pages.
    public void DisplayTransitionScene(string sceneName, bool unloadScene, TransitionManager.TransitionType transitionType)
    {
        Progress = 0;
        Root.getChildByName<MovieClip>("progressBar").scaleX = 0f;
        Root.visible = true;
        if (unloadScene)
        {
            GUIManager.Instance.UnloadScenePages(WBGameSceneManager.GetSceneManager() ? UIPages.InGame : UIPages.Portal);
        }
        UnityEngine.Application.LoadLevel(sceneName);
    }
}
