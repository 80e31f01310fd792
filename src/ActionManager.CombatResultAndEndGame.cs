/*
 * Runs the action manager's combat aftermath and game-ending states as enter, update and exit
 * handlers driven by m_actionManagerStateMachine. After pursuit movement and rotation, the combat
 * result is applied to the scene. Retreats are then replayed one stack at a time:
 * CombatStartRetreat goes through movement, then hit-or-death or surrender, and back again, until
 * the retreat list is empty and RetreatEndLogic hands over to pursuit. Other handlers restore a
 * saved turn from PersistantSceneObjectHandler, show the combat result panel, and at game end
 * record victory, achievements and experience in the profile before returning to the portal. The
 * handlers pass state through member fields such as m_currentRetreatStack, m_currentRetreatResult,
 * m_retreatStackEffectManager and m_hexResult, so each relies on what an earlier state stored.
 */
using UnityEngine;
using System.Collections.Generic;
using GameRules;
using System.Linq;

public partial class ActionManager : MonoBehaviour
{
    #region ACTION_MANAGER_COMBAT

    //Combat Pursuit Movement
    void Update_CombatPursuitMovement()
    {
        // Advances the stack movement helper by one frame on each update; the state stays here
        // until the helper reports that movement has ended.
        m_stackMovementHelper.UpdateMovement(true);

        if (m_stackMovementHelper.HasMovementEnded())
        {
            // Two maps are read: the orientations the stacks had at their origin and the ones they
            // must end with. Both feed the rotation actions, so each turn is animated from its
            // start facing to its final one.
            Dictionary<UnitStack, MapOrientation> originToRot = m_stackMovementHelper.GetUnitOriginToRotate();
            Dictionary<UnitStack, MapOrientation> finalToRot = m_stackMovementHelper.GetUnitToRotate();
            SelectAllUnitsForRotation(finalToRot);
            CreateRotationActions(originToRot, finalToRot);

            // The planned successor is registered before switching, so RotationState continues
            // into CombatResult once the rotations are done.
            m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.RotationState, (int)ActionStates.CombatResult);
            m_actionManagerStateMachine.SetState((int)ActionStates.RotationState);
        }
    }

    /// <summary>
    /// Stacks may have changed hexes during pursuit, so fog-of-war visibility and the controlled
    /// zone border are recomputed from the new positions when this state ends.
    /// </summary>
    void OnExit_CombatPursuitMovement()
    {
        Debug.Log("OnExit_CombatPursuitMovement");

        WBGameSceneManager.GetSceneManager().m_fogOfWar.ComputeAllHexagonsVisibility();
        WBGameSceneManager.GetSceneManager().m_controledZoneBorder.UpdateZoneBorder();

    }

    /// <summary>
    /// Applies the combat outcome to the scene on entry. Stacks in the pending retreat dictionary
    /// are destroyed or refreshed, and m_hexResult is looked up for the result coordinate. The
    /// camera is then released, and the last pursuit move, if there is one, is executed against the
    /// scenario logic.
    /// </summary>
    private void OnEnter_CombatResult()
    {
        if (!WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
        {
            // Stack HUDs and force points are refreshed only in the 3D view; in the 2D view this
            // step is skipped.
            UpdateCombatStackHuds(30, true);
            WBGameSceneManager.GetSceneManager().m_cameraController.SetAllForcePointActive(true);
        }


        DeselectStack();
        // The null and count check lets a combat with no retreat updates pass without touching the
        // unit manager.
        if (m_retreatToUpdateStacks != null && m_retreatToUpdateStacks.Count > 0)
            WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.DestroyOrUpdateStacksFromDictionary(m_retreatToUpdateStacks, true);

        // The Hexagon component sits on the parent of the graphic hexagon, not on the graphic
        // object itself. m_hexResult is used later by OnExit_DisplayCombatResult to restore that
        // hex's material and hide its texture.
        m_hexResult = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(m_combatResult.Coordinate).transform.parent.GetComponent<Hexagon>();
       
        WBGameSceneManager.GetSceneManager().m_cameraController.RestrictCameraCombat(false);

        WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial("WB000TUTTUT012", false);
        WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial("WB000TUTTUT041", false);

        m_haveToDiplayResult = true;

        // The last pursuit move runs only after the retreat stacks are updated, and the zone
        // border is refreshed afterwards so it reflects the moved stack.
        if (WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.LastPursuitActionMove != null)
        {
            WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.LastPursuitActionMove.ExecuteServerAction(WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic());
            WBGameSceneManager.GetSceneManager().m_controledZoneBorder.UpdateZoneBorder();
        }

		// Anti-air
		if (m_combatResult.DCA)
        {
            WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial("WB000TUTTUT030", false);
        }
    }

    private void Update_CombatResult()
    {
        SetSelectionState();
    }

    private void OnExit_CombatResult()
    {

    }
    #endregion


    #region ACTION_MANAGER_COMBAT_RETREAT

	/// <summary>
	/// Refreshes HUD visibility for each stack involved in the combat: the selected stack, its
	/// target and each possible attacker. A stack is skipped when it is null or has no graphic
	/// entry in m_unitStacks, so the dictionary lookup is never made for a missing key. The fps and
	/// animation arguments go to StackHud.UpdateVisibility unchanged; OnEnter_CombatResult passes
	/// 30 and true.
	/// </summary>
	void UpdateCombatStackHuds(int stackHudUpdateInfoFps, bool stackHudUpdateAnimation)
    {
        if (m_stackLogic != null && WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks.ContainsKey(m_stackLogic))
        {
            UnitStack stack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks[m_stackLogic].GetComponent<UnitStack>();
            stack.StackHud.GetComponent<StackHud>().UpdateVisibility(m_stackLogic.Visibility, stackHudUpdateInfoFps, stackHudUpdateAnimation);
        }
        if (m_stackLogicTarget != null && WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks.ContainsKey(m_stackLogicTarget))
        {
            UnitStack stack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks[m_stackLogicTarget].GetComponent<UnitStack>();
            stack.StackHud.GetComponent<StackHud>().UpdateVisibility(m_stackLogicTarget.Visibility, stackHudUpdateInfoFps, stackHudUpdateAnimation);
        }
        foreach (var stackLogic in m_possibleAttackingStacks)
        {
            if (stackLogic != null && WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks.ContainsKey(stackLogic))
            {
                UnitStack stack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks[stackLogic].GetComponent<UnitStack>();
                stack.StackHud.GetComponent<StackHud>().UpdateVisibility(stackLogic.Visibility, stackHudUpdateInfoFps, stackHudUpdateAnimation);
            }
        }

    }

    // Impact Feedback
    private void OnEnter_CombatRetreatHitOrDeath()
    {
        // Shows the end of one retreat. The graphic stack is placed on its logic destination and
        // turned to the destination orientation, then a death, hit or idle animation is started.
        Debug.Log("OnEnter_CombatRetreatHitOrDeath");

        UnitManager unitManager = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager;

        // The logic stack already holds its retreat destination at this point, so its coordinates
        // are where the graphic must end up.
        MapCoordinate retreatPosition = m_currentRetreatStack.GetCoordinates();
        MapOrientation destOrientation = m_currentRetreatResult.m_destinationOrientation;

        // Deal with multiple units on one hexagon
        HexagonLogic hexTo = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().LogicMap.GetHexagonByGridCoord(retreatPosition);

        // When the destination logic hex reports a stack, the retreating graphic is destroyed and
        // the stack on that hex becomes the current retreat stack. From here on,
        // m_currentRetreatStack and m_retreatStackEffectManager refer to that stack, so the
        // orientation, the animation and the death handling in OnExit all apply to it.
        if (hexTo.StackLogic != null)
        {
            UnitStack unitDead = unitManager.UnitStacks[m_currentRetreatStack].GetComponent<UnitStack>();
            unitManager.RemoveStack(unitDead);
            unitDead.Destroy();

            UnitStack unitTarget = unitManager.UnitStacks[hexTo.StackLogic].GetComponent<UnitStack>();

            // Unit selection is cleared before UpdateUnitStack(false), so the refresh starts with
            // no selected units.
            unitTarget.LogicStack.ResetSelectedUnits();

            unitTarget.UpdateUnitStack(false);

            m_currentRetreatStack = unitTarget.LogicStack;

            m_retreatStackEffectManager = unitManager.m_unitStacks[m_currentRetreatStack].GetComponent<UnitStack>().m_graphicStack.GetComponent<StackGraphic>().m_effect.GetComponent<EffectManager>();
        }
        else
        {
            // With no stack on the hex, the graphic is snapped to the exact world position of the
            // destination, which also closes any gap left by the eased 2D movement.
            unitManager.m_unitStacks[m_currentRetreatStack].transform.position =
            WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(retreatPosition);
        }

        UnitStack unitStack = unitManager.UnitStacks[m_currentRetreatStack].GetComponent<UnitStack>();

        // Both the visual yaw and the logic orientation are set, so the model and the rules agree
        // on the facing.
        unitStack.m_graphicStack.transform.eulerAngles =
        new Vector3(0.0f, MapConstants.GetAngleFromOrientation(destOrientation), 0.0f);

        unitStack.LogicStack.SetOrientation(destOrientation);

        WBDebug.Log("SetOrientation " + destOrientation);


        // Together with the attacker's shoot type and the feedback kind, the death type selects
        // which animation and sound the unit manager returns.
        int deathType = m_currentRetreatStack.GetDeathType();

        // Animations are skipped in the 2D view and when the AI has requested a skip; the update
        // then moves on at once.
        if (!(WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera() || PersistantSceneObjectHandler.Instance.IaRequestSkip))
        {
            if (m_currentRetreatResult.m_retreatAction == RetreatResult.RETREAT_DEATH)
            {
                string anim = unitManager.GetCombatAnimName(deathType, m_attackerShootTypeForRetreat, UnitManager.CombatFeedback.Destroy, m_retreatStackEffectManager);
                string sound = unitManager.GetCombatSoundName(deathType, m_attackerShootTypeForRetreat, UnitManager.CombatFeedback.Destroy);

                m_retreatStackEffectManager.m_animation.Stop();

                m_retreatStackEffectManager.PlayAnimOnce(anim, sound, FxType.Death, 1f, true);
            }
            else if (m_currentRetreatResult.m_retreatAction == RetreatResult.RETREAT_HURT)
            {
                string anim = unitManager.GetCombatAnimName(deathType, m_attackerShootTypeForRetreat, UnitManager.CombatFeedback.Hit, m_retreatStackEffectManager);
                string sound = unitManager.GetCombatSoundName(deathType, m_attackerShootTypeForRetreat, UnitManager.CombatFeedback.Hit);

                m_retreatStackEffectManager.m_animation.Stop();

                m_retreatStackEffectManager.PlayAnimOnce(anim, sound, FxType.Hit, 1f, true);
            }
            else
            {
                // Any other action, such as a plain run, falls back to the idle animation with no
                // sound.
                Debug.Log("PlayAnimOnce idle");
                m_retreatStackEffectManager.PlayAnimOnce(EffectManager.IDLE, null, FxType.None, 1f, true);
            }
        }
    }

    private void Update_CombatRetreatHitOrDeath()
    {
        // Moves to CombatStartRetreat, which pops the next retreat, once the animation has
        // finished. It moves at once for a RETREAT_RUN result, or when no animation was started
        // because of the 2D view or an AI skip.
        if (!m_retreatStackEffectManager.IsAnimateBesideAnticycling() || 
            m_currentRetreatResult.m_retreatAction == RetreatResult.RETREAT_RUN || 
            WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera() ||
            PersistantSceneObjectHandler.Instance.IaRequestSkip)
        {
            m_actionManagerStateMachine.SetState((int)ActionStates.CombatStartRetreat);
        }
    }

    /// <summary>
    /// A dead stack's graphic is removed only on exit, after its death animation has played; for
    /// any other result the graphic stays on the map.
    /// </summary>
    void OnExit_CombatRetreatHitOrDeath()
    {
        if (m_currentRetreatResult.m_retreatAction == RetreatResult.RETREAT_DEATH)
        {
            UnitManager unitManager = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager;

            UnitStack unitDead = unitManager.UnitStacks[m_currentRetreatStack].GetComponent<UnitStack>();
            unitManager.RemoveStack(unitDead);
            unitDead.Destroy();

        }

    }

    /// <summary>
    /// Starts moving m_currentRetreatStack from the target's original hex to its logic destination.
    /// In 3D it picks a directional Retreat animation; in 2D it prepares a timed slide.
    /// </summary>
    private void OnEnter_CombatRetreatMovement()
    {
        Debug.Log("OnEnter_CombatRetreatMovement");
        // If the combat target has no units left, nothing is set up, and the effect manager and 2D
        // timing fields keep the values of the previous retreat.
        if (m_stackLogicTarget.Units.Count == 0)
            return;

        // The floating message is anchored on the hex that the target stack now occupies.
        WBGameSceneManager.GetSceneManager().m_floatingText.DisplayMessageAtCoord(LocalstringManager.Instance.GetLocalstring("WB000TRACRT023"), string.Empty, WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(m_stackLogicTarget.GetCoordinates()).gameObject.transform.position, Color.white);

        UnitManager unitManager = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager;
        m_retreatStackEffectManager = unitManager.m_unitStacks[m_currentRetreatStack].GetComponent<UnitStack>().m_graphicStack.GetComponent<StackGraphic>().m_effect.GetComponent<EffectManager>();

        // The origin is the target's position before combat; the destination is the retreating
        // stack's current logic coordinates.
        MapCoordinate originPosition = m_stackTargetOriginalPosition;
        MapCoordinate destPosition = m_currentRetreatStack.GetCoordinates();

        HexagonLogic hexOriginLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().LogicMap.GetHexagonByGridCoord(originPosition);
        HexagonLogic hexDestLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().LogicMap.GetHexagonByGridCoord(destPosition);

        // Elevations are ints, so the difference can be negative. Below zero means
        // the destination is lower.
        int deltaHeight = hexDestLogic.m_elevation - hexOriginLogic.m_elevation;
        string animUpDownRetreat = string.Empty;

        // The suffix encodes the turn relative to the original facing. One orientation step up,
        // wrapping from the last value to zero, gives _L. One step down gives _R; it is computed
        // as adding Num - 1 so the result stays non-negative. For example, original orientation 0
        // gives _L for orientation 1 and _R for orientation Num - 1. Any other facing, including
        // an unchanged one, adds no turn suffix.
        if ((int)m_currentRetreatResult.m_destinationOrientation == (((int)m_stackTargetOriginalOrientation + 1) % (int)MapOrientation.Num))
        {
            animUpDownRetreat = "_L";
        }
        else if ((int)m_currentRetreatResult.m_destinationOrientation == (((int)m_stackTargetOriginalOrientation + ((int)MapOrientation.Num - 1)) % (int)MapOrientation.Num))
        {
            animUpDownRetreat = "_R";
        }

        // The height suffix is appended after the turn suffix. A left turn onto a lower hex plays
        // Retreat_L_Down, and a straight retreat on level ground plays plain Retreat.
        if (deltaHeight < 0)
            animUpDownRetreat += "_Down";
        else if (deltaHeight > 0)
            animUpDownRetreat += "_Up";

        if (!(WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera()  || PersistantSceneObjectHandler.Instance.IaRequestSkip))
        {
            m_retreatStackEffectManager.PlayAnimOnce("Retreat" + animUpDownRetreat, null, FxType.None);
        }
        Debug.Log("*** RETREAT ANIM : Retreat" + animUpDownRetreat);

        // Displaying 2D Retreat
        if (WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
        {
            // The 2D slide lasts 0.4 seconds, shortened to 0.125 seconds when the AI has requested
            // a skip.
            m_2DAnimationRetreatTotalTime = 0.4f;

			if(PersistantSceneObjectHandler.Instance.IaRequestSkip)
			{
				m_2DAnimationRetreatTotalTime = 0.125f;
			}

            m_2DAnimationCurrentRetreatTime = 0f;

            UnitStack us = unitManager.UnitStacks[m_currentRetreatStack].GetComponent<UnitStack>();

            // The start position is copied from the graphic stack on entry, and
            // Update_CombatRetreatMovement interpolates from it.
            m_2DAnimationStartPosition = new Vector3(us.gameObject.transform.position.x, us.gameObject.transform.position.y, us.gameObject.transform.position.z);
        }
    }

    /// <summary>
    /// Moves the retreating stack each frame and switches to CombatRetreatHitOrDeath when the
    /// movement is over.
    /// </summary>
    private void Update_CombatRetreatMovement()
    {
        bool endMovement = false;
        if (WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
        {
            // Maps the elapsed time onto 0 to 1 over the slide duration and clamps it. With 0.4
            // seconds in total, 0.2 seconds elapsed gives 0.5, and any time past 0.4 gives 1.
            float f_percent = WBMath.Lerp(m_2DAnimationCurrentRetreatTime, 0.0f, m_2DAnimationRetreatTotalTime, 0.0f, 1.0f);
            f_percent = WBMath.Clamp(f_percent, 0.0f, 1.0f);

            // endMovement is decided before the time is advanced, so the frame that reaches 1
            // still moves the stack once more before the state changes.
            endMovement = f_percent == 1.0f;

            MapCoordinate destPosition = m_currentRetreatStack.GetCoordinates();

            GameObject hexGraph = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_mapManager.GetGraphicHexagonByCoord(destPosition);

            if (hexGraph != null)
            {
                // The destination keeps the start height, so only the horizontal position follows
                // the hexagon.
                Vector3 destPos = new Vector3(hexGraph.transform.position.x, m_2DAnimationStartPosition.y, hexGraph.transform.position.z);

                Vector3 finalPos = Vector3.Lerp(m_2DAnimationStartPosition, destPos, f_percent);

                // Walk to the target position
                UnitManager unitManager = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager;

                UnitStack us = unitManager.UnitStacks[m_currentRetreatStack].GetComponent<UnitStack>();

                // The stack does not jump to finalPos. Each frame it covers a fraction
                // Time.deltaTime * 18 of the remaining distance, about 0.3 per frame at 60 frames
                // per second, so it trails the linear target and may still be short when the state
                // ends. CombatRetreatHitOrDeath then places it on the destination or replaces it
                // with the stack already there.
                us.gameObject.transform.position = Vector3.Lerp(us.gameObject.transform.position, finalPos, Time.deltaTime * 60.0f * 0.3f);
            }

            m_2DAnimationCurrentRetreatTime += Time.deltaTime;

            if (endMovement)
            {
                m_actionManagerStateMachine.SetState((int)ActionStates.CombatRetreatHitOrDeath);
            }

        }
        else
        {
            // In 3D the graphic is not moved here; the state waits for the Retreat animation
            // started on entry to stop, or for an AI skip.
            if (!m_retreatStackEffectManager.IsAnimate() || PersistantSceneObjectHandler.Instance.IaRequestSkip)
            {
                m_actionManagerStateMachine.SetState((int)ActionStates.CombatRetreatHitOrDeath);
            }
        }
    }

    private void OnExit_CombatRetreatMovement()
    {

    }

    /// <summary>
    /// Handles a surrendering stack. A retreat flag is shown above it and a message on its hex, and
    /// its graphic stack is removed at once while the flag stays visible.
    /// </summary>
    private void OnEnter_CombatRetreatSurrender()
    {
        Debug.Log("OnEnter_CombatRetreatSurrender");

        UnitManager unitManager = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager;

        UnitStack unitDead = unitManager.UnitStacks[m_currentRetreatStack].GetComponent<UnitStack>();
        // The flag position is read before the stack is destroyed further down, then lifted by
        // m_retreatFlagOffsetY.
        Vector3 flagPosition = unitDead.transform.position;

        flagPosition.y += m_retreatFlagOffsetY;
		unitManager.DisplayFlagRetreat(flagPosition);

        m_retreatDisplayTimer = 0.0f;

        WBGameSceneManager.GetSceneManager().m_floatingText.DisplayMessageAtCoord(LocalstringManager.Instance.GetLocalstring("WB000TRACRT025"), null, WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(m_currentRetreatStack.GetCoordinates()).gameObject.transform.position, Color.white);

        unitManager.RemoveStack(unitDead);
        unitDead.Destroy();

        // The surrender meter rises only when the surrender happens during the player's turn.
        if (WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().IsPlayerTurn())
        {
            WBProfileManager.Instance.CurrentProfile.IncreaseAchievementMeter(WBProfile.WBAchievementsMeters.AM_Surrender);
        }
    }

    private void Update_CombatRetreatSurrender()
    {
        // The timer is checked before it is advanced, so the flag stays up for slightly longer
        // than m_retreatDisplayFlagDuration. In 2D or with an AI skip, the state ends on its first
        // update.
        if (m_retreatDisplayTimer > m_retreatDisplayFlagDuration || WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera() || PersistantSceneObjectHandler.Instance.IaRequestSkip)
        {
            m_actionManagerStateMachine.SetState((int)ActionStates.CombatStartRetreat);
        }

        m_retreatDisplayTimer += Time.deltaTime;
    }

    /// <summary>
    /// The flag shown on entry is hidden on leaving, whatever caused the exit.
    /// </summary>
    private void OnExit_CombatRetreatSurrender()
    {
		UnitManager unitManager = WBGameSceneManager.GetSceneManager ().m_scenarioManager.m_unitManager;
		unitManager.HideFlagRetreat ();
    }
    #endregion

    #region ACTION_MANAGER_START_RETREAT
    private void OnEnter_CombatStartPursuit()
    {
        Debug.Log("OnEnter_CombatStartPursuit");

        //Si on a cliqué pour skipper le combat, le visual doit être master qu'en des frames particulières et donc, hides ici
        WBGameSceneManager.GetSceneManager().m_visualCombatObject.HideAllObject(true);
    }

    /// <summary>
    /// Chooses between the pursuit choice and the planned next state. The pursuit choice is offered
    /// only when m_artificialIntelligenceEnded is set, m_pursuitDisplayList has entries and
    /// m_pursuitDone is false; otherwise the state machine moves to the state planned earlier.
    /// </summary>
    private void Update_CombatStartPursuit()
    {
        if (m_artificialIntelligenceEnded)
        {
            if (m_pursuitDisplayList.Count > 0 && !m_pursuitDone)
            {
                m_actionManagerStateMachine.SetState((int)ActionStates.CombatPursuitChoice);
            }
            else
            {
                m_actionManagerStateMachine.SetNextStatePlanned();
            }
        }
        else
        {
            m_actionManagerStateMachine.SetNextStatePlanned();
        }

    }

    private void OnExit_CombatStartPursuit()
    {

    }

    /// <summary>
    /// Takes the next retreat to show and puts its graphic back at the combat target's original hex
    /// and facing, so the retreat animation starts from where the target stood.
    /// </summary>
    private void OnEnter_CombatStartRetreat()
    {
        Debug.Log("OnEnter_CombatStartRetreat");


        if (m_retreatDisplayResult.Count > 0)
        {
            // Entries are taken from the end of m_retreatDisplayResult, so retreats are shown last
            // to first. An empty list leaves m_currentRetreatStack null, which
            // Update_CombatStartRetreat treats as the end of all retreats.
            KeyValuePair<StackLogic, RetreatResultAnimation> keyValue = m_retreatDisplayResult[m_retreatDisplayResult.Count - 1];
            m_currentRetreatStack = keyValue.Key;
            m_currentRetreatResult = keyValue.Value;
            m_retreatDisplayResult.Remove(keyValue);
        }
        else
        {
            m_currentRetreatStack = null;
        }

        UnitManager unitManager = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager;

        // A stack without units gets no graphic and no placement, but Update_CombatStartRetreat
        // still dispatches on its retreat result.
        if (m_currentRetreatStack != null && m_currentRetreatStack.Units.Count > 0)
        {
            UnitStack unitStack = null;

            // A logic stack with no graphic yet gets one created, and the combat target's graphic
            // is also reset to its original hex and facing.
            if (!unitManager.UnitStacks.ContainsKey(m_currentRetreatStack))
            {
                unitStack = unitManager.AddNewStack(m_currentRetreatStack);

                if ((m_stackLogicTarget != null) && unitManager.UnitStacks.ContainsKey(m_stackLogicTarget))
                {
                    UnitStack unitStackTarget = unitManager.UnitStacks[m_stackLogicTarget].GetComponent<UnitStack>();

                    if (unitStackTarget != null)
                    {
                        unitStackTarget.transform.position =
                            WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(m_stackTargetOriginalPosition);

                        unitStackTarget.m_graphicStack.transform.eulerAngles =
                            new Vector3(0.0f, MapConstants.GetAngleFromOrientation(m_stackTargetOriginalOrientation), 0.0f);
                    }
                }

            }
            else
            {
                unitStack = unitManager.UnitStacks[m_currentRetreatStack].GetComponent<UnitStack>();
            }

            if (unitStack != null)
            {
                unitStack.transform.position =
                    WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(m_stackTargetOriginalPosition);

                unitStack.m_graphicStack.transform.eulerAngles =
                    new Vector3(0.0f, MapConstants.GetAngleFromOrientation(m_stackTargetOriginalOrientation), 0.0f);

                // The ExcelId of each unit in the stack is appended to the unit manager's
                // MovingUnits list.
                List<string> unitsRetreating = new List<string>();
                unitsRetreating.AddRange(unitStack.LogicStack.Units.Select(unit => unit.ExcelId));
                WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.MovingUnits.AddRange(unitsRetreating);
            }
        }
    }

    /// <summary>
    /// Dispatches the current retreat only once the floating text queue is empty. RUN, HURT and
    /// DEATH results move first; SURRENDER goes to the flag display. Any other result, like an
    /// empty retreat list, ends the retreat phase.
    /// </summary>
    private void Update_CombatStartRetreat()
    {
        if (m_currentRetreatStack != null)
        {
            if (WBGameSceneManager.GetSceneManager().m_floatingText.IsQueueMessageEmpty())
            {
                if (m_currentRetreatResult.m_retreatAction == RetreatResult.RETREAT_RUN ||       
                    m_currentRetreatResult.m_retreatAction == RetreatResult.RETREAT_HURT || 
                    m_currentRetreatResult.m_retreatAction == RetreatResult.RETREAT_DEATH)
                {
                    m_actionManagerStateMachine.SetState((int)ActionStates.CombatRetreatMovement);
                }
                else if (m_currentRetreatResult.m_retreatAction == RetreatResult.RETREAT_SURRENDER)
                {
                    m_actionManagerStateMachine.SetState((int)ActionStates.CombatRetreatSurrender);
                }
                else
                {
                    m_pursuitDone = false;
                    // The result of RetreatEndLogic is kept in m_retreatToUpdateStacks, which
                    // OnEnter_CombatResult consumes; m_pursuitDone is cleared so
                    // CombatStartPursuit may offer a pursuit.
                    m_retreatToUpdateStacks = m_scenarioLogic.RetreatEndLogic();
                    m_actionManagerStateMachine.SetState((int)ActionStates.CombatStartPursuit);
                }
            }
        }
        else // Need update stack after combat done with surrended
        {
            m_pursuitDone = false;
            m_retreatToUpdateStacks = m_scenarioLogic.RetreatEndLogic();
            m_actionManagerStateMachine.SetState((int)ActionStates.CombatStartPursuit);
        }
    }

    private void OnExit_CombatStartRetreat()
    {
    }
    #endregion

    #region ACTION_MANAGER_CONTINUE_TURN

    /// <summary>
    /// Rebuilds the turn from data held in PersistantSceneObjectHandler: turn panel info,
    /// activation points, attacked hexes and per-unit impulsion data. It then shows the units,
    /// resets the camera and starts the solo impulsion.
    /// </summary>
    private void OnEnter_ContinueTurn()
    {
        Debug.Log("ActionManager - ContinueTurn");
        ScenarioLogic sl = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();

        sl.LoadTurnBeginningPanelInfos(sl.ScenarioDatas.PlayerFaction);

        // Load Activation Points
        sl.ActivationPoints = PersistantSceneObjectHandler.Instance.ActivationPoints;

        // Attacked hexes are stored as grid indices. Each one is turned back into a coordinate and
        // then a logic hexagon, which is added together with its index.
        foreach (var index in PersistantSceneObjectHandler.Instance.AttackedHex)
        {
            MapCoordinate cord = sl.LogicMap.GetCoordByGridIndex(index);
            HexagonLogic hex = sl.LogicMap.GetHexagonByGridCoord(cord);

            sl.HexagonAttacked.Add(hex, index);
        }

        // Fill UnitImpulsionData
        foreach (var unit in sl.ScenarioDatas.UnitsList)
        {
            UnitImpulsionData impulsionData = null;
            // Units with no saved entry keep their current impulsion data; only entries that are
            // found and non-null replace it.
            PersistantSceneObjectHandler.Instance.ImpulsionData.TryGetValue(unit.ExcelId, out impulsionData);

            if (impulsionData != null)
            {
                unit.m_unitImpulsionData = impulsionData;
            }
        }

        // The saved impulsion data is cleared after use, so a later restore does not apply it
        // again.
        PersistantSceneObjectHandler.Instance.ImpulsionData.Clear();


        WBGameSceneManager.GetSceneManager().m_meshBakerManager.ShowAllUnits();

        WBGameSceneManager.GetSceneManager().m_cameraController.RestrictCameraCombat(false);
        WBGameSceneManager.GetSceneManager().m_cameraController.SetIngameCameraPositionInstant();

        StartImpulsionSoloGraphic();

		WBGameSceneManager.GetSceneManager().IntroEnded();
    }

    private void Update_ContinueTurn()
    {
        SetSelectionState();
    }

    private void OnExit_ContinueTurn()
    {

    }
    #endregion

    #region ACTION_MANAGER_SHOW_COMBAT_RESULT_STATE
	/// <summary>
	/// Shows the combat result panel, puts the menu bar in combat state and restricts the camera;
	/// the exit handler undoes all three and restores the result hex.
	/// </summary>
	void OnEnter_DisplayCombatResult()
	{
        IngameMenuBar ingameMenuBar = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
        ingameMenuBar.ChangeIngameMenuBarState(IngameMenuBar.IngameMenuBarState.CombatState);

		CombatResultPanel resultPanel = GetPage<CombatResultPanel>(UniSWFPageId.CombatResultPanel);
		resultPanel.DisplayCombatResultPanel(m_combatResult, false);

        // Resets the time spent in this state, which the update uses to ignore clicks during the
        // first 0.2 seconds.
        m_currentTimeInState = 0f;

        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT012");
        WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial("WB000TUTTUT005", false);

        WBGameSceneManager.GetSceneManager().m_cameraController.RestrictCameraCombat(true);
    }

	void Update_DisplayCombatResult()
	{
        CombatResultPanel resultPanel = GetPage<CombatResultPanel>(UniSWFPageId.CombatResultPanel);

        // The state ends when the panel reports it was closed, or on a click after 0.2 seconds.
        // Closed is reset so that the next display does not end immediately.
        if (resultPanel.Closed || (InputManagerUnity.Instance.InputManager.HasClicked && m_currentTimeInState > 0.2f))
        {
            resultPanel.Closed = false;

            SetSelectionState();
        }

        m_currentTimeInState += Time.deltaTime;
	}

	void OnExit_DisplayCombatResult()
	{
        IngameMenuBar ingameMenuBar = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
        ingameMenuBar.ChangeIngameMenuBarState(IngameMenuBar.IngameMenuBarState.DefaultState);
        // m_hexResult is the hexagon found in OnEnter_CombatResult, so CombatResult must have been
        // entered before this state exits.
        m_hexResult.SetMaterial(Hexagon.HexagonTexture.StandardTexture);

        WBGameSceneManager.GetSceneManager().m_hexagonTextureManager.HideTexture(m_hexResult);

        WBGameSceneManager.GetSceneManager().m_cameraController.RestrictCameraCombat(false);

        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT005");

        CombatResultPanel resultPanel = GetPage<CombatResultPanel>(UniSWFPageId.CombatResultPanel);
        resultPanel.HideCombatResultPanel();
	}
    #endregion
    #region ACTION_MANAGER_END_GAME

    /// <summary>
    /// Finishes the scenario. It decides the commander achievement, picks the scenario to highlight
    /// on return and computes XP on a win. It then opens the journal ending panel and records the
    /// victory in the profile, which is saved.
    /// </summary>
    private void OnEnter_EndGame()
    {
        HandleFlurryEndInformation();

        bool achievementSuccess = false;
        // The flag turns true if any player stack, excluding cargo, holds a commander unit.
        foreach(var SLStack in m_scenarioLogic.GetStacks(StackGetterFlags.PLAYER_ONLY | StackGetterFlags.EXCLUDE_CARGO))
        {
            foreach(var item in SLStack.Units)
            {
                if (SLStack.IsUnitCommander(item))
                {
                    achievementSuccess = true;
                }
            }
        }

        // The flag goes back to false if any lost unit has the commander role, so the meter rises
        // only when a commander is on the map and none was lost.
        foreach (var LostUnit in m_scenarioLogic.ScenarioDatas.LostUnits)
        {
            if (m_scenarioLogic.ParametersData.GetParameterInt(LostUnit.ExcelId, (int)UnitDataParameterId.ROLE) == (int)UnitDataRoleId.ComId)
            {
                achievementSuccess = false;
            }
        }

        if (achievementSuccess)
            WBProfileManager.Instance.CurrentProfile.IncreaseAchievementMeter(WBProfile.WBAchievementsMeters.AM_GeosiegeCompleted);

        PersistantSceneObjectHandler sceneObjectHandler = PersistantSceneObjectHandler.Instance;

        // Characters 5 to 7 of the scenario ExcelId are kept; the id must be at least eight
        // characters long, or Substring throws.
        sceneObjectHandler.scenarioToHighLight = m_scenarioLogic.ScenarioDatas.ExcelId.Substring(5, 3);

        Debug.Log("ActionManager - EndGame");
        m_scenarioLogic.EndGamePoints();

		m_journalPanel = (JournalPanel)GUIManager.Instance.GetPage(UniSWFPageId.JournalPanel);
        m_journalPanel.Closed = false;

        // XP and the animation flag are reset before ComputeXp may set m_finalXP, so a loss leaves
        // XP at zero and Update_EndGame adds nothing.
        m_finalXP = 0f;
        m_playXPAnimation = false;

        // PAGE TO LOAD
        if (PersistantSceneObjectHandler.Instance.MultiplayerGame)
            sceneObjectHandler.pageToLoadOnPortal = UniSWFPageId.PortalMulti_MyGamePanel;
        else
            sceneObjectHandler.pageToLoadOnPortal = UniSWFPageId.ScenarioChoicePanel;

        // Music
        GUIManager.Instance.m_ambientSound.StartEndMusic(m_scenarioLogic.GetVictoryType());

        if ((m_scenarioLogic.GetVictoryType() == ScenarioLogic.EndGameType.PlayerVictory) ||
            (m_scenarioLogic.GetVictoryType() == ScenarioLogic.EndGameType.PlayerVictoryPointsPlayer) ||
            (m_scenarioLogic.GetVictoryType() == ScenarioLogic.EndGameType.PlayerVictoryPointsIA))
        {
            PersistantSceneObjectHandler.Instance.m_won = true;

            // Compute the scenario to highlight
            if (sceneObjectHandler.battleMode == BattleModes.BM_Tutorial)
            {
                // Characters 2 to 4 of BattleName select the list of scenarios in this mode.
                List<string> allScenarioInMode = PortalHelper.Instance.getScenarioList(sceneObjectHandler.battleMode, m_scenarioLogic.BattleName.Substring(2, 3), sceneObjectHandler.PlayerFaction);

                // If the current scenario is found and a next one exists, the next one is
                // highlighted. In a list of three, index 1 highlights index 2, while index 2 keeps
                // the current scenario. IndexOf returns -1 when the scenario is absent, so the
                // first entry would be highlighted.
                int currentScenarioIndex = allScenarioInMode.IndexOf(m_scenarioLogic.ScenarioDatas.ExcelId.Substring(5, 3));
                if (allScenarioInMode.Count > (currentScenarioIndex + 1))
                {
                    sceneObjectHandler.scenarioToHighLight = allScenarioInMode[currentScenarioIndex + 1];
                }
            }

            // ComputeXp runs before AddOrUpdateScenarioVictory below, so it reads the record left
            // by an earlier play of this scenario and faction, not by this one.
            ComputeXp();
        }


        m_journalPanel.DisplayScenarioEndingPanel();


        // Music
        GUIManager.Instance.m_ambientSound.StartJournalEndGameMusic();

        // Fill infos
        string scenarioId = m_scenarioLogic.ScenarioDatas.ExcelId + ScenarioLogic.GetFactionKey(m_scenarioLogic.ScenarioDatas.PlayerFaction);
        // The victory point difference is cast to int, which drops its fractional part.
        ScenarioVictory scenarioVictory = new ScenarioVictory(scenarioId, 
            (int)m_scenarioLogic.GetVictoryPointsDifference(), 
            m_scenarioLogic.GetVictoryType());

        if (WBProfileManager.Instance.CurrentProfile != null)
        {
            WBProfileManager.Instance.CurrentProfile.AddOrUpdateScenarioVictory(scenarioVictory);

            if ((scenarioVictory.VictoryType == GameRules.ScenarioLogic.EndGameType.PlayerVictoryPointsIA) ||
            (scenarioVictory.VictoryType == GameRules.ScenarioLogic.EndGameType.PlayerVictoryPointsPlayer) ||
            (scenarioVictory.VictoryType == GameRules.ScenarioLogic.EndGameType.PlayerVictory))
            {
                WBProfileManager.Instance.CurrentProfile.IncreaseAchievementMeter(WBProfile.WBAchievementsMeters.AM_ScenariosWinned);

                // A win counts as without loss when it was an immediate victory or when no enemy
                // stacks remain.
                if ((m_scenarioLogic.IsEndGame_ImmediateVictory())
                    || (m_scenarioLogic.GetStacks(StackGetterFlags.ENEMY_ONLY).Count == 0))
                {
                    WBProfileManager.Instance.CurrentProfile.IncreaseAchievementMeter(WBProfile.WBAchievementsMeters.AM_VictoryWithoutLoss);
                }

                // The last character of the scenario id is dropped; this strips the faction key
                // only when that key is one character long.
                string excelId = scenarioVictory.ScenarioId.Substring(0, scenarioVictory.ScenarioId.Length - 1);
                BattleModes battleMode = PortalHelper.Instance.GetBattleModefromScenario(excelId, m_scenarioLogic.ScenarioDatas.PlayerFaction);

                switch (battleMode)
                {
                    case BattleModes.BM_Campaign:
                        WBProfileManager.Instance.CurrentProfile.IncreaseAchievementMeter(WBProfile.WBAchievementsMeters.AM_VictoryCampaign);
                        break;
                    case BattleModes.BM_SoloClassic:
                        WBProfileManager.Instance.CurrentProfile.IncreaseAchievementMeter(WBProfile.WBAchievementsMeters.AM_VictoryBattle);
                        break;
                    case BattleModes.BM_Tutorial:
                        //  DO NOTHING
                        break;
                    default:
                        break;
                }
            }

            // The profile is saved locally and also passed to WBClientListener.
            WBProfileManager.Instance.SaveCurrentProfile();
            WBClientListener.Instance.SaveProfile(WBProfileManager.Instance.CurrentProfile);
            Debug.Log("[OnEnter_EndGame] SaveProfile");
        }
    }

    /// <summary>
    /// Sets m_finalXP for a win. With a stored record for this scenario and faction, XP is the
    /// basic amount from the record and the player score, plus a victory-type amount, plus in
    /// multiplayer an amount based on both players' grades. Without a record, the player score is
    /// used as it is.
    /// </summary>
    private void ComputeXp()
    {
        float playerScore = m_scenarioLogic.GetPlayerScore();

        ScenarioVictory victoryInfo;
        if(WBProfileManager.Instance.CurrentProfile.ScoreList.TryGetValue(m_scenarioLogic.ScenarioDatas.ExcelId + ScenarioLogic.GetFactionKey(m_scenarioLogic.ScenarioDatas.PlayerFaction), out victoryInfo))
        {
            
            float basicXp = GameHelper.GetXpEarned(victoryInfo, playerScore);

            float victoryTypeXp = GameHelper.GetXpFromVictoryType(m_scenarioLogic.GetVictoryType(),basicXp);
            float multiplayerXp = 0f;

            if(PersistantSceneObjectHandler.Instance.MultiplayerGame)
            {
                multiplayerXp = GameHelper.GetXpFromMultiplayer(basicXp, WBProfileManager.Instance.CurrentProfile.Grade, PersistantSceneObjectHandler.Instance.MultiOpponentGrade);
            }

            m_finalXP = basicXp + victoryTypeXp + multiplayerXp;
        }
        else
        {
            m_finalXP = playerScore;
        }
    }

    /// <summary>
    /// Runs the XP step once the journal stops playing; m_playXPAnimation ensures this happens only
    /// once. It also leaves the game when the journal is closed.
    /// </summary>
    private void Update_EndGame()
    {
        if(!m_journalPanel.IsPlaying && !m_playXPAnimation)
        {
            m_playXPAnimation = true;

            if(m_finalXP > 0f)
            {
                // Below grade 20 the XP panel is shown with the rounded amount; at grade 20 or
                // above, the rounded XP is added to the profile directly.
                if(WBProfileManager.Instance.CurrentProfile.Grade < 20)
                {
                    IngameXPPanel ingameXPPanel = (IngameXPPanel)GUIManager.Instance.GetPage(UniSWFPageId.IngameXPPanel);
                    ingameXPPanel.DisplayXPPanel(WBMath.Round(m_finalXP));
                }
                else
                {
                    // When the sum is not below int.MaxValue, Xp is set to int.MaxValue instead.
                    if(WBProfileManager.Instance.CurrentProfile.Xp + WBMath.Round(m_finalXP) < int.MaxValue)
                        WBProfileManager.Instance.CurrentProfile.Xp += WBMath.Round(m_finalXP);
                    else
                        WBProfileManager.Instance.CurrentProfile.Xp = int.MaxValue;
                }
                WBProfileManager.Instance.SaveCurrentProfile();
                WBClientListener.Instance.SaveProfile(WBProfileManager.Instance.CurrentProfile);
            }
        }

        if (m_journalPanel.Closed)
        {
            m_journalPanel.Closed = false;
            // The exit handler is called directly rather than through the state machine; it hides
            // the journal and returns to the portal.
            OnExit_EndGame();
        }
    }

    /// <summary>
    /// Event handler that only closes the pop-up panel; the event argument is not read.
    /// </summary>
    private void RateOrReview(pumpkin.events.CEvent mouseEvent)
    {
        PopUpPanel popUpPanel = GUIManager.Instance.GetPage<PopUpPanel>(UniSWFPageId.PopUpPanel);
        popUpPanel.ClosePopUpPanel();
    }

    private void OnExit_EndGame()
    {
        m_journalPanel.HideJournalPanel();
        BackToPortal();
    }
    #endregion
}
