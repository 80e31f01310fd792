using System;
using System.Collections;
using pumpkin.display;

// Scene transitions; the loading screen is the persistent LoadingScreenPanel page.
public class TransitionManager
{
    public enum TransitionType
    {
        FROMGAMEAXIS,
        FROMGAMEALLIED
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

    public void DisplayTransitionScene(string sceneName, bool unloadScene, TransitionManager.TransitionType transitionType)
    {
        throw new NotImplementedException("gap");
    }
}
