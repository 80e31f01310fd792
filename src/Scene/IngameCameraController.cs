using System;
using UnityEngine;

/// <summary>
/// The battle camera, on Camera.main, looking down on the map. Its zoom profile goes from 0 (near)
/// to 1 (the whole map). Translations and zooms reach their targets over the given durations; the
/// player drags and zooms it unless a restriction holds it, and while the force points are active it
/// stays over the map. The 2D/3D choice is kept in the player preferences.
/// </summary>
public class IngameCameraController : MonoBehaviour
{
    public const string CAMERA_3D_PREF = "com.warsandbattles.Camera3D";
    public float m_nearSize = 3f;
    public float m_farSize = 12f;
    public float m_introDuration = 1f;
    public float m_journalTransitionDuration = 1f;
    public float m_ingameZoom = 0.6f;
    public float m_journalZoom = 1f;

    public GameObject m_objectivesDetailRoot;

    public event Action OnCamera2D;
    public event Action OnCamera3D;

    public float CurrentProfileLerp { get; private set; }

    public bool IsTransitionOver
    {
        get { return m_translationTime >= m_translationDuration && m_zoomTime >= m_zoomDuration; }
    }

    private Vector3 m_mapMin;
    private Vector3 m_mapMax;
    private bool m_restrictCombat;
    private bool m_restrictOpponentTurn;
    private bool m_forcePointsActive = true;
    private GameObject m_followed;
    private float m_followDuration;
    private Vector3 m_translationStart;
    private Vector3 m_translationTarget;
    private float m_translationTime;
    private float m_translationDuration;
    private float m_zoomStart;
    private float m_zoomTarget;
    private float m_zoomTime;
    private float m_zoomDuration;

    private void Awake()
    {
        m_objectivesDetailRoot = new GameObject("ObjectivesDetailRoot");
    }

    /// <summary>
    /// Frames the map from far away, then closes in to it.
    /// </summary>
    public void StartIntro(MapManager mapManager)
    {
        m_mapMin = new Vector3(float.MaxValue, 0f, float.MaxValue);
        m_mapMax = new Vector3(float.MinValue, 0f, float.MinValue);
        foreach (Hexagon hexagon in mapManager.Hexagons)
        {
            Vector3 p = hexagon.transform.position;
            m_mapMin = new Vector3(Math.Min(m_mapMin.x, p.x), 0f, Math.Min(m_mapMin.z, p.z));
            m_mapMax = new Vector3(Mathf.Max(m_mapMax.x, p.x), 0f, Mathf.Max(m_mapMax.z, p.z));
        }
        transform.position = MapCenter();
        CurrentProfileLerp = 2f;
        SetZoomTarget(m_journalZoom, m_introDuration);
    }

    private Vector3 MapCenter()
    {
        return new Vector3((m_mapMin.x + m_mapMax.x) / 2, transform.position.y, (m_mapMin.z + m_mapMax.z) / 2);
    }

    public bool IsOn2DCamera()
    {
        return PlayerPrefs.GetInt(CAMERA_3D_PREF, 1) == 0;
    }

    /// <summary>
    /// The 2D/3D switch.
    /// </summary>
    public void SwitchCamera()
    {
        PlayerPrefs.SetInt(CAMERA_3D_PREF, IsOn2DCamera() ? 1 : 0);
        Action handler = IsOn2DCamera() ? OnCamera2D : OnCamera3D;
        if (handler != null)
        {
            handler();
        }
    }

    /// <summary>
    /// Moves so that target shows at screenAnchor (fractions of the screen).
    /// </summary>
    public void SetTranslationTargetPos(Vector3 target, Vector2 screenAnchor, float duration)
    {
        m_followed = null;
        float height = 2 * GetComponent<Camera>().orthographicSize;
        float width = height * Screen.width / Screen.height;
        MoveTo(new Vector3(target.x - (screenAnchor.x - 0.5f) * width, transform.position.y, target.z - (screenAnchor.y - 0.5f) * height), duration);
    }

    private void MoveTo(Vector3 target, float duration)
    {
        m_translationStart = transform.position;
        m_translationTarget = target;
        m_translationTime = 0f;
        m_translationDuration = duration;
    }

    public void SetTranslationTargetPosFollow(GameObject target, float duration)
    {
        m_followed = target;
        m_followDuration = duration;
    }

    public void StopFollow()
    {
        m_followed = null;
    }

    public void SetZoomTarget(float zoom, float duration)
    {
        m_zoomStart = CurrentProfileLerp;
        m_zoomTarget = zoom;
        m_zoomTime = 0f;
        m_zoomDuration = duration;
    }

    public void RestrictCameraCombat(bool restrict)
    {
        m_restrictCombat = restrict;
    }

    public void RestrictCameraOpponentTurn(bool restrict)
    {
        m_restrictOpponentTurn = restrict;
    }

    public void SetAllForcePointActive(bool active)
    {
        m_forcePointsActive = active;
    }

    public void SetIngameCameraPositionInstant()
    {
        m_followed = null;
        transform.position = MapCenter();
        CurrentProfileLerp = m_ingameZoom;
        m_translationDuration = m_zoomDuration = 0f;
        LateUpdate();
    }

    /// <summary>
    /// From the intro to the journal: the whole map, centred.
    /// </summary>
    public void StartIntroToJournalTransition()
    {
        MoveTo(MapCenter(), m_journalTransitionDuration);
        SetZoomTarget(m_journalZoom, m_journalTransitionDuration);
    }

    private void LateUpdate()
    {
        InputManager input = InputManagerUnity.Instance.InputManager;
        float unitsPerPixel = 2 * GetComponent<Camera>().orthographicSize / Screen.height;
        if (m_followed)
        {
            Vector3 target = new Vector3(m_followed.transform.position.x, transform.position.y, m_followed.transform.position.z);
            transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime / Mathf.Max(m_followDuration, Time.deltaTime));
        }
        else if (m_translationTime < m_translationDuration)
        {
            m_translationTime += Time.deltaTime;
            transform.position = Vector3.Lerp(m_translationStart, m_translationTarget, m_translationTime / m_translationDuration);
        }
        else if (!m_restrictCombat && !m_restrictOpponentTurn && input.IsDragging)
        {
            transform.position = transform.position - new Vector3(input.DeltaPos.x, 0f, input.DeltaPos.y) * unitsPerPixel;
        }
        if (m_zoomTime < m_zoomDuration)
        {
            m_zoomTime += Time.deltaTime;
            CurrentProfileLerp = m_zoomStart + (m_zoomTarget - m_zoomStart) * Mathf.Clamp01(m_zoomTime / m_zoomDuration);
        }
        else if (!m_restrictCombat && !m_restrictOpponentTurn && input.IsZooming)
        {
            CurrentProfileLerp = Mathf.Clamp01(CurrentProfileLerp - input.ZoomSpeed * Time.deltaTime);
        }
        if (m_forcePointsActive)
        {
            transform.position = new Vector3(Mathf.Clamp(transform.position.x, m_mapMin.x, m_mapMax.x), transform.position.y, Mathf.Clamp(transform.position.z, m_mapMin.z, m_mapMax.z));
        }
        GetComponent<Camera>().orthographicSize = m_nearSize + (m_farSize - m_nearSize) * CurrentProfileLerp;
    }
}
