using System;
using System.Collections.Generic;
using UnityEngine;
using GameRules;

public class GroundAttackCombatHelper
{
    public static List<StackLogic> GetAttackerStackLogic(List<StackLogic> stacks, UnitManager unitManager)
    {
        throw new NotImplementedException("gap");
    }

    public void Initialize(GameObject targetStack, GameObject attackerStack, List<StackLogic> supportingStacks, List<AirUnitLogic> airUnits, Hexagon targetHex)
    {
        throw new NotImplementedException("gap");
    }

    public void StartGroundCombatAnimation()
    {
        throw new NotImplementedException("gap");
    }

    public void Update()
    {
        throw new NotImplementedException("gap");
    }

    public bool CombatIsFinish()
    {
        throw new NotImplementedException("gap");
    }

    public void StopSoundEffects()
    {
        throw new NotImplementedException("gap");
    }

    public void UpdateEndCombat()
    {
        throw new NotImplementedException("gap");
    }
}

public class AmbushCombatHelper
{
    public void Initialize(GameObject targetStack, GameObject attackerStack)
    {
        throw new NotImplementedException("gap");
    }

    public void StartCombatAmbushAnimation()
    {
        throw new NotImplementedException("gap");
    }

    public void Update()
    {
        throw new NotImplementedException("gap");
    }

    public bool IsAmbushEnded()
    {
        throw new NotImplementedException("gap");
    }
}
