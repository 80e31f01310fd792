using System;
using UnityEngine;
using GameRules;

public enum VisibilityModes
{
    Simple
}

public class UnitStack : MonoBehaviour
{
    public GameObject m_graphicStack;
    public GameObject StackHud;

    public StackLogic LogicStack { get; set; }

    public void UpdateVisibility(bool visible, bool animate)
    {
        throw new NotImplementedException("gap");
    }

    public void UpdateUnitStack(bool animate)
    {
        throw new NotImplementedException("gap");
    }

    public void StopMoveAndIdleEffect()
    {
        throw new NotImplementedException("gap");
    }

    public void Destroy()
    {
        throw new NotImplementedException("gap");
    }
}

public class StackGraphic : MonoBehaviour
{
    public bool m_graphicStackVisible;
    public GameObject m_visualStack;
    public GameObject m_effect;
}

public class StackHud : MonoBehaviour
{
    public void UpdateVisibility(StackVisibility visibility, int fps, bool animate)
    {
        throw new NotImplementedException("gap");
    }

    public void UpdateInformations(int fps, bool animate, bool refresh)
    {
        throw new NotImplementedException("gap");
    }
}
