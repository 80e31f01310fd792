using System.Collections.Generic;
using pumpkin.display;

// A clip kept in a MovieClipPool.
public class WBMovieClip : MovieClip
{
}

// A page's root clip, made from its SWF symbol.
public class WBMovieClipOptimized : MovieClip
{
    public WBMovieClipOptimized(string symbol) : base(symbol)
    {
    }

    // Drops the clip's children (its art) once it has left the stage.
    public void Unload()
    {
        removeAllChildren();
    }
}

public class WBMovieClipFactory
{
}

public interface IMovieClipPool
{
    void Initialize(int number);
    void Reset();
    WBMovieClip GetNextFreeMovieClip();
    void UnloadAll();
}

/// <summary>
/// Clips of one SWF address, handed out in order; Reset makes them all free again, and a pool
/// asked for more than it holds makes one more.
/// </summary>
public class MovieClipPool<T> : IMovieClipPool where T : WBMovieClip, new()
{
    private string m_movieClipAdress;
    private List<T> m_clips = new List<T>();
    private int m_nextFree;

    public MovieClipPool(string movieClipAdress)
    {
        m_movieClipAdress = movieClipAdress;
    }

    public void Initialize(int number)
    {
        while (m_clips.Count < number)
        {
            AddClip();
        }
        m_nextFree = 0;
    }

    public void Reset()
    {
        m_nextFree = 0;
    }

    public WBMovieClip GetNextFreeMovieClip()
    {
        if (m_nextFree == m_clips.Count)
        {
            AddClip();
        }
        return m_clips[m_nextFree++];
    }

    public void UnloadAll()
    {
        foreach (T clip in m_clips)
        {
            if (clip.parent != null)
            {
                clip.parent.removeChild(clip);
            }
        }
        m_clips.Clear();
        m_nextFree = 0;
    }

    private void AddClip()
    {
        T clip = new T();
        clip.name = m_movieClipAdress;
        m_clips.Add(clip);
    }
}
