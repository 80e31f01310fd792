/*
 * Sets up the ActionManager state machine and runs the AI's attack sequence on top of it.
 * InitStateMachine registers an enter, update and exit handler for each ActionStates value, and
 * the AI attack handlers then move between those states. On entering the AI attack state, the AI
 * action's actors and target hex are turned into attacker stacks, selected air units, a target
 * stack, a CombatResult and combat helpers, all stored in shared fields. The update handler then
 * sends the attack to the ambush, air-unit or ground-rotation path, or to a shorter path when a
 * skip is requested. After combat, camera, fog, borders and stack visibility are refreshed, and
 * the analyze-turn state marks every attacked hex with a texture.
 */
using UnityEngine;
using GameRules;
using System;
using System.Collections.Generic;

public partial class ActionManager : MonoBehaviour {

    /// <summary>
    /// Each call maps one ActionStates value, cast to int, to its enter, update and exit callbacks.
    /// A state has handlers only once it is registered here, so every state this class switches to
    /// relies on this having run.
    /// </summary>
    private void InitStateMachine()
    {
        m_actionManagerStateMachine.AddState((int)ActionStates.SelectionState, OnEnter_SelectionState, Update_SelectionState, OnExit_SelectionState);
        m_actionManagerStateMachine.AddState((int)ActionStates.SelectedStateMine, OnEnter_SelectedStateMine, Update_SelectedStateMine, OnExit_SelectedStateMine);
        m_actionManagerStateMachine.AddState((int)ActionStates.SelectedStackEnemy, OnEnter_SelectedStackEnemy, Update_SelectedStackEnemy, OnExit_SelectedStackEnemy);
        m_actionManagerStateMachine.AddState((int)ActionStates.MovementPathDisplay, OnEnter_MovementPathDisplay, Update_MovementPathDisplay, OnExit_MovementPathDisplay);
        m_actionManagerStateMachine.AddState((int)ActionStates.MovementState, OnEnter_MovementState, Update_MovementState, OnExit_MovementState);
        m_actionManagerStateMachine.AddState((int)ActionStates.RotationState, OnEnter_RotationState, Update_RotationState, OnExit_RotationState);
        m_actionManagerStateMachine.AddState((int)ActionStates.ReplenishmentPreparationState, OnEnter_ReplenishmentPreparationState, Update_ReplenishmentPreparationState, OnExit_ReplenishmentPreparationState);
        m_actionManagerStateMachine.AddState((int)ActionStates.ReplenishmentState, OnEnter_ReplenishmentState, Update_ReplenishmentState, OnExit_ReplenishmentState);
        m_actionManagerStateMachine.AddState((int)ActionStates.AutoReplenishmentState, OnEnter_AutoReplenishmentState, Update_AutoReplenishmentState, OnExit_AutoReplenishmentState);
        m_actionManagerStateMachine.AddState((int)ActionStates.ReinforcementState, OnEnter_ReinforcementState, Update_ReinforcementState, OnExit_ReinforcementState);

        m_actionManagerStateMachine.AddState((int)ActionStates.DebugLineOfSight, OnEnter_DebugLineOfSight, Update_DebugLineOfSight, OnExit_DebugLineOfSight);

         m_actionManagerStateMachine.AddState((int)ActionStates.CombatPreparation, OnEnter_CombatPreparation, Update_CombatPreparation, OnExit_CombatPreparation);
        m_actionManagerStateMachine.AddState((int)ActionStates.CombatAction, OnEnter_CombatAction, Update_CombatAction, OnExit_CombatAction);
        m_actionManagerStateMachine.AddState((int)ActionStates.CombatActionLogic, OnEnter_CombatActionLogic, Update_CombatActionLogic, OnExit_CombatActionLogic);
        m_actionManagerStateMachine.AddState((int)ActionStates.CombatAirUnitsPhase, OnEnter_CombatAirUnitsPhase, Update_CombatAirUnitsPhase, OnExit_CombatAirUnitsPhase);
        m_actionManagerStateMachine.AddState((int)ActionStates.CombatAmbushPhase, OnEnter_CombatAmbushPhase, Update_CombatAmbushPhase, OnExit_CombatAmbushPhase);
        m_actionManagerStateMachine.AddState((int)ActionStates.CombatResult, OnEnter_CombatResult, Update_CombatResult, OnExit_CombatResult);
        m_actionManagerStateMachine.AddState((int)ActionStates.DisplayCombatResult, OnEnter_DisplayCombatResult, Update_DisplayCombatResult, OnExit_DisplayCombatResult);
        // AI-turn states: the attack flow below moves between the attack, combat action, air,
        // ambush, retreat-end and end-combat-skip states.
        m_actionManagerStateMachine.AddState((int)ActionStates.ArtificialIntelligenceStartState, OnEnter_ArtificialIntelligenceStartState, Update_ArtificialIntelligenceStartState, OnExit_ArtificialIntelligenceStartState);
        m_actionManagerStateMachine.AddState((int)ActionStates.ArtificialIntelligenceMainState, OnEnter_ArtificialIntelligenceMainState, Update_ArtificialIntelligenceMainState, OnExit_ArtificialIntelligenceMainState);
        m_actionManagerStateMachine.AddState((int)ActionStates.ArtificialIntelligenceMovementState, OnEnter_ArtificialIntelligenceMovementState, Update_ArtificialIntelligenceMovementState, OnExit_ArtificialIntelligenceMovementState);
        m_actionManagerStateMachine.AddState((int)ActionStates.ArtificialIntelligenceAttackState, OnEnter_ArtificialIntelligenceAttackState, Update_ArtificialIntelligenceAttackState, OnExit_ArtificialIntelligenceAttackState);
        m_actionManagerStateMachine.AddState((int)ActionStates.ArtificialIntelligenceCombatAction, OnEnter_ArtificialIntelligenceCombatAction, Update_ArtificialIntelligenceCombatAction, OnExit_ArtificialIntelligenceCombatAction);
        m_actionManagerStateMachine.AddState((int)ActionStates.ArtificialIntelligenceCombatAirUnitsPhase, OnEnter_ArtificialIntelligenceCombatAirUnitsPhase, Update_ArtificialIntelligenceCombatAirUnitsPhase, OnExit_ArtificialIntelligenceCombatAirUnitsPhase);
        m_actionManagerStateMachine.AddState((int)ActionStates.ArtificialIntelligenceCombatAmbushPhase, OnEnter_ArtificialIntelligenceCombatAmbushPhase, Update_ArtificialIntelligenceCombatAmbushPhase, OnExit_ArtificialIntelligenceCombatAmbushPhase);
        m_actionManagerStateMachine.AddState((int)ActionStates.ArtificialIntelligenceRetreatEndPhase, OnEnter_ArtificialIntelligenceRetreatEndPhase, Update_ArtificialIntelligenceRetreatEndPhase, OnExit_ArtificialIntelligenceRetreatEndPhase);
        m_actionManagerStateMachine.AddState((int)ActionStates.ArtificialIntelligenceAnalyzeTurnState, OnEnter_ArtificialIntelligenceAnalyzeTurnState, Update_ArtificialIntelligenceAnalyzeTurnState, OnExit_ArtificialIntelligenceAnalyzeTurnState);
        m_actionManagerStateMachine.AddState((int)ActionStates.ArtificialIntelligenceEndCombatSkip, OnEnter_ArtificialIntelligenceEndCombatSkip, Update_ArtificialIntelligenceEndCombatSkip, OnExit_ArtificialIntelligenceEndCombatSkip);
        m_actionManagerStateMachine.AddState((int)ActionStates.ArtificialIntelligenceReinforcementState, OnEnter_ArtificialIntelligenceReinforcementState, Update_ArtificialIntelligenceReinforcementState, OnExit_ArtificialIntelligenceReinforcementState);
        m_actionManagerStateMachine.AddState((int)ActionStates.MultiplayerOpponentInitTurn, OnEnter_MultiplayerOpponentInitTurn, Update_MultiplayerOpponentInitTurn, OnExit_MultiplayerOpponentInitTurn);
        
        m_actionManagerStateMachine.AddState((int)ActionStates.StartGameScenario, OnEnter_StartGameScenario, Update_StartGameScenario, OnExit_StartGameScenario);
        m_actionManagerStateMachine.AddState((int)ActionStates.StartTurn, OnEnter_StartTurn, Update_StartTurn, OnExit_StartTurn);
        m_actionManagerStateMachine.AddState((int)ActionStates.StartImpulsion, OnEnter_StartImpulsion, Update_StartImpulsion, OnExit_StartImpulsion);
        m_actionManagerStateMachine.AddState((int)ActionStates.MultiplayerOpponentStartImpulsion, OnEnter_MultiplayerOpponentStartImpulsion, Update_MultiplayerOpponentStartImpulsion, OnExit_MultiplayerOpponentStartImpulsion);
        m_actionManagerStateMachine.AddState((int)ActionStates.EndImpulsion, OnEnter_EndImpulsion, Update_EndImpulsion, OnExit_EndImpulsion);
        m_actionManagerStateMachine.AddState((int)ActionStates.EndTurn, OnEnter_EndTurn, Update_EndTurn, OnExit_EndTurn);
        m_actionManagerStateMachine.AddState((int)ActionStates.EndGame, OnEnter_EndGame, Update_EndGame, OnExit_EndGame);
        m_actionManagerStateMachine.AddState((int)ActionStates.ContinueTurn, OnEnter_ContinueTurn, Update_ContinueTurn, OnExit_ContinueTurn);
        m_actionManagerStateMachine.AddState((int)ActionStates.Objectives, OnEnter_Objectives, Update_Objectives, OnExit_Objectives);
        m_actionManagerStateMachine.AddState((int)ActionStates.DebugSelection, OnEnter_DebugSelection, Update_DebugSelection, OnExit_DebugSelection);
        m_actionManagerStateMachine.AddState((int)ActionStates.DebugSelected, OnEnter_DebugSelected, Update_DebugSelected, OnExit_DebugSelected);
        m_actionManagerStateMachine.AddState((int)ActionStates.DebugPathFinding, OnEnter_DebugPathFinding, Update_DebugPathFinding, OnExit_DebugPathFinding);
        m_actionManagerStateMachine.AddState((int)ActionStates.DebugMovement, OnEnter_DebugMovement, Update_DebugMovement, OnExit_DebugMovement);
        m_actionManagerStateMachine.AddState((int)ActionStates.Supply, OnEnter_Supply, Update_Supply, OnExit_Supply);
        // IntermediateState is the pass-through state used by SetStateWithIntermediateState.
        m_actionManagerStateMachine.AddState((int)ActionStates.IntermediateState, OnEnter_IntermediateState, Update_IntermediateState, OnExit_IntermediateState);
        m_actionManagerStateMachine.AddState((int)ActionStates.BombingSelectionState, OnEnter_BombingSelectionState, Update_BombingSelectionState, OnExit_BombingSelectionState);

        // Retreat and pursuit states. AI combat hands off to CombatStartRetreat, and redirects
        // what follows CombatStartPursuit to the AI retreat-end phase.
        m_actionManagerStateMachine.AddState((int)ActionStates.CombatStartRetreat, OnEnter_CombatStartRetreat, Update_CombatStartRetreat, OnExit_CombatStartRetreat);
        m_actionManagerStateMachine.AddState((int)ActionStates.CombatRetreatMovement, OnEnter_CombatRetreatMovement, Update_CombatRetreatMovement, OnExit_CombatRetreatMovement);
        m_actionManagerStateMachine.AddState((int)ActionStates.CombatRetreatHitOrDeath, OnEnter_CombatRetreatHitOrDeath, Update_CombatRetreatHitOrDeath, OnExit_CombatRetreatHitOrDeath);
        m_actionManagerStateMachine.AddState((int)ActionStates.CombatRetreatSurrender, OnEnter_CombatRetreatSurrender, Update_CombatRetreatSurrender, OnExit_CombatRetreatSurrender);
         m_actionManagerStateMachine.AddState((int)ActionStates.CombatStartPursuit, OnEnter_CombatStartPursuit, Update_CombatStartPursuit, OnExit_CombatStartPursuit);
        m_actionManagerStateMachine.AddState((int)ActionStates.CombatPursuitChoice, OnEnter_CombatPursuitChoice, Update_CombatPursuitChoice, OnExit_CombatPursuitChoice);
        m_actionManagerStateMachine.AddState((int)ActionStates.CombatPursuitMovement, OnEnter_CombatPursuitMovement, Update_CombatPursuitMovement, OnExit_CombatPursuitMovement);
        m_actionManagerStateMachine.AddState((int)ActionStates.EndImpulsionMulti, OnEnter_EndImpulsionMulti, Update_EndImpulsionMulti, OnExit_EndImpulsionMulti);

    }

