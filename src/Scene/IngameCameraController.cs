using System;
using UnityEngine;

public class IngameCameraController : MonoBehaviour
{
    public GameObject m_objectivesDetailRoot;

    public event Action OnCamera2D;
    public event Action OnCamera3D;

    public float CurrentProfileLerp { get; private set; }

    public bool IsOn2DCamera()
    {
        throw new NotImplementedException("gap");
    }

    public void SetTranslationTargetPos(Vector3 target, Vector2 screenAnchor, float duration)
    {
        throw new NotImplementedException("gap");
    }

    public void SetTranslationTargetPosFollow(GameObject target, float duration)
    {
        throw new NotImplementedException("gap");
    }

    public void StopFollow()
    {
        throw new NotImplementedException("gap");
    }

    public void SetZoomTarget(float zoom, float duration)
    {
        throw new NotImplementedException("gap");
    }

    public void RestrictCameraCombat(bool restrict)
    {
        throw new NotImplementedException("gap");
    }

    public void RestrictCameraOpponentTurn(bool restrict)
    {
        throw new NotImplementedException("gap");
    }

    public void SetAllForcePointActive(bool active)
    {
        throw new NotImplementedException("gap");
    }

    public void SetIngameCameraPositionInstant()
    {
        throw new NotImplementedException("gap");
    }

    public void StartIntroToJournalTransition()
    {
        throw new NotImplementedException("gap");
    }
}
