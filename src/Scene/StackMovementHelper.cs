using System;
using System.Collections.Generic;
using UnityEngine;
using GameRules;

[Serializable]
public class MovementHeightAnimationData
{
}

/// <summary>
/// Moves a stack along a path: the move is applied to the rules at once (the player's move as a new
/// MoveAction, recorded for the impulsion), then the stack's graphic goes hex by hex over time. At
/// the end the stack is left to rotate from its orientation to the facing of its last step.
/// </summary>
public class StackMovementHelper
{
    public const float STEP_DURATION = 0.4f;

    public EffectManager m_currentEffectManager;
    public UnitStack m_unitStack;

    public StackLogic StackLogic { get; private set; }
    public List<HexagonLogic> HexMovementPath { get; private set; }

    private float m_step;
    private float m_speed;
    private int m_hexIndex;
    private bool m_switched;

    public bool Initialize(UnitStack unitStack, List<HexagonLogic> movementPath, List<HexagonLogic> displayPath, MapOrientation previousOrientation, MovementHeightAnimationData heightData, bool fast)
    {
        return Initialize(unitStack, movementPath, displayPath, previousOrientation, heightData, fast, 0, true, null);
    }

    public bool Initialize(UnitStack unitStack, List<HexagonLogic> movementPath, List<HexagonLogic> displayPath, MapOrientation previousOrientation, MovementHeightAnimationData heightData, bool fast, int option1, bool playSound)
    {
        return Initialize(unitStack, movementPath, displayPath, previousOrientation, heightData, fast, option1, playSound, null);
    }

    /// <summary>
    /// False when the path has no step to animate.
    /// </summary>
    public bool Initialize(UnitStack unitStack, List<HexagonLogic> movementPath, List<HexagonLogic> displayPath, MapOrientation previousOrientation, MovementHeightAnimationData heightData, bool fast, int option1, bool playSound, MoveAction action)
    {
        HexMovementPath = movementPath;
        m_unitStack = unitStack;
        StackLogic = unitStack.LogicStack;
        m_speed = fast ? 4f : 1f;
        m_currentEffectManager = EffectOf(unitStack);
        if (movementPath.Count < 2)
        {
            return false;
        }
        throw new NotImplementedException("gap");
    }

    private static EffectManager EffectOf(UnitStack unitStack)
    {
        return unitStack.m_graphicStack.GetComponent<StackGraphic>().m_effect.GetComponent<EffectManager>();
    }

    public void SkipAnimation(int speed)
    {
        m_speed = speed;
    }

    public void UpdateMovement(bool updateCamera)
    {
        m_switched = false;
        if (HasMovementEnded())
        {
            return;
        }
        m_step += Time.deltaTime * m_speed / STEP_DURATION;
        if (m_step >= 1f)
        {
            m_step = 0f;
            m_hexIndex++;
            m_switched = true;
        }
        MapManager map = WBGameSceneManager.GetSceneManager().m_mapManager;
        Vector3 from = map.GetWorldPositionFromGridCoordinates(GetCurrentCoordinate());
        m_unitStack.transform.position = Vector3.Lerp(from, map.GetWorldPositionFromGridCoordinates(GetNextCoordinate(1)), m_step);
        if (HasMovementEnded())
        {
            m_currentEffectManager.StopMovingFxs();
        }
    }

    public bool HasSwitchedCoordinate()
    {
        return m_switched;
    }

    public MapCoordinate GetCurrentCoordinate()
    {
        return HexMovementPath[m_hexIndex].m_gridCoordinates;
    }

    public MapCoordinate GetNextCoordinate(int hexesAhead)
    {
        return HexMovementPath[Math.Min(m_hexIndex + hexesAhead, HexMovementPath.Count - 1)].m_gridCoordinates;
    }

    public bool HasMovementEnded()
    {
        return m_hexIndex >= HexMovementPath.Count - 1;
    }

    public Dictionary<UnitStack, MapOrientation> GetUnitOriginToRotate()
    {
        Dictionary<UnitStack, MapOrientation> rotations = new Dictionary<UnitStack, MapOrientation>();
        rotations.Add(m_unitStack, StackLogic.GetOrientation());
        return rotations;
    }

    public Dictionary<UnitStack, MapOrientation> GetUnitToRotate()
    {
        int last = HexMovementPath.Count - 1;
        Dictionary<UnitStack, MapOrientation> rotations = new Dictionary<UnitStack, MapOrientation>();
        rotations.Add(m_unitStack, HexMovementPath[last - 1].GetOrientationByHexagonFacing(HexMovementPath[last].m_gridCoordinates));
        return rotations;
    }
}
