using UnityEngine;
using pumpkin.display;

// A clip that shows pictures loaded from Resources as its children.
public class ImgContainer
{
    public WBMovieClipOptimized Root { get; private set; }

    public ImgContainer(WBMovieClipOptimized root)
    {
        Root = root;
    }

    public void AddImage(string path, string name)
    {
        // The picture is named by the path it was loaded from.
        Texture texture = (Texture)Resources.Load(path + name);
        Root.addChild(new Sprite { name = texture.name });
    }
}

/// <summary>
/// Art made for several screen ratios: a file name gets the suffix of the ratio nearest the
/// screen's (none for 4:3).
/// </summary>
public class ScreenRatioChecker
{
    private static ScreenRatioChecker m_instance;

    private static readonly float[] m_ratios = { 4f / 3f, 16f / 10f, 16f / 9f };
    private static readonly string[] m_suffixes = { "", "_16_10", "_16_9" };

    public static ScreenRatioChecker Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new ScreenRatioChecker();
            }
            return m_instance;
        }
    }

    public string GetDynamicAssetName(string fileName)
    {
        float ratio = (float)Screen.width / Screen.height;
        int nearest = 0;
        for (int i = 1; i < m_ratios.Length; i++)
        {
            if (Mathf.Abs(m_ratios[i] - ratio) < Mathf.Abs(m_ratios[nearest] - ratio))
            {
                nearest = i;
            }
        }
        return fileName + m_suffixes[nearest];
    }
}
