using System;
using System.Collections.Generic;
using UnityEngine;
using GameRules;

// How an air unit flies: its height over the map, the seconds its flight lasts and the points
// sampled on each segment of its trajectory.
[Serializable]
public class AirUnitSplineParameters
{
    public float m_height = 3f;
    public float m_duration = 2f;
    public int m_samples = 8;
}

/// <summary>
/// One air unit's flight: from high over its base, over the target, low on it and away beyond it;
/// those key points are smoothed into the trajectory by BezierPath.
/// </summary>
public class AirUnitSplineAnimation
{
    public List<Vector3> BezierTrajectory { get; private set; }
    public List<Vector3> KeyPoints { get; private set; }

    public AirUnitSplineAnimation(Vector3 start, Vector3 target, AirUnitSplineParameters parameters)
    {
        Vector3 up = Vector3.up * parameters.m_height;
        KeyPoints = new List<Vector3> { start + up, (start + target) / 2 + up, target + up / 2, target + (target - start).normalized * 2 + up };
        BezierPath path = new BezierPath();
        path.Interpolate(KeyPoints);
        BezierTrajectory = new List<Vector3>();
        for (int i = 0; i < KeyPoints.Count - 1; i++)
        {
            for (int sample = 0; sample < parameters.m_samples; sample++)
            {
                BezierTrajectory.Add(path.CalculateBezierPoint(i, sample / (float)parameters.m_samples));
            }
        }
        BezierTrajectory.Add(KeyPoints[KeyPoints.Count - 1]);
    }
}

/// <summary>
/// The air phase of a combat or a bombing: each air unit picked for it (AirUnitLogic.Selected) flies
/// its trajectory over the parameters' duration (the bombing's when there is no attacker); once they
/// pass the target a ground fx ("AirStrike") stays on it until DestroyGroundFxs.
/// </summary>
public class AirUnitCombatHelper
{
    public Dictionary<string, AirUnitSplineAnimation> AirAnimations { get; private set; }

    private List<GameObject> m_groundFxs = new List<GameObject>();
    private Vector3 m_target;
    private float m_duration;
    private float m_time;

    public void Initialize(GameObject attackerStack, GameObject targetStack, AirUnitSplineParameters parameters, AirUnitSplineParameters bombingParameters)
    {
        parameters = attackerStack == null ? bombingParameters : parameters;
        ScenarioLogic logic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        m_target = targetStack.transform.position;
        m_duration = parameters.m_duration;
        AirAnimations = new Dictionary<string, AirUnitSplineAnimation>();
        foreach (AirUnitLogic air in logic.GetAndSelectAirUnitsFromList(logic.AirUnits))
        {
            AirAnimations.Add(air.AirUnitData.ExcelId, new AirUnitSplineAnimation(WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(air.AirUnitData.Base), m_target, parameters));
        }
    }

    public void Update()
    {
        m_time += Time.deltaTime;
        if (m_groundFxs.Count == 0 && m_time >= m_duration * 2 / 3)
        {
            GameObject fx = new GameObject("AirStrike");
            fx.transform.position = m_target;
            m_groundFxs.Add(fx);
        }
    }

    public bool HasMovementEnded()
    {
        return m_time >= m_duration || PersistantSceneObjectHandler.Instance.IaRequestSkip;
    }

    public void DestroyGroundFxs()
    {
        foreach (GameObject fx in m_groundFxs)
        {
            UnityEngine.Object.Destroy(fx);
        }
        m_groundFxs.Clear();
    }
}
