using System;
using UnityEngine;

public enum FxType
{
    None,
    Moving,
    MovingSecond,
    Hit,
    Death
}

/// <summary>
/// A stack's effects: its look for the ActionManager state it is shown in, its running fx, and the
/// animation clip it plays. A rotation clip ("60_D", "120_G"...) lasts half a second per 60 degrees
/// at speed 1.
/// </summary>
public class EffectManager : MonoBehaviour
{
    public Animation m_animation;

    public bool AccelerationTurn { get; set; }
    public float DecreasingVolume { get; set; }

    public ActionManager.ActionStates State { get; private set; }
    public FxType Fx { get; private set; }
    public string CurrentAnimation { get; private set; }

    private float m_animationTime;
    private float m_animationLength;
    private float m_animationSpeed = 1f;

    private void Update()
    {
        m_animationTime += Time.deltaTime * m_animationSpeed;
    }

    public void SetState(ActionManager.ActionStates state)
    {
        State = state;
    }

    public void PlayAnimOnce(string anim, string sound)
    {
        CurrentAnimation = anim;
        m_animationTime = 0f;
        m_animationSpeed = 1f;
        m_animationLength = int.Parse(anim.Substring(0, anim.IndexOf('_'))) / 120f;
    }

    public void PlayAnimOnce(string anim, string sound, FxType fx)
    {
        throw new NotImplementedException("gap");
    }

    public void PlayAnimOnce(string anim, string sound, FxType fx, float speed, bool restart)
    {
        throw new NotImplementedException("gap");
    }

    public void StopAnim()
    {
        m_animationLength = 0f;
    }

    public void StopMoveAndIdleEffect()
    {
        Fx = FxType.None;
    }

    public void PlayFx(FxType fx)
    {
        Fx = fx;
    }

    public void StopMovingFxs()
    {
        if (Fx == FxType.Moving || Fx == FxType.MovingSecond)
        {
            Fx = FxType.None;
        }
    }

    public bool IsAnimate()
    {
        return m_animationTime < m_animationLength;
    }

    public bool IsAnimateBesideAnticycling()
    {
        throw new NotImplementedException("gap");
    }

    public void SetCurrentAnimationSpeed(string animationName, float speed)
    {
        if (animationName == CurrentAnimation)
        {
            m_animationSpeed = speed;
        }
    }

    public void ResetToStartingPos(string animationName)
    {
        if (animationName == CurrentAnimation)
        {
            CurrentAnimation = null;
            m_animationLength = 0f;
        }
    }
}
