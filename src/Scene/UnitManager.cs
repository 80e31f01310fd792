using System;
using System.Collections.Generic;
using UnityEngine;
using GameRules;

public class UnitManager
{
    public enum CombatFeedback
    {
        Destroy,
        Hit
    }

    public Dictionary<StackLogic, GameObject> m_unitStacks;

    public Dictionary<StackLogic, GameObject> UnitStacks
    {
        get { return m_unitStacks; }
    }

    public List<string> MovingUnits { get; private set; }
    public LastPursuitActionMoveType LastPursuitActionMove { get; private set; }

    public void RefreshVisibilityInformation(bool animate)
    {
        throw new NotImplementedException("gap");
    }

    public void RefreshAvailibility()
    {
        throw new NotImplementedException("gap");
    }

    public void DisplayNewStacks()
    {
        throw new NotImplementedException("gap");
    }

    public List<StackLogic> GetAssociatedLogicStacks(List<string> actors)
    {
        throw new NotImplementedException("gap");
    }

    public List<UnitData> GetAssociatedUnitData(List<string> actors)
    {
        throw new NotImplementedException("gap");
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
        throw new NotImplementedException("gap");
    }

    public UnitStack AddNewStack(StackLogic stack)
    {
        throw new NotImplementedException("gap");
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
