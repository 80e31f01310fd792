using System;
using System.Collections.Generic;
using UnityEngine;
using GameRules;

/// <summary>
/// The stacks on the map: one UnitStack object (Prefabs/UnitStack) per StackLogic.
/// </summary>
public class UnitManager
{
    public enum CombatFeedback
    {
        Destroy,
        Hit
    }

    public Dictionary<StackLogic, GameObject> m_unitStacks = new Dictionary<StackLogic, GameObject>();

    public Dictionary<StackLogic, GameObject> UnitStacks
    {
        get { return m_unitStacks; }
    }

    public List<string> MovingUnits { get; private set; }
    public LastPursuitActionMoveType LastPursuitActionMove { get; private set; }

    public UnitManager(List<StackLogic> stacks)
    {
        MovingUnits = new List<string>();
        foreach (StackLogic stack in stacks)
        {
            AddNewStack(stack);
        }
    }

    public void RefreshVisibilityInformation(bool animate)
    {
        foreach (GameObject stack in m_unitStacks.Values)
        {
            stack.GetComponent<UnitStack>().UpdateVisibility(true, animate);
        }
    }

    public void RefreshAvailibility()
    {
        foreach (GameObject stack in m_unitStacks.Values)
        {
            stack.GetComponent<UnitStack>().StackHud.GetComponent<StackHud>().UpdateInformations(30, false, true);
        }
    }

    /// <summary>
    /// Builds the graphic of each rules stack that has none yet.
    /// </summary>
    public void DisplayNewStacks()
    {
        foreach (StackLogic stack in WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().Stacks)
        {
            if (!m_unitStacks.ContainsKey(stack))
            {
                AddNewStack(stack);
            }
        }
    }

    /// <summary>
    /// The stacks holding at least one of the units.
    /// </summary>
    public List<StackLogic> GetAssociatedLogicStacks(List<string> actors)
    {
        List<StackLogic> stacks = new List<StackLogic>();
        foreach (StackLogic stack in m_unitStacks.Keys)
        {
            if (stack.Units.Exists(unit => actors.Contains(unit.ExcelId)))
            {
                stacks.Add(stack);
            }
        }
        return stacks;
    }

    public List<UnitData> GetAssociatedUnitData(List<string> actors)
    {
        List<UnitData> units = new List<UnitData>();
        foreach (StackLogic stack in m_unitStacks.Keys)
        {
            units.AddRange(stack.Units.FindAll(unit => actors.Contains(unit.ExcelId)));
        }
        return units;
    }

    public UnitStack ReinforceLogicUnits(ReinforcementAction action)
    {
        throw new NotImplementedException("gap");
    }

    public void PlayerReinforceLogicUnits(MapCoordinate coordinate, List<string> unitIds)
    {
        throw new NotImplementedException("gap");
    }

    public void DestroyOrUpdateStacksFromDictionary(List<StackLogic> stacks)
    {
        throw new NotImplementedException("gap");
    }

    public void DestroyOrUpdateStacksFromDictionary(List<StackLogic> stacks, bool animate)
    {
        throw new NotImplementedException("gap");
    }

    public void RemoveStack(UnitStack stack)
    {
        m_unitStacks.Remove(stack.LogicStack);
        stack.Destroy();
    }

    public UnitStack AddNewStack(StackLogic stack)
    {
        GameObject stackObject = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UnitStack")) as GameObject;
        stackObject.name = "Stack_" + stack.Units[0].ExcelId;
        UnitStack unitStack = stackObject.GetComponent<UnitStack>();
        unitStack.LogicStack = stack;
        m_unitStacks[stack] = stackObject;
        unitStack.UpdateUnitStack(false);
        unitStack.UpdateVisibility(true, false);
        return unitStack;
    }

    public string GetCombatAnimName(int deathType, int attackerShootType, CombatFeedback feedback, EffectManager effectManager)
    {
        throw new NotImplementedException("gap");
    }

    public string GetCombatSoundName(int deathType, int attackerShootType, CombatFeedback feedback)
    {
        throw new NotImplementedException("gap");
    }

    public void DisplayFlagRetreat(Vector3 position)
    {
        throw new NotImplementedException("gap");
    }

    public void HideFlagRetreat()
    {
        throw new NotImplementedException("gap");
    }
}
