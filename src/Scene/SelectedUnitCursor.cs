using System;
using UnityEngine;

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
        throw new NotImplementedException("gap");
    }

    public void ResetAnimation()
    {
        throw new NotImplementedException("gap");
    }

    public void LaunchAnimation(SelectedCursorType type)
    {
        throw new NotImplementedException("gap");
    }

    public void StopAnimation()
    {
        throw new NotImplementedException("gap");
    }
}
