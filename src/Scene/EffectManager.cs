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
/// animation clip it plays with its sound. A rotation clip ("60_D", "120_G"...) lasts half a second
/// per 60 degrees at speed 1, any other clip (fire, hit, death, retreat...) CLIP_LENGTH; "Idle" is
/// the anticycling clip, which nothing waits for. A hidden stack's clip takes no time.
/// </summary>
public class EffectManager : MonoBehaviour
{
    public Animation m_animation;

    public bool AccelerationTurn { get; set; }
    public float DecreasingVolume { get; set; }

    public const float CLIP_LENGTH = 1f;
    public const string IDLE = "Idle";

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
        // graphics only: nothing to draw without the renderer
    }

    public void PlayAnimOnce(string anim, string sound)
    {
        PlayAnimOnce(anim, sound, FxType.None, 1f, true);
    }

    public void PlayAnimOnce(string anim, string sound, FxType fx)
    {
        PlayAnimOnce(anim, sound, fx, 1f, true);
    }

    public void PlayAnimOnce(string anim, string sound, FxType fx, float speed, bool restart)
    {
        int angle;
        CurrentAnimation = anim;
        m_animationTime = 0f;
        m_animationSpeed = speed;
        m_animationLength = int.TryParse(anim.Split('_')[0], out angle) ? angle / 120f : CLIP_LENGTH;
        if (fx != FxType.None)
        {
            PlayFx(fx);
        }
        if (sound != null)
        {
            Debug.Log("Effect sound: " + sound);
        }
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

    // A hidden stack's clip takes no time.
    public bool IsAnimate()
    {
        return m_animationTime < m_animationLength && gameObject.activeInHierarchy;
    }

    public bool IsAnimateBesideAnticycling()
    {
        return IsAnimate() && CurrentAnimation != IDLE;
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
