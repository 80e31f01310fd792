using System.Collections.Generic;
using UnityEngine;
using GameRules;

/// <summary>
/// The stacks on the map: one UnitStack object (Prefabs/UnitStack) per StackLogic; the flag over a
/// stack that surrenders; the pursuit move the rules play when its combat ends.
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
    public PursuitMoveAction LastPursuitActionMove { get; set; }

    private GameObject m_flagRetreat;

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
    /// The stacks holding at least one of the units, in the order of the units (the first actor's
    /// stack first: an attack's main attacker).
    /// </summary>
    public List<StackLogic> GetAssociatedLogicStacks(List<string> actors)
    {
        List<StackLogic> stacks = new List<StackLogic>();
        foreach (string actor in actors)
        {
            foreach (StackLogic stack in m_unitStacks.Keys)
            {
                if (!stacks.Contains(stack) && stack.Units.Exists(unit => unit.ExcelId == actor))
                {
                    stacks.Add(stack);
                }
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

    /// <summary>
    /// Plays the reinforcement in the rules; the stack on its hex (new, or joined) is shown there.
    /// </summary>
    public UnitStack ReinforceLogicUnits(ReinforcementAction action)
    {
        ScenarioLogic logic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        action.ExecuteAction(logic);
        StackLogic stack = logic.LogicMap.GetHexagonByGridCoord(action.TargetCoordinates).StackLogic;
        if (!m_unitStacks.ContainsKey(stack))
        {
            return AddNewStack(stack);
        }
        UnitStack unitStack = m_unitStacks[stack].GetComponent<UnitStack>();
        unitStack.UpdateUnitStack(true);
        return unitStack;
    }

    // The player's reinforcement, recorded for the impulsion.
    public void PlayerReinforceLogicUnits(MapCoordinate coordinate, List<string> unitIds)
    {
        ReinforcementAction action = new ReinforcementAction(coordinate, unitIds);
        WBGameSceneManager.GetSceneManager().m_scenarioManager.AddMultiAction(action);
        ReinforceLogicUnits(action);
    }

    public void DestroyOrUpdateStacksFromDictionary(List<StackLogic> stacks)
    {
        DestroyOrUpdateStacksFromDictionary(stacks, false);
    }

    /// <summary>
    /// After a combat (the retreats and the pursuit have placed the graphics): the stacks off the
    /// rules lose their graphic (if they still have one), the others show what is now known of them,
    /// getting a graphic when they have none.
    /// </summary>
    public void DestroyOrUpdateStacksFromDictionary(List<StackLogic> stacks, bool animate)
    {
        List<StackLogic> inRules = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().Stacks;
        foreach (StackLogic stack in stacks)
        {
            if (m_unitStacks.ContainsKey(stack) && !inRules.Contains(stack))
            {
                RemoveStack(m_unitStacks[stack].GetComponent<UnitStack>());
            }
            else if (m_unitStacks.ContainsKey(stack))
            {
                m_unitStacks[stack].GetComponent<UnitStack>().UpdateVisibility(true, animate);
            }
            else if (inRules.Contains(stack))
            {
                AddNewStack(stack);
            }
        }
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

    // The clip a stack plays when hit or destroyed: by its death type and the attacker's shoot
    // type, e.g. "Death_1_2", "Hit_0_1".
    public string GetCombatAnimName(int deathType, int attackerShootType, CombatFeedback feedback, EffectManager effectManager)
    {
        return (feedback == CombatFeedback.Destroy ? "Death_" : "Hit_") + deathType + "_" + attackerShootType;
    }

    public string GetCombatSoundName(int deathType, int attackerShootType, CombatFeedback feedback)
    {
        return "Sound/Ingame/SFX_WAB_" + GetCombatAnimName(deathType, attackerShootType, feedback, null);
    }

    public void DisplayFlagRetreat(Vector3 position)
    {
        if (!m_flagRetreat)
        {
            m_flagRetreat = new GameObject("RetreatFlag");
        }
        m_flagRetreat.transform.position = position;
        m_flagRetreat.SetActive(true);
    }

    public void HideFlagRetreat()
    {
        if (m_flagRetreat)
        {
            m_flagRetreat.SetActive(false);
        }
    }
}
