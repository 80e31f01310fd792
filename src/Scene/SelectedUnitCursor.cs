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

    public void SetActionManagerRef(ActionManager actionManager)
    {
        // graphics only: nothing to draw without the renderer
    }

    public void ResetAnimation()
    {
        // graphics only: nothing to draw without the renderer
    }

    public void LaunchAnimation(SelectedCursorType type)
    {
        // graphics only: nothing to draw without the renderer
    }

    public void StopAnimation()
    {
        // graphics only: nothing to draw without the renderer
    }
}
