using UnityEngine;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

/// <summary>
/// A GUI page: a GameObject under a GUI camera that builds its clip from the page's SWF symbol and
/// hands the clip's root to GUIManager at its depth.
/// </summary>
public class GuiUniSWF : MonoBehaviour
{
    public UniSWFPageId m_pageId;
    public int m_depth;
    // A page shown only when asked for starts hidden.
    public bool m_startHidden;

    public WBMovieClipOptimized Root { get; private set; }

    // The button shown pressed since a down on it, released by the next stage up.
    private MovieClip m_pressedButton;

    public UniSWFPageId GetUniSWFPageId()
    {
        return m_pageId;
    }

    public virtual void Load()
    {
        Root = new WBMovieClipOptimized("swf/" + m_pageId + ".swf:" + m_pageId);
        Root.addEventListener(MouseEvent.MOUSE_DOWN, OnPress);
        Root.visible = !m_startHidden;
        // Pages under the persistent camera go to the persistent stage.
        bool persistent = transform.parent == GUIManager.Instance.m_persistentMovieClipOverlayCameraBehaviour.transform;
        GUIManager.Instance.AddDisplayObject(Root, m_depth, persistent);
    }

    // Hides the clip: a persistent page's clip stays on the persistent stage. A page queued but
    // not loaded yet has no clip.
    public virtual void Unload()
    {
        m_pressedButton = null;
        if (Root != null)
        {
            Root.visible = false;
        }
    }

    public virtual void StageUp()
    {
        if (m_pressedButton != null)
        {
            m_pressedButton.gotoAndStop("up");
            m_pressedButton = null;
        }
    }

    // The clip's named control, calling onClick when clicked.
    protected MovieClip Control(string name, System.Action<CEvent> onClick)
    {
        MovieClip control = Root.getChildByName<MovieClip>(name);
        control.addEventListener(MouseEvent.CLICK, onClick);
        return control;
    }

    protected void SetText(string name, string text)
    {
        Root.getChildByName<TextField>(name).text = text;
    }

    private void OnPress(CEvent e)
    {
        var button = e.target as MovieClip;
        if (button != null && button != Root)
        {
            button.gotoAndStop("down");
            m_pressedButton = button;
        }
    }
}