    public ActionStates GetCurrentState()
    {
        // The machine stores plain ints, so the value is cast back to the enum. Every value this
        // class sets is itself an ActionStates cast.
        return (ActionStates)m_actionManagerStateMachine.GetState();
    }

    private void OnCamera2D()
    {

    }

    private void OnCamera3D()
    {

    }

    /// <summary>
    /// Unity calls this with true when the application is paused. The autosave is skipped while the
    /// current state is one of IATurnStates, so no save is written in the middle of an AI turn.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (!IATurnStates.Contains(GetCurrentState()))
            {
                SaveOnPause();
            }
        }
    }

    void OnApplicationFocus(bool focusStatus)
    {
    }

    /// <summary>
    /// Saves only in a non-multiplayer game, and only when the active faction is the player's own
    /// faction.
    /// </summary>
    private void SaveOnPause()
    {
        if (!PersistantSceneObjectHandler.Instance.MultiplayerGame)
        {
            if (m_scenarioLogic.ScenarioDatas.ActiveFaction == m_scenarioLogic.ScenarioDatas.PlayerFaction)
            {
                // Builds a "current/end" turn label from the displayed turn numbers. For example,
                // turn 5 of a 12-turn scenario gives "5/12".
                string turnData = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().GetCurrentTurnDisplayed() + "/" + WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().GetScenarioEndTurnDisplayed();
                // Writes to the fixed "autosave" slot, stamped with the local hour, minute, day,
                // month and year read from DateTime.Now.
                SaveManager.Instance.SaveGame(WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic(), "autosave", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, turnData); 
            }
        }
    }

    public void SetStateWithIntermediateState(int destinationState)
    {
        // Asks the state machine to reach destinationState by way of IntermediateState rather than
        // switching to it directly.
        m_actionManagerStateMachine.SetStateWithIntermediateState(destinationState, (int)ActionStates.IntermediateState, false);
    }

    private PageType GetPage<PageType>(UniSWFPageId pageId) where PageType : GuiUniSWF
    {
        // Thin wrapper over GUIManager.GetPage, so callers in this class can fetch a typed page by
        // id.
        return GUIManager.Instance.GetPage<PageType>(pageId);
    }

    /// <summary>
    /// Requires at least one actor and a non-null target coordinate. Otherwise it logs an error and
    /// returns to the AI main state without changing any combat fields.
    /// </summary>
    private void OnEnter_ArtificialIntelligenceAttackState()
    {
        Debug.Log("OnEnter_ArtificialIntelligenceAttackState");
        ScenarioLogic scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        
        if (m_artificialIntelligenceCurrentAction.ActorsList.Count >= 1 && m_artificialIntelligenceCurrentAction.TargetCoordinates != null)
        {
            // Collects every stack holding selected units that match the actor list. These serve
            // as the pool of supporting attackers.
            m_possibleAttackingStacks = scenarioLogic.GetStacksWithSelectedUnitsFromActorsList(m_artificialIntelligenceCurrentAction.ActorsList);

            // In a ground attack, the first associated stack becomes the main attacker. It is
            // removed from the supporting pool so it is not counted twice, and its GameObject is
            // looked up in the unit manager's m_unitStacks dictionary.
            if (!m_bombing)
            {
                List<StackLogic> possibleAttackingStacksInfos = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.GetAssociatedLogicStacks(m_artificialIntelligenceCurrentAction.ActorsList);
                m_stackLogic = possibleAttackingStacksInfos[0];
                m_possibleAttackingStacks.Remove(m_stackLogic);
                m_currentSelectedStack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks[m_stackLogic];
            }
            else
            {
                // A bombing attack has no main ground attacker, so both the logic stack and its
                // GameObject are cleared.
                m_stackLogic = null;
                m_currentSelectedStack = null;
            }

            // Resolves the target step by step: grid coordinate, then logic hexagon, then graphic
            // hex GameObject, then the Hexagon component on that object's parent.
            HexagonLogic hexagonLogicTarget = scenarioLogic.LogicMap.GetHexagonByGridCoord(m_artificialIntelligenceCurrentAction.TargetCoordinates);
            GameObject hexagonTarget = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_mapManager.GetGraphicHexagonByCoord(hexagonLogicTarget.m_gridCoordinates);
            m_selectedHex = hexagonTarget.transform.parent.GetComponent<Hexagon>();

            // The target GameObject is found by the logic stack standing on the target hex.
            m_currentTargetStack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks[hexagonLogicTarget.StackLogic];

            m_stackLogicTarget = m_currentTargetStack.GetComponent<UnitStack>().LogicStack;
            // Selects every unit in the defending stack before the CombatResult is built from it.
            m_stackLogicTarget.SelectAllUnits();

            // Attacker coordinates hold supporting stacks with at least one selected unit, plus
            // the main attacker last in a ground attack. For example, two supporting stacks where
            // one has no selected units, plus a main attacker, give two coordinates.
            m_attackerCoords = new List<MapCoordinate>();

            foreach (StackLogic possibleAttacker in m_possibleAttackingStacks)
            {
                if (possibleAttacker.SelectedUnits.Count > 0)
                {
                    m_attackerCoords.Add(possibleAttacker.GetCoordinates());
                }
            }

            if (!m_bombing)
            {
                m_attackerCoords.Add(m_stackLogic.GetCoordinates());
            }

            // Each scenario air unit whose ExcelId appears in the actor list is marked Selected
            // and collected. Air units not named in the action are left untouched.
            m_possibleAirUnits = new List<AirUnitLogic>();
            foreach (AirUnitLogic currentAirUnit in scenarioLogic.AirUnits)
            {
                if (m_artificialIntelligenceCurrentAction.ActorsList.Contains(currentAirUnit.AirUnitData.ExcelId))
                {
                    currentAirUnit.Selected = true;
                    m_possibleAirUnits.Add(currentAirUnit);
                }
            }

            // Called only after the attacker coordinates, the target stack and m_selectedHex have
            // been filled in.
            PrepareGroundUnitRotation();

            // A bombing attack uses the CombatResult constructor without a main attacker. A ground
            // attack first runs ComputeStackLogicCode on the main, supporting and target stacks,
            // then passes the main attacker ahead of the target.
            if (m_bombing)
            {
                m_combatResult = new CombatResult(m_currentTargetStack.GetComponent<UnitStack>().LogicStack,
                                       m_possibleAttackingStacks,
                                       m_possibleAirUnits, false, m_selectedHex.m_logicHexagon.m_gridCoordinates);
            }
            else
            {
                m_scenarioLogic.ComputeStackLogicCode(m_currentSelectedStack.GetComponent<UnitStack>().LogicStack, m_possibleAttackingStacks, m_currentTargetStack.GetComponent<UnitStack>().LogicStack);
                m_combatResult = new CombatResult(m_currentSelectedStack.GetComponent<UnitStack>().LogicStack,
                    m_currentTargetStack.GetComponent<UnitStack>().LogicStack,
                    m_possibleAttackingStacks,
                    m_possibleAirUnits, false, m_selectedHex.m_logicHexagon.m_gridCoordinates);
            }
            // Every launched attack is appended here. SetAttackTexture and HideAttackTexture later
            // read this list, and so does the empty check in the analyze-turn state.
            m_combatResultList.Add(m_combatResult);
            // The ambush helper is created only for ground attacks, because it needs a main
            // attacking stack.
            if (!m_bombing)
            {
                m_ambushCombatHelper = new AmbushCombatHelper();
                m_ambushCombatHelper.Initialize(m_currentTargetStack, m_currentSelectedStack);
            }

            // The ground combat helper is built for both kinds of attack. In a bombing,
            // m_currentSelectedStack is null at this point.
            m_groundAttackCombatHelper = new GroundAttackCombatHelper();
            m_groundAttackCombatHelper.Initialize(m_currentTargetStack,
                m_currentSelectedStack,
                m_possibleAttackingStacks,
                m_possibleAirUnits,
                m_selectedHex);

            // The ambush flag is read after the CombatResult is built.
            // Update_ArtificialIntelligenceAttackState uses it to choose the ambush path.
            m_ambush = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_combatLosses.hasAmbushOccured;

            // Copies the scenario's retreat-display and pursuit lists into new lists, so later
            // changes to the scenario's lists do not change these.
            m_retreatDisplayResult = new List<KeyValuePair<StackLogic, RetreatResultAnimation>>(m_scenarioLogic.m_retreatDisplayResult);
            m_pursuitDisplayList = new List<UnitData>(m_scenarioLogic.m_pursuitList);
            // The camera is moved to the target only when no AI skip is requested. A skipped
            // attack leaves the camera where it is.
            if (!PersistantSceneObjectHandler.Instance.IaRequestSkip)
            {
                PersistantSceneObjectHandler.Instance.IaRequestSkip = false;
                IngameCameraController cameraController = WBGameSceneManager.GetSceneManager().m_cameraController;

                // Limits the camera to combat mode, then pans and zooms toward the target hex over
                // the same duration so both movements finish together.
                cameraController.RestrictCameraCombat(true);

                GameObject hex = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(hexagonLogicTarget.m_gridCoordinates);
                if (hex != null)
                {
                    Vector3 target = hex.transform.position;
                    cameraController.SetTranslationTargetPos(target, new Vector2(0.5f, 0.4f), m_cameraAutomaticMovementDuration);
                    cameraController.SetZoomTarget(m_cameraAutomaticMovementZoom, m_cameraAutomaticMovementDuration);
                }
            }
        }
        else
        {
            // The message reports the actor count and either "Target Null " or the target
            // coordinate, whichever caused the rejection.
            Debug.LogError("Invalid IA Attack : Actor count " + m_artificialIntelligenceCurrentAction.ActorsList.Count + (m_artificialIntelligenceCurrentAction.TargetCoordinates == null ? "Target Null " : m_artificialIntelligenceCurrentAction.TargetCoordinates.PrintString()));
            m_actionManagerStateMachine.SetState((int)ActionStates.ArtificialIntelligenceMainState);
        }
    }

    /// <summary>
    /// Without a skip, the order of checks matters. A ground ambush goes first, then the air phase
    /// when air units exist and the camera is in 3D, otherwise ground rotation. For example, a
    /// bombing with air units goes to the air phase in 3D but to ground rotation in 2D.
    /// </summary>
    private void Update_ArtificialIntelligenceAttackState()
    {
        if (!PersistantSceneObjectHandler.Instance.IaRequestSkip)
        {
            if (m_ambush && !m_bombing)
            {
                LaunchAmbushArtificialIntelligenceCombatRotationState();
            }
            else if (m_possibleAirUnits.Count > 0 && !WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
            {
                m_actionManagerStateMachine.SetState((int)ActionStates.ArtificialIntelligenceCombatAirUnitsPhase);
            }
            else
            {
                LaunchGroundUnitArtificialIntelligenceCombatRotationState();
            }
        }
        else
        {
            // With a skip in 3D, rotation is followed by the end-combat-skip state and pursuit
            // start by the retreat-end phase. Both planned states are set before SetState triggers
            // the rotation. In 2D the normal ground rotation is used instead.
            if (!WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
            {
               m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.RotationState, (int)ActionStates.ArtificialIntelligenceEndCombatSkip);
               m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.CombatStartPursuit, (int)ActionStates.ArtificialIntelligenceRetreatEndPhase);
               m_actionManagerStateMachine.SetState((int)ActionStates.RotationState);
            }
            else
            {
                LaunchGroundUnitArtificialIntelligenceCombatRotationState();
            }
        }
    }

    private void OnExit_ArtificialIntelligenceAttackState()
    {
    }

    public void EndArtificialIntelligenceCombatState()
    {
    }

    /// <summary>
    /// Refreshes visibility once for each stack touched by the combat: the main attacker, then the
    /// target, then the supporting stacks, then the retreated stacks. parsedStacks removes
    /// duplicates, and stacks missing from m_unitStacks are skipped.
    /// </summary>
    public void UpdateCombatStackAfterCombat()
    {
        List<StackLogic> parsedStacks = new List<StackLogic>();

        if (m_stackLogic != null)
        {

            if (WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks.ContainsKey(m_stackLogic))
            {
                UnitStack stack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks[m_stackLogic].GetComponent<UnitStack>();
                stack.UpdateVisibility(true, true);

                parsedStacks.Add(m_stackLogic);
            }
        }

        if (m_stackLogicTarget != null)
        {
            if (WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks.ContainsKey(m_stackLogicTarget) && !parsedStacks.Contains(m_stackLogicTarget))
            {
                UnitStack stack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks[m_stackLogicTarget].GetComponent<UnitStack>();
                stack.UpdateVisibility(true, true);

                parsedStacks.Add(m_stackLogicTarget);
            }
        }

        foreach (StackLogic possibleAttacker in m_possibleAttackingStacks)
        {
            if (possibleAttacker != null)
            {
                if (WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks.ContainsKey(possibleAttacker) && !parsedStacks.Contains(possibleAttacker))
                {
                    UnitStack stack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks[possibleAttacker].GetComponent<UnitStack>();
                    stack.UpdateVisibility(true, true);
                    parsedStacks.Add(possibleAttacker);
                }
            }
        }

        // Stacks recorded as retreating are refreshed too, under the same null, presence and
        // duplicate checks.
        foreach (StackLogic retreatedStack in m_retreatToUpdateStacks)
        {
            if (retreatedStack != null)
            {
                if (WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks.ContainsKey(retreatedStack) && !parsedStacks.Contains(retreatedStack))
                {
                    UnitStack stack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks[retreatedStack].GetComponent<UnitStack>();
                    stack.UpdateVisibility(true, true);
                    parsedStacks.Add(retreatedStack);
                }
            }
        }
    }


    public void LaunchGroundUnitArtificialIntelligenceCombatRotationState()
    {
       // The planned next state is registered before switching, so the rotation is followed by the
       // ground combat action.
       m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.RotationState, (int)ActionStates.ArtificialIntelligenceCombatAction);
       m_actionManagerStateMachine.SetState((int)ActionStates.RotationState);
    }

    public void LaunchAmbushArtificialIntelligenceCombatRotationState()
    {
       // Same pattern as the ground path, but the rotation is followed by the AI ambush phase.
       m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.RotationState, (int)ActionStates.ArtificialIntelligenceCombatAmbushPhase);
       m_actionManagerStateMachine.SetState((int)ActionStates.RotationState);
    }

    private void OnEnter_ArtificialIntelligenceCombatAction()
    {
        Debug.Log("OnEnter_ArtificialIntelligenceCombatAction");
        // Starts the ground combat animation. The update handler polls the helper until it reports
        // the combat finished.
        m_groundAttackCombatHelper.StartGroundCombatAnimation();
    }

    private void Update_ArtificialIntelligenceCombatAction()
    {
        // Advances the helper once per frame. Nothing else happens until CombatIsFinish returns
        // true.
        m_groundAttackCombatHelper.Update();

        if (m_groundAttackCombatHelper.CombatIsFinish())
        {
            // The camera, fog and HUD are restored before leaving for retreat. Pursuit start is
            // redirected so the AI flow resumes at its retreat-end phase.
            EndOpponentTurnCombatState();
            m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.CombatStartPursuit, (int)ActionStates.ArtificialIntelligenceRetreatEndPhase);
            m_actionManagerStateMachine.SetState((int)ActionStates.CombatStartRetreat);
        }
    }

    private void OnExit_ArtificialIntelligenceCombatAction()
    {

    }

    /// <summary>
    /// The opponent-turn camera restriction is set again only when no skip is requested, matching
    /// the camera handling when the attack started.
    /// </summary>
    private void EndOpponentTurnCombatState()
    {
        if (!PersistantSceneObjectHandler.Instance.IaRequestSkip)
        {
            IngameCameraController cameraController = WBGameSceneManager.GetSceneManager().m_cameraController;
            cameraController.RestrictCameraOpponentTurn(true);
        }
        m_groundAttackCombatHelper.StopSoundEffects();

        // Fog visibility is recomputed for all hexagons before the controlled-zone border is
        // updated.
        WBGameSceneManager.GetSceneManager().m_fogOfWar.ComputeAllHexagonsVisibility();
        WBGameSceneManager.GetSceneManager().m_controledZoneBorder.UpdateZoneBorder();

        UpdateCombatStackHuds(3, false);
    }

    /// <summary>
    /// Clears m_hexList and refills it by marking every hex attacked so far. It then plays the
    /// attack sound and, when no attack was launched, shows an in-game message for 3 seconds.
    /// </summary>
    private void OnEnter_ArtificialIntelligenceAnalyzeTurnState()
    {
        Debug.Log("OnEnter_ArtificialIntelligenceAnalyzeTurnState");

        m_hexList.Clear();

        SetAttackTexture();
        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT010");

        WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial("WB000TUTTUT011", false, 0.0f, 0.0f, true, false);

        GUIManager.Instance.m_soundGUIManager.PlayGUISound("Sound/Ingame/SFX_WAB_Attaque_OFF");

        if(m_combatResultList.Count == 0)
        {
            GUIManager.Instance.DisplayIngameMessage("WB000TRAIGM005", "WB000TRAIGM006", 3.0f);
        }
    }

    /// <summary>
    /// For each CombatResult, the Hexagon on the graphic hex's parent gets the AttackedHex texture
    /// and is recorded in m_hexList. The null check covers a parent that has no Hexagon component.
    /// </summary>
    private void SetAttackTexture()
    {
        foreach (CombatResult attack in m_combatResultList)
        {
            Hexagon hex = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(attack.Coordinate).transform.parent.GetComponent<Hexagon>();
            if (hex != null)
            {
                WBGameSceneManager.GetSceneManager().m_hexagonTextureManager.DisplayTexture(HexagonTextureManager.HexagonTextureType.AttackedHex, hex, false);
                m_hexList.Add(hex);
            }
            else
            {
                Debug.LogError("Could not find hex for coord : " + (attack.Coordinate != null ? attack.Coordinate.PrintString() : "null"));
            }
        }
    }

    /// <summary>
    /// Reverses SetAttackTexture over the same m_combatResultList, hiding each texture and removing
    /// the hex from m_hexList. It removes only textures for attacks still in that list.
    /// </summary>
    private void HideAttackTexture()
    {
        foreach (CombatResult attack in m_combatResultList)
        {
            Hexagon hex = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(attack.Coordinate).transform.parent.GetComponent<Hexagon>();
            if (hex != null)
            {
                WBGameSceneManager.GetSceneManager().m_hexagonTextureManager.HideTexture(hex);
                m_hexList.Remove(hex);
            }
        }
    }
}
