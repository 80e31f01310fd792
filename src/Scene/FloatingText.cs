using System;
using UnityEngine;
using pumpkin.events;

public class FloatingMessage
{
    public Color color;
    public string messageFirst;
    public string messageSecond;
    public bool pauseAnim;
}

public class FloatingText : MonoBehaviour
{
    public bool IsOver { get; private set; }

    public void Initialize(FloatingMessage message, Vector3 position)
    {
        throw new NotImplementedException("gap");
    }

    public void OnAnimEnd(CEvent e)
    {
        throw new NotImplementedException("gap");
    }

    public void finishAnim()
    {
        throw new NotImplementedException("gap");
    }
}
