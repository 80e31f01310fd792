using UnityEngine;

/// <summary>
/// The selection cursor's animation: the player's or an enemy's, active or not.
/// </summary>
public class SelectedUnitCursor : MonoBehaviour
{
    public enum SelectedCursorType
    {
        player_act,
        player_desact,
        enemy_act,
        enemy_desact
    }

    public ActionManager ActionManager { get; private set; }
    public bool IsPlaying { get; private set; }
    public SelectedCursorType Animation { get; private set; }

    public void SetActionManagerRef(ActionManager actionManager)
    {
        ActionManager = actionManager;
    }

    public void ResetAnimation()
    {
        IsPlaying = false;
    }

    public void LaunchAnimation(SelectedCursorType type)
    {
        Animation = type;
        IsPlaying = true;
    }

    public void StopAnimation()
    {
        IsPlaying = false;
    }
}
