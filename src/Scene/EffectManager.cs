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

public class EffectManager : MonoBehaviour
{
    public Animation m_animation;

    public bool AccelerationTurn { get; set; }
    public float DecreasingVolume { get; set; }

    public void SetState(ActionManager.ActionStates state)
    {
        throw new NotImplementedException("gap");
    }

    public void PlayAnimOnce(string anim, string sound)
    {
        throw new NotImplementedException("gap");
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
        throw new NotImplementedException("gap");
    }

    public void StopMoveAndIdleEffect()
    {
        throw new NotImplementedException("gap");
    }

    public void PlayFx(FxType fx)
    {
        throw new NotImplementedException("gap");
    }

    public void StopMovingFxs()
    {
        throw new NotImplementedException("gap");
    }

    public bool IsAnimate()
    {
        throw new NotImplementedException("gap");
    }

    public bool IsAnimateBesideAnticycling()
    {
        throw new NotImplementedException("gap");
    }

    public void SetCurrentAnimationSpeed(string animationName, float speed)
    {
        throw new NotImplementedException("gap");
    }

    public void ResetToStartingPos(string animationName)
    {
        throw new NotImplementedException("gap");
    }
}
