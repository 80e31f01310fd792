using System;
using System.Collections.Generic;
using UnityEngine;
using GameRules;

[Serializable]
public class MovementHeightAnimationData
{
    // Seconds a stack takes from one hex to the next (at speed 1).
    public float m_stepDuration = 0.4f;
}

/// <summary>
/// Moves a stack along a path: the move is applied to the rules at once (the player's move as a new
/// MoveAction, recorded for the impulsion), then the stack's graphic goes hex by hex over time. At
/// the end the stack is left to rotate from its orientation to the facing of its last step.
/// A pursuit (option 1, no action) of a whole stack is played by the rules when its combat ends
/// (UnitManager.LastPursuitActionMove): only its graphic goes now.
/// </summary>
public class StackMovementHelper
{
    public EffectManager m_currentEffectManager;
    public UnitStack m_unitStack;

    public StackLogic StackLogic { get; private set; }
    public List<HexagonLogic> HexMovementPath { get; private set; }

    private float m_step;
    private float m_speed;
    private int m_hexIndex;
    private bool m_switched;
    private float m_stepDuration;
    // The player's own move (not an AI or replayed one): what the stack sees on its way is revealed.
    private bool m_ownMove;

    public bool Initialize(UnitStack unitStack, List<HexagonLogic> movementPath, List<HexagonLogic> displayPath, MapOrientation previousOrientation, MovementHeightAnimationData heightData, bool fast)
    {
        return Initialize(unitStack, movementPath, displayPath, previousOrientation, heightData, fast, 0, true, null);
    }

    public bool Initialize(UnitStack unitStack, List<HexagonLogic> movementPath, List<HexagonLogic> displayPath, MapOrientation previousOrientation, MovementHeightAnimationData heightData, bool fast, int option1, bool playSound)
    {
        return Initialize(unitStack, movementPath, displayPath, previousOrientation, heightData, fast, option1, playSound, null);
    }

    /// <summary>
    /// False when the path has no step to animate. The stack handed back (m_unitStack, StackLogic) is
    /// the one the moved units form at the end: the same one, a new one split from it, or the stack
    /// they join; an emptied stack leaves the map.
    /// </summary>
    public bool Initialize(UnitStack unitStack, List<HexagonLogic> movementPath, List<HexagonLogic> displayPath, MapOrientation previousOrientation, MovementHeightAnimationData heightData, bool fast, int option1, bool playSound, MoveAction action)
    {
        HexMovementPath = movementPath;
        m_unitStack = unitStack;
        StackLogic = unitStack.LogicStack;
        m_speed = fast ? 4f : 1f;
        m_stepDuration = heightData.m_stepDuration;
        m_currentEffectManager = EffectOf(unitStack);
        if (movementPath.Count < 2)
        {
            return false;
        }
        ScenarioManager scenarioManager = WBGameSceneManager.GetSceneManager().m_scenarioManager;
        string firstUnit = StackLogic.SelectedUnits[0].ExcelId;
        m_ownMove = action == null;
        if (m_ownMove && option1 == 1 && StackLogic.SelectedUnits.Count == StackLogic.Units.Count)
        {
            PursuitMoveAction pursuit = new PursuitMoveAction(StackLogic.SelectedUnits.ConvertAll(unit => unit.ExcelId), movementPath[movementPath.Count - 1].m_gridCoordinates);
            scenarioManager.AddMultiAction(pursuit);
            scenarioManager.m_unitManager.LastPursuitActionMove = pursuit;
            m_currentEffectManager.PlayFx(FxType.Moving);
            return true;
        }
        if (m_ownMove)
        {
            action = new MoveAction(StackLogic.SelectedUnits.ConvertAll(unit => unit.ExcelId), movementPath[movementPath.Count - 1].m_gridCoordinates, option1);
        }
        if (!action.ExecuteAction(scenarioManager.GetScenarioLogic()))
        {
            m_hexIndex = movementPath.Count - 1;
            return false;
        }
        if (m_ownMove)
        {
            // Only a move the rules took is sent and replayed.
            scenarioManager.AddMultiAction(action);
        }
        StackLogic = scenarioManager.GetScenarioLogic().GetStackFromUnitsList(firstUnit);
        UnitManager unitManager = scenarioManager.m_unitManager;
        if (!scenarioManager.GetScenarioLogic().Stacks.Contains(unitStack.LogicStack))
        {
            unitManager.RemoveStack(unitStack);
        }
        else if (unitStack.LogicStack != StackLogic)
        {
            unitStack.UpdateUnitStack(true);
        }
        m_unitStack = unitManager.UnitStacks.ContainsKey(StackLogic) ? unitManager.UnitStacks[StackLogic].GetComponent<UnitStack>() : unitManager.AddNewStack(StackLogic);
        m_unitStack.transform.position = WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(movementPath[0].m_gridCoordinates);
        m_currentEffectManager = EffectOf(m_unitStack);
        m_currentEffectManager.PlayFx(FxType.Moving);
        return true;
    }

    internal static EffectManager EffectOf(UnitStack unitStack)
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
        m_step += Time.deltaTime * m_speed / m_stepDuration;
        if (m_step >= 1f)
        {
            m_step = 0f;
            m_hexIndex++;
            m_switched = true;
            if (m_ownMove)
            {
                WBGameSceneManager.GetSceneManager().m_fogOfWar.ComputeMovementTerritoryHexagonsVisibility(StackLogic, GetCurrentCoordinate());
                WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ComputeUnitImpulsionVisibility(StackLogic, GetCurrentCoordinate());
                WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.RefreshVisibilityInformation(false);
            }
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
