using System.Collections.Generic;
using UnityEngine;
using GameRules;

/// <summary>
/// The ground combat's animation, the combat itself being resolved by CombatResult: "Attack" floats
/// over the target hex, the attacker and the supporting stacks that take part fire at the target,
/// which is hit, for one clip (EffectManager.CLIP_LENGTH); it is over at once while the AI's turn is
/// skipped.
/// </summary>
public class GroundAttackCombatHelper
{
    private GameObject m_target;
    private Hexagon m_targetHex;
    private List<EffectManager> m_firing = new List<EffectManager>();
    private List<int> m_shootTypes = new List<int>();
    private float m_time = -1f;

    // The stacks of the list that take part (a unit picked) and have a graphic.
    public static List<StackLogic> GetAttackerStackLogic(List<StackLogic> stacks, UnitManager unitManager)
    {
        return stacks.FindAll(delegate(StackLogic stack) { return stack.SelectedUnits.Count > 0 && unitManager.m_unitStacks.ContainsKey(stack); });
    }

    // A new combat has no pursuit yet.
    public void Initialize(GameObject targetStack, GameObject attackerStack, List<StackLogic> supportingStacks, List<AirUnitLogic> airUnits, Hexagon targetHex)
    {
        UnitManager unitManager = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager;
        unitManager.LastPursuitActionMove = null;
        m_target = targetStack;
        m_targetHex = targetHex;
        List<GameObject> firing = new List<GameObject>();
        if (attackerStack)
        {
            firing.Add(attackerStack);
        }
        foreach (StackLogic stack in GetAttackerStackLogic(supportingStacks, unitManager))
        {
            firing.Add(unitManager.m_unitStacks[stack]);
        }
        foreach (GameObject stack in firing)
        {
            m_firing.Add(StackMovementHelper.EffectOf(stack.GetComponent<UnitStack>()));
            m_shootTypes.Add(stack.GetComponent<UnitStack>().LogicStack.Units.Count > 0 ? stack.GetComponent<UnitStack>().LogicStack.GetShootType() : 0);
        }
    }

    public void StartGroundCombatAnimation()
    {
        m_time = 0f;
        WBGameSceneManager.GetSceneManager().m_floatingText.DisplayMessageAtCoord(LocalstringManager.Instance.GetLocalstring("WB000TRACRT001"), string.Empty, m_targetHex.transform.position, Color.white);
        for (int i = 0; i < m_firing.Count; i++)
        {
            m_firing[i].PlayAnimOnce("Fire_" + m_shootTypes[i], "Sound/Ingame/SFX_WAB_Fire_" + m_shootTypes[i], FxType.None);
        }
        StackMovementHelper.EffectOf(m_target.GetComponent<UnitStack>()).PlayAnimOnce("Hit", null, FxType.Hit);
    }

    public void Update()
    {
        m_time += Time.deltaTime;
    }

    public bool CombatIsFinish()
    {
        return m_time >= EffectManager.CLIP_LENGTH || PersistantSceneObjectHandler.Instance.IaRequestSkip;
    }

    public void StopSoundEffects()
    {
        foreach (EffectManager effect in m_firing)
        {
            effect.StopAnim();
        }
    }

    // The skip path: the combat is over without its animation.
    public void UpdateEndCombat()
    {
        m_time = EffectManager.CLIP_LENGTH;
        StopSoundEffects();
    }
}

/// <summary>
/// The ambush before a ground combat (CombatResult's hasAmbushOccured): the target fires first and
/// hits the attacker, "Ambush" floating over it, for one clip.
/// </summary>
public class AmbushCombatHelper
{
    private GameObject m_target;
    private GameObject m_attacker;
    private float m_time = -1f;

    public void Initialize(GameObject targetStack, GameObject attackerStack)
    {
        m_target = targetStack;
        m_attacker = attackerStack;
    }

    public void StartCombatAmbushAnimation()
    {
        m_time = 0f;
        int shoot = m_target.GetComponent<UnitStack>().LogicStack.GetShootType();
        StackMovementHelper.EffectOf(m_target.GetComponent<UnitStack>()).PlayAnimOnce("Fire_" + shoot, "Sound/Ingame/SFX_WAB_Fire_" + shoot, FxType.None);
        StackMovementHelper.EffectOf(m_attacker.GetComponent<UnitStack>()).PlayAnimOnce("Hit", null, FxType.Hit);
        WBGameSceneManager.GetSceneManager().m_floatingText.DisplayMessageAtCoord(LocalstringManager.Instance.GetLocalstring("WB000TRACRT002"), string.Empty, m_attacker.transform.position, Color.red);
    }

    public void Update()
    {
        m_time += Time.deltaTime;
    }

    public bool IsAmbushEnded()
    {
        return m_time >= EffectManager.CLIP_LENGTH || PersistantSceneObjectHandler.Instance.IaRequestSkip;
    }
}
