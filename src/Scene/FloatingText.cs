using UnityEngine;
using pumpkin.events;

public class FloatingMessage
{
    public Color color;
    public string messageFirst;
    public string messageSecond;
    public bool pauseAnim;
}

/// <summary>
/// A message floating over the map (prefab Prefabs/FloatingText) for DURATION seconds; a paused
/// message stops halfway until it is finished or ended. Its end frees its position in the
/// FloatingTextManager.
/// </summary>
public class FloatingText : MonoBehaviour
{
    public const float DURATION = 1.5f;

    public bool IsOver { get; private set; }
    public FloatingMessage Message { get; private set; }

    private float m_time;
    private Vector3 m_position;

    public void Initialize(FloatingMessage message, Vector3 position)
    {
        Message = message;
        m_position = position;
        transform.position = position;
        m_time = 0f;
        IsOver = false;
    }

    private void Update()
    {
        if (!IsOver && !(Message.pauseAnim && m_time >= DURATION / 2))
        {
            m_time += Time.deltaTime;
            if (m_time >= DURATION)
            {
                OnAnimEnd(null);
            }
        }
    }

    public void OnAnimEnd(CEvent e)
    {
        if (!IsOver)
        {
            IsOver = true;
            WBGameSceneManager.GetSceneManager().m_floatingText.SetAnimIsOver(m_position);
        }
    }

    public void finishAnim()
    {
        Message.pauseAnim = false;
    }
}
