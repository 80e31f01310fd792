/*
 * Drives stack selection and the map display that goes with it. The per-frame handlers for the
 * enemy-selected and own-selected states read a click in a fixed order: an open detail panel is
 * closed first, and only then is the picked hexagon or stack acted on. A click can lead to
 * movement path display, combat preparation, selecting another stack, or a return to the selection
 * state. When an own stack's selection changes, StackLogic recomputes its hexagon sets, which are
 * copied into the graphic lists kept in fields and tinted; ResetHexagonsTexture undoes the tints
 * and empties those lists. The rotation helpers turn orientation pairs into queued RotationAction
 * objects and one-shot turn clips.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using GameRules;

public partial class ActionManager : MonoBehaviour
{
	public bool IsMapModeEnabled { get; set; }

    /// <summary>
    /// Returns the signed turn from origin to target, wrapped once into [-180, 180]. For example,
    /// origin 300 and target 0 give -300, which becomes +60; origin 0 and target 300 give 300,
    /// which becomes -60. An exact 180 or -180 is left as it is, so both signs can come out.
    /// </summary>
    private float RotationToMake(MapOrientation originOrientation, MapOrientation orientationTarget)
    {
        float rotationAngle = MapConstants.GetAngleFromOrientation(orientationTarget);
        rotationAngle -= MapConstants.GetAngleFromOrientation(originOrientation);

        if (rotationAngle > 180)
            rotationAngle -= 360;
        else if (rotationAngle < -180)
            rotationAngle = 360 + rotationAngle;

        return rotationAngle;
    }

    private string PlayRotationByAngle(UnitStack unitStack, MapOrientation originOrientation, MapOrientation orientationTarget)
    {
        // The float is truncated to int, and only exact multiples of 60 match a case. A zero turn,
        // or any other value, falls to default.
        int rotationAngle = (int)RotationToMake(originOrientation, orientationTarget);

        EffectManager effectManager = unitStack.m_graphicStack.GetComponent<StackGraphic>().m_effect.GetComponent<EffectManager>();

        // The rotation state is set before the clip is chosen, so it stays set even when default
        // stops the animation.
        effectManager.SetState(ActionStates.RotationState);

        // Positive angles pick the "_D" clips and negative ones the "_G" clips. Both signs of 180
        // share a single clip. The clip name is returned, or null when nothing plays.
        switch (rotationAngle)
        {
            case 60:
                effectManager.PlayAnimOnce("60_D", null);
                return "60_D";
            case 120:
                effectManager.PlayAnimOnce("120_D", null);
                return "120_D";
            case 180:
            case -180:
                effectManager.PlayAnimOnce("180_D", null);
                return "180_D";
            case -60:
                effectManager.PlayAnimOnce("60_G", null);
                return "60_G";
            case -120:
                effectManager.PlayAnimOnce("120_G", null);
                return "120_G";
            default:
                effectManager.StopAnim();
                return null;
        }
    }

    /// <summary>
    /// For each stack in targetRotations, builds a RotationAction from its current hexagon, its
    /// unit ids and its start and end orientations. originRotations must hold every key in
    /// targetRotations, or its indexer throws. A stack that occupies no hexagon gets no action.
    /// </summary>
    public void CreateRotationActions(Dictionary<UnitStack, MapOrientation> originRotations, Dictionary<UnitStack, MapOrientation> targetRotations)
    {
        foreach (UnitStack stack in targetRotations.Keys)
        {
            List<string> units = new List<string>();

            // Snapshots the ExcelId of each unit, in stack order, at the time the action is built.
            units.AddRange(stack.LogicStack.Units.Select(x => x.ExcelId));

            if (stack.LogicStack.CurrentOccupiedHexagon != null)
            {
                RotationAction exeRotation = new RotationAction(stack.LogicStack.CurrentOccupiedHexagon.m_gridCoordinates, 
                    units, originRotations[stack], targetRotations[stack]);


                // The same action is registered with the scenario manager, queued in
                // m_rotationActionToPlay, and linked back to its logic stack so it can be matched
                // later.
                WBGameSceneManager.GetSceneManager().m_scenarioManager.AddMultiAction(exeRotation);
                m_rotationActionToPlay.Add(exeRotation);
                m_unitsRotationLinkedStacks.Add(exeRotation, stack.LogicStack);
            }
        }
    }

    //--------------------------------------------------------------------------------------------------------
    #region SelectedStackEnemy
    private void OnEnter_SelectedStackEnemy()
    {
        // Clears every running tutorial, then marks the four selection tutorials as done, before
        // the enemy stack is shown.
        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropAllTutorials();
        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT030");
        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT034");
        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT045");
        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT041");

        // Remembers this stack as the enemy selection. UpdateDisplaySelectedEnemyUnits later
        // resets its effect through this field.
        m_SelectedStackEnemy = m_currentSelectedStack;
        m_currentEffectManager.SetState(ActionStates.SelectedStateEnemy);

        m_stackLogic = m_currentSelectedStack.GetComponent<UnitStack>().LogicStack;

        UnitStackPanel unitStackPanel = (UnitStackPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitStackPanel);

        // The panel shows the stack's contents only when the stack is Visible. Otherwise the panel
        // is hidden, so an unseen enemy stack reveals nothing.
        if (m_SelectedStackEnemy.GetComponent<UnitStack>().LogicStack.Visibility == StackVisibility.Visible)
        {
            unitStackPanel.NewDisplayUnitStack(m_stackLogic);
            
        }
        else
        {
            unitStackPanel.HideUnitStack();
        }

        LaunchAnimationCursor();
    }
    //--------------------------------------------------------------------------------------------------------
    private void Update_SelectedStackEnemy()
    {
        // Refreshes the highlight each frame, which keeps only the current stack showing the
        // enemy-selected effect.
        UpdateDisplaySelectedEnemyUnits(ActionStates.SelectedStateEnemy);

        if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            RaycastHit hit;
            bool hitResult = GetPickingInfo(out hit);

            // A click first closes whichever detail panel is open, checked in this order. Only
            // when none is open does it reach the map.
            if (this.GetPage<UnitDetailsPanel>(UniSWFPageId.UnitDetailsPanel).Root.visible)
            {
                this.GetPage<UnitDetailsPanel>(UniSWFPageId.UnitDetailsPanel).HidePanel();
            }
            else if (this.GetPage<AirUnitDetailsPanel>(UniSWFPageId.AirUnitDetailsPanel).Root.visible)
            {
                this.GetPage<AirUnitDetailsPanel>(UniSWFPageId.AirUnitDetailsPanel).HideAirUnitDetails();
            }
            else if (this.GetPage<UnitMaterialPanel>(UniSWFPageId.UnitMaterialPanel).Root.visible)
            {
                this.GetPage<UnitMaterialPanel>(UniSWFPageId.UnitMaterialPanel).HidePanel();
            }
            else if (hitResult == true)
            {
                // The terrain readout updates for any picked hexagon, whether or not a stack is on
                // it.
                Hexagon pickedHexagon = GetHexPicked(hit);

                if (pickedHexagon != null)
                    this.GetPage<IngameMenuBar>(UniSWFPageId.IngameMenuBar).UpdateTerrain(pickedHexagon.m_logicHexagon);

                GameObject pickedStack = GetStackPicked(hit);

                // A new stack is selected only if it can be selected and differs from the current
                // one. Clicking the same stack again, or empty ground, deselects.
                if (CanSelectStack(pickedStack) && pickedStack != m_currentSelectedStack)
                {
                    SelectStack(pickedStack);
                    // Ownership is decided by comparing the scenario's active faction with the
                    // picked stack's faction.
                    m_ownStackSelected = (WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ScenarioDatas.ActiveFaction == m_currentSelectedStack.GetComponent<UnitStack>().LogicStack.GetStackFaction());

                    if (m_ownStackSelected)
                    {
                        m_currentEffectManager.SetState(ActionStates.SelectedStateMine);
                        m_currentTargetHexagon = null;
                        UnitStackPanel unitStackPanel = (UnitStackPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitStackPanel);

                        unitStackPanel.NewDisplayUnitStack(m_stackLogic);

                        GUIManager.Instance.m_soundGUIManager.PlayGUISound(GUISoundConstants.SoundType.CARD_OPEN, 0f);

                        ResetObjectivesHexagonsTexture();

                        // An own stack goes to SelectedStateMine through the intermediate state,
                        // so the own-stack entry code runs for it.
                        m_actionManagerStateMachine.SetStateWithIntermediateState(
                            (int)ActionStates.SelectedStateMine,
                            (int)ActionStates.IntermediateState);
                    }
                    else
                    {
                        // Moves the enemy highlight from the old stack to the new one before the
                        // enemy state is set again for it.
                        UpdateDisplaySelectedEnemyUnits(ActionStates.SelectedStateEnemy);

                        m_actionManagerStateMachine.SetState(
                            (int)ActionStates.SelectedStackEnemy, true);
                    }
                }
                else
                {
                    m_currentEffectManager.SetState(ActionStates.SelectionState);
                    DeselectStack();

                    // Moves the empty cursor to the clicked hexagon. This value can be null when
                    // the ray missed the hex grid.
                    UpdateEmptyCursorPosition(pickedHexagon);
                    SetSelectionState();
                }
            }
            else
            {
                // A click whose ray hit nothing deselects and returns to the selection state.
                m_currentEffectManager.SetState(ActionStates.SelectionState);
                DeselectStack();

                SetSelectionState();
            }
        }

        // While the debug next-impulse flag is set, each frame deselects and returns to the
        // selection state, whatever was clicked.
        if (PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick == true)
        {
            m_currentEffectManager.SetState(ActionStates.SelectionState);
            DeselectStack();

            SetSelectionState();
        }
    }
    //--------------------------------------------------------------------------------------------------------
    private void OnExit_SelectedStackEnemy()
    {
    }

    //--------------------------------------------------------------------------------------------------------
    private void UpdateDisplaySelectedEnemyUnits(ActionStates act)
    {
        // Puts the enemy stack's effect back to SelectionState, then applies act to the current
        // stack. When both are the same stack, the second SetState wins.
        if (m_currentSelectedStack == null)
            return;

        m_currentEffectManager = m_SelectedStackEnemy.GetComponent<UnitStack>().m_graphicStack.GetComponent<StackGraphic>().m_effect.GetComponent<EffectManager>();
        // The Unity object test catches a missing effect component as well as a destroyed one.
        if (m_currentEffectManager)
            m_currentEffectManager.SetState(ActionStates.SelectionState);

        m_currentEffectManager = m_currentSelectedStack.GetComponent<UnitStack>().m_graphicStack.GetComponent<StackGraphic>().m_effect.GetComponent<EffectManager>();
        m_currentEffectManager.SetState(act);
    }

    #endregion

    //-------------------------------------------------------------------------------------------------------
    #region SelectedStateMine

    //-------------------------------------------------------------------------------------------------------
    private void OnEnter_SelectedStateMine()
    {
        Debug.Log("OnEnter_SelectedStateMine");
        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT030");
        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT034");
        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT045");
        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT041");

        WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial("WB000TUTTUT016");

        // The four graphic lists start empty, so the conversion done by UpdateDisplaySelectedUnits
        // builds them from scratch.
        m_currentAvailableGraphicHexagons.Clear();
        m_currentStratAvailableGraphicHexagons.Clear();
        m_currentVisibleZocGraphicHexagons.Clear();
        m_currentTargetableGraphicHexagons.Clear();

        ResetObjectivesHexagonsTexture();
        // Zero-attack units are dropped from the selection before the display step, so the
        // highlights are worked out for the trimmed selection.
        LimitUnitSelectionZeroAttack();
        UpdateDisplaySelectedUnits();

        LaunchAnimationCursor();

        // Applies to non-naval stacks of one or two units. A single unit always gets tutorial 023;
        // a pair gets it only after tutorial 025 is in the profile.
        if (m_stackLogic.Units.Count < 3 && !m_stackLogic.IsStackNaval())
        {
            if ((m_stackLogic.Units.Count != 1 && WBProfileManager.Instance.CurrentProfile.TutorialsDone.Contains("WB000TUTTUT025")) || m_stackLogic.Units.Count == 1)
            {
                WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial("WB000TUTTUT023");
            }
        }

        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT001");

        // Reads the targetable list filled during UpdateDisplaySelectedUnits. It is still empty if
        // that step did not recompute.
        bool hasTargets = m_currentTargetableGraphicHexagons.Count > 0;

        // The attack tutorial is offered once, while targets exist. Otherwise the general tutorial
        // 002 starts.
        if (hasTargets && !WBProfileManager.Instance.CurrentProfile.TutorialsDone.Contains("WB000TUTTUT003"))
        {
            WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial("WB000TUTTUT003");
        }
        else
        {
            WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial(TutorialsID.WB000TUTTUT002);
        }
    }
    //-------------------------------------------------------------------------------------------------------
    private void Update_SelectedStateMine()
    {
        // Without a selected stack there is nothing to update or click against.
        if (m_currentSelectedStack == null)
            return;

        StackLogic stack = m_currentSelectedStack.GetComponent<UnitStack>().LogicStack;

        UpdateDisplaySelectedUnits();

        // Debug aid: pressing Z logs each profiler entry's total time.
        if (UnityEngine.Input.GetKeyDown("z"))
        {
            foreach (KeyValuePair<string, long> kvp in WBProfilerManager.Instance.CpuProfilerResultTotalTimeList)
            {
                Debug.Log(kvp.Key + " -> " + kvp.Value);
            }
        }

        if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT015");
            RaycastHit hit;
            // The pick result is not checked here. hit is used by the branches below, and
            // GetHexPicked or GetStackPicked can return null.
            GetPickingInfo(out hit);

            if (this.GetPage<UnitDetailsPanel>(UniSWFPageId.UnitDetailsPanel).Root.visible)
            {
                this.GetPage<UnitDetailsPanel>(UniSWFPageId.UnitDetailsPanel).HidePanel();
            }
            else if (this.GetPage<AirUnitDetailsPanel>(UniSWFPageId.AirUnitDetailsPanel).Root.visible)
            {
                this.GetPage<AirUnitDetailsPanel>(UniSWFPageId.AirUnitDetailsPanel).HideAirUnitDetails();
            }
            else if (this.GetPage<UnitMaterialPanel>(UniSWFPageId.UnitMaterialPanel).Root.visible)
            {
                this.GetPage<UnitMaterialPanel>(UniSWFPageId.UnitMaterialPanel).HidePanel();
            }
            else if (m_currentSelectedStack != null)
            {
                // The picked hexagon and stack are stored in fields, so the movement and combat
                // states can read them.
                m_selectedHex = GetHexPicked(hit);
                m_currentTargetStack = GetStackPicked(hit);

                //Is Within Normal movement Range
                if (m_selectedHex != null &&
                    (stack.AvailablesHexagons.Contains(m_selectedHex.m_logicHexagon) ||
                    stack.StratAvailablesHexagons.Contains(m_selectedHex.m_logicHexagon) ||
                    stack.VisibleZocHexagons.Contains(m_selectedHex.m_logicHexagon)))
                {
                    //Units Are Active
                    if (stack.ScenarioLogic.ActivationPoints >= stack.GetUnactivatedUnitsCountInSelection() &&
                        stack.SelectedUnits.Count > 0 &&
                        stack.IsSelectedAvailable())
                    {
                        // Movement needs enough activation points for the unactivated units in the
                        // selection. It also needs either some points left or fewer unactivated
                        // selected units than units in the stack. For example, 0 points with 2
                        // already activated units selected from 3 gives 0 >= 0 and 0 < 3, so the
                        // move is allowed.
                        if (stack.ScenarioLogic.ActivationPoints > 0 ||
                            stack.GetUnactivatedUnitsCountInSelection() < stack.Units.Count)
                        {
                            m_actionManagerStateMachine.SetState(
                            (int)ActionStates.MovementPathDisplay);
                        }
                    }
                }
                else if (m_selectedHex != null &&
                         (stack.ScenarioLogic.ActivationPoints > 0 ||
                         stack.GetUnactivatedUnitsCountInSelection() < stack.Units.Count) &&
                         m_currentTargetStack != null &&
                         WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ScenarioDatas.ActiveFaction != m_currentTargetStack.GetComponent<UnitStack>().LogicStack.GetStackFaction() &&
                         stack.SelectedUnits.Count > 0 &&
                         m_currentSelectedStack.GetComponent<UnitStack>().LogicStack.GetUnitAttackRange(m_currentSelectedStack.GetComponent<UnitStack>().LogicStack.SelectedUnits[0]) >= m_currentSelectedStack.GetComponent<UnitStack>().LogicStack.CurrentOccupiedHexagon.m_gridCoordinates.DistanceTo(m_selectedHex.m_logicHexagon.m_gridCoordinates))
                {
                    //Is Within attack range
                    if (stack.ScenarioLogic.GetTargetableHexagons(stack).Contains(m_selectedHex.m_logicHexagon))
                    {
                        // Reached when an enemy stack is clicked within the first selected unit's
                        // attack range, measured as grid distance from the occupied hexagon, and
                        // its hexagon is in the scenario's targetable set.
                        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT003");

                        UnitCombatPanel unitCombatPanel = (UnitCombatPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitCombatPanel);

                        // Combat preparation starts only while the combat panel is hidden. A click
                        // while it is shown does nothing here.
                        if (unitCombatPanel.IsHidden())
                        {
                            // The first argument tells combat preparation whether the selection
                            // holds only support units.
                            SetCombatPreparationState(stack.OnlySupportsAreSelected(), true);
                        }
                    }
                    else
                    {
                        // The enemy is within distance but not in the targetable set, so only a
                        // timed message is shown.
                        GUIManager.Instance.DisplayIngameMessage("WB000TRAUCT011", "WB000TRAUCT012", 3.0f);
                    }
                }
                else
                {
                    // Every other click: a different stack, empty ground, or a hexagon outside the
                    // highlighted sets.
                    GameObject pickedStack = GetStackPicked(hit);

                    if (pickedStack != m_currentSelectedStack)
                    {
                        // The old stack is deselected before any new stack is picked, so at most
                        // one stack stays highlighted.
                        DeselectStack();

                        Hexagon pickedHexagon = GetHexPicked(hit);

                        IngameMenuBar ingameMenuBarPage = this.GetPage<IngameMenuBar>(UniSWFPageId.IngameMenuBar);
                        // Unity's null test lets the terrain readout be skipped when there is no
                        // menu bar or no picked hexagon.
                        if (ingameMenuBarPage && pickedHexagon)
                        {
                            ingameMenuBarPage.UpdateTerrain(pickedHexagon.m_logicHexagon);
                        }

                        // Map mode blocks selecting a new stack, so the click acts like a click on
                        // empty ground.
                        if (CanSelectStack(pickedStack) && !IsMapModeEnabled)
                        {
                            SelectStack(pickedStack);
                            // Uses the stack set by SelectStack, compared with the active faction.
                            m_ownStackSelected = (WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ScenarioDatas.ActiveFaction == m_currentSelectedStack.GetComponent<UnitStack>().LogicStack.GetStackFaction());

                            if (m_ownStackSelected)
                            {
                                m_currentEffectManager.SetState(ActionStates.SelectedStateMine);

                                //Desselect target
                                m_currentTargetHexagon = null;

                                UnitStackPanel unitStackPanel = (UnitStackPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitStackPanel);

                                unitStackPanel.NewDisplayUnitStack(m_stackLogic);

                                ResetObjectivesHexagonsTexture();

                                m_actionManagerStateMachine.SetStateWithIntermediateState(
                                    (int)ActionStates.SelectedStateMine,
                                    (int)ActionStates.IntermediateState);

                            }
                            else
                            {
                                m_actionManagerStateMachine.SetState(
                                    (int)ActionStates.SelectedStackEnemy);

                            }

                            // Plays for both own and enemy selections.
                            GUIManager.Instance.m_soundGUIManager.PlayGUISound(GUISoundConstants.SoundType.CARD_OPEN, 0f);
                        }
                        else
                        {
                            m_currentEffectManager.SetState(ActionStates.SelectionState);
                            UpdateEmptyCursorPosition(pickedHexagon);

                            SetSelectionState();

                        }
                    }
                    else
                    {
                        // Clicking the selected stack again deselects it, which toggles the
                        // selection off.
                        DeselectStack();
                        m_currentEffectManager.SetState(ActionStates.SelectionState);

                        Hexagon pickedHexagon = GetHexPicked(hit);
                        UpdateEmptyCursorPosition(pickedHexagon);

                        SetSelectionState();
                    }
                }
            }
        }

        // Same debug escape as in the enemy state, checked every frame.
        if (PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick == true)
        {
            m_currentEffectManager.SetState(ActionStates.SelectionState);
            DeselectStack();

            SetSelectionState();
        }
    }
    //-------------------------------------------------------------------------------------------------------
    private void OnExit_SelectedStateMine()
    {
        Debug.Log("OnExit_SelectedStateMine");

        // Leaving the own-stack state drops the attack tutorial and marks the 016 and 019
        // tutorials as done.
        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT003");

        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT016");
        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT019");
    }

    //-------------------------------------------------------------------------------------------------------
    #endregion

    #region HelpersLocal

    //-------------------------------------------------------------------------------------------------------
    public void ResetHexagonsTexture()
    {
        // Puts every highlighted hexagon back to the standard texture, then empties all four
        // lists. A hexagon held in more than one list is simply reset more than once.
        foreach (Hexagon hex in m_currentAvailableGraphicHexagons)
        {
            hex.SetMaterial(Hexagon.HexagonTexture.StandardTexture);
        }

        foreach (Hexagon hex in m_currentVisibleZocGraphicHexagons)
        {
            hex.SetMaterial(Hexagon.HexagonTexture.StandardTexture);
        }

        foreach (Hexagon hex in m_currentStratAvailableGraphicHexagons)
        {
            hex.SetMaterial(Hexagon.HexagonTexture.StandardTexture);
        }

        foreach (Hexagon hex in m_currentTargetableGraphicHexagons)
        {
            hex.SetMaterial(Hexagon.HexagonTexture.StandardTexture);
        }

        m_currentAvailableGraphicHexagons.Clear();
        m_currentVisibleZocGraphicHexagons.Clear();
        m_currentStratAvailableGraphicHexagons.Clear();
        m_currentTargetableGraphicHexagons.Clear();
    }

    /// <summary>
    /// These four setters only retint what the lists hold. UpdateDisplaySelectedUnits calls them in
    /// the order move, ZOC, strategic, attack, so a hexagon in several lists ends with the last
    /// tint applied.
    /// </summary>
    void SetAvailableHexagonsTexture()
    {
        foreach (Hexagon hex in m_currentAvailableGraphicHexagons)
        {
            hex.SetMaterial(Hexagon.HexagonTexture.MoveTexture);
        }
    }

    void SetZocVisibleHexagonsTexture()
    {
        foreach (Hexagon hex in m_currentVisibleZocGraphicHexagons)
        {
            hex.SetMaterial(Hexagon.HexagonTexture.ZocTexture);
        }
    }

    void SetStratAvailableHexagonsTexture()
    {
        foreach (Hexagon hex in m_currentStratAvailableGraphicHexagons)
        {
            hex.SetMaterial(Hexagon.HexagonTexture.StrategicMoveTexture);
        }
    }

    void SetTargetableHexagonsTexture()
    {
        foreach (Hexagon hex in m_currentTargetableGraphicHexagons)
        {
            hex.SetMaterial(Hexagon.HexagonTexture.AttackTexture);
        }
    }

    /// <summary>
    /// Restores one hexagon's texture from the stack's sets, checked by priority: move, then
    /// strategic, then ZOC, then attack, else standard. The Hexagon component sits on the parent of
    /// the object the map manager returns.
    /// </summary>
    Hexagon SetHexagonTextureByContains(MapCoordinate coords, StackLogic stack)
    {
        GameObject target = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(coords);
        Hexagon hexagonTarget = target.transform.parent.GetComponent<Hexagon>();

        if (stack.AvailablesHexagons.Contains(hexagonTarget.m_logicHexagon))
        {
            hexagonTarget.SetMaterial(Hexagon.HexagonTexture.MoveTexture);
        }
        else if (stack.StratAvailablesHexagons.Contains(hexagonTarget.m_logicHexagon))
        {
            hexagonTarget.SetMaterial(Hexagon.HexagonTexture.StrategicMoveTexture);
        }
        else if (stack.VisibleZocHexagons.Contains(hexagonTarget.m_logicHexagon))
        {
            hexagonTarget.SetMaterial(Hexagon.HexagonTexture.ZocTexture);
        }
        else if (stack.ScenarioLogic.GetTargetableHexagons(stack).Contains(hexagonTarget.m_logicHexagon))
        {
            hexagonTarget.SetMaterial(Hexagon.HexagonTexture.AttackTexture);
        }
        else
        {
            hexagonTarget.SetMaterial(Hexagon.HexagonTexture.StandardTexture);
        }

        return hexagonTarget;
    }

    /// <summary>
    /// Before a new target is recorded, the old target's texture is rebuilt from the selected
    /// stack's sets. The new target's own texture is not changed here. This needs
    /// m_currentSelectedStack whenever a previous target is set.
    /// </summary>
    void SetHexagonTargetTexture(MapCoordinate coords)
    {
        if (m_currentTargetHexagon != null)
        {
            StackLogic stack = m_currentSelectedStack.GetComponent<UnitStack>().LogicStack;
            SetHexagonTextureByContains(m_currentTargetHexagon.m_logicHexagon.m_gridCoordinates, stack);
        }

        GameObject target = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(coords);
        Hexagon hexagonTarget = target.transform.parent.GetComponent<Hexagon>();

        m_currentTargetHexagon = hexagonTarget;
    }

    /// <summary>
    /// Maps each logic hexagon to its graphic Hexagon through its coordinates. The Contains checks
    /// keep each list free of duplicates, even across repeated calls before a reset.
    /// </summary>
    void ConvertLogicToGraphicHexagonLists(StackLogic logicStack)
    {
        foreach (HexagonLogic hex in logicStack.AvailablesHexagons)
        {
            MapCoordinate coords = hex.m_gridCoordinates;
            GameObject target = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(coords);
            Hexagon hexagonTarget = target.transform.parent.GetComponent<Hexagon>();

            if (hexagonTarget != null && !m_currentAvailableGraphicHexagons.Contains(hexagonTarget))
                m_currentAvailableGraphicHexagons.Add(hexagonTarget);
        }

        foreach (HexagonLogic hex in logicStack.VisibleZocHexagons)
        {
            MapCoordinate coords = hex.m_gridCoordinates;
            GameObject target = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(coords);
            Hexagon hexagonTarget = target.transform.parent.GetComponent<Hexagon>();

            if (hexagonTarget != null && !m_currentVisibleZocGraphicHexagons.Contains(hexagonTarget))
                m_currentVisibleZocGraphicHexagons.Add(hexagonTarget);
        }

        foreach (HexagonLogic hex in logicStack.ScenarioLogic.GetTargetableHexagons(logicStack))
        {
            MapCoordinate coords = hex.m_gridCoordinates;
            GameObject target = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(coords);
            Hexagon hexagonTarget = target.transform.parent.GetComponent<Hexagon>();

            if (hexagonTarget != null && !m_currentTargetableGraphicHexagons.Contains(hexagonTarget))
                m_currentTargetableGraphicHexagons.Add(hexagonTarget);
        }
    }

    /// <summary>
    /// Strategic hexagons are converted on their own, because UpdateDisplaySelectedUnits computes
    /// them only when the stack's hexagon has no ZOC for its faction.
    /// </summary>
    void ConvertLogicToGraphicStratHexagonLists(StackLogic logicStack)
    {
        foreach (HexagonLogic hex in logicStack.StratAvailablesHexagons)
        {
            MapCoordinate coords = hex.m_gridCoordinates;
            GameObject target = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(coords);
            Hexagon hexagonTarget = target.transform.parent.GetComponent<Hexagon>();

            if (hexagonTarget != null && !m_currentStratAvailableGraphicHexagons.Contains(hexagonTarget))
                m_currentStratAvailableGraphicHexagons.Add(hexagonTarget);
        }
    }

    //-------------------------------------------------------------------------------------------------------
    void UpdateDisplaySelectedUnits()
    {
        //Update display si le nb unit a changé
        if (m_stackLogic.selectedUnitsHasChange == true)
        {
            // While a movement path is displayed, a selection change sends the machine back to
            // SelectedStateMine through the intermediate state and returns. The flag is left set
            // so the state entered next still sees the change.
            if (m_actionManagerStateMachine.GetState() == (int)ActionStates.MovementPathDisplay)
            {
                m_actionManagerStateMachine.SetStateWithIntermediateState(
                    (int)ActionStates.SelectedStateMine,
                    (int)ActionStates.IntermediateState);
                return;
            }

            // The flag is cleared first, so this rebuild runs once for each change.
            m_stackLogic.selectedUnitsHasChange = false;

            if (m_currentEffectManager)
                m_currentEffectManager.SetState(ActionStates.SelectionState);

            // The stack's graphics are rebuilt before the effect manager is fetched again, which
            // takes it from the updated stack.
            m_currentSelectedStack.GetComponent<UnitStack>().UpdateUnitStack(true);

            m_currentEffectManager = m_currentSelectedStack.GetComponent<UnitStack>().m_graphicStack.GetComponent<StackGraphic>().m_effect.GetComponent<EffectManager>();
            m_currentEffectManager.StopMoveAndIdleEffect();
            m_currentEffectManager.SetState(ActionStates.SelectedStateMine);

            //Needed for safety
            m_stackLogic = m_currentSelectedStack.GetComponent<UnitStack>().LogicStack;

            // The old path is deleted and the old highlights are cleared before anything is
            // recomputed.
            Deletepath();
            ResetHexagonsTexture();

            // Trims the selection to what the activation points can pay for, so the reachable sets
            // below match it.
            LimitUnitSelectionActivationPoints();

            //recalcule chemins disponible
            if (m_stackLogic.SelectedUnits.Count > 0 && (m_stackLogic.IsSelectedAvailable()))
            {
                // Nothing is highlighted when the selection is empty or not available; the
                // textures stay reset.
                m_stackLogic.ComputeAvailableHexagons();
                ConvertLogicToGraphicHexagonLists(m_stackLogic);

                //Set Textures
                SetAvailableHexagonsTexture();

                SetZocVisibleHexagonsTexture();

                // && binds tighter than ||. Strategic moves are computed for a REBEL stack whose
                // hexagon has zocTypeRed NONE, or a WESTERN stack whose hexagon has zocTypeBlue
                // NONE.
                if (m_stackLogic.GetStackFaction() == ScenarioConstants.Faction.REBEL && m_stackLogic.CurrentOccupiedHexagon.zocTypeRed == ZocType.NONE ||
                    m_stackLogic.GetStackFaction() == ScenarioConstants.Faction.WESTERN && m_stackLogic.CurrentOccupiedHexagon.zocTypeBlue == ZocType.NONE)
                {
                    m_stackLogic.ComputeStratAvailableHexagons();
                    ConvertLogicToGraphicStratHexagonLists(m_stackLogic);

                    //Set Strat Textures
                    SetStratAvailableHexagonsTexture();
                }

                // Applied last, so the attack texture wins on any hexagon that is also reachable.
                SetTargetableHexagonsTexture();
            }
        }
    }

    /// <summary>
    /// If at least one unit can attack, non-commander units with zero normal attack are removed
    /// from the selection. For example, with a commander at 0, infantry at 3 and artillery at 0,
    /// only the artillery is removed. If no unit can attack, units with zero normal movement are
    /// removed instead.
    /// </summary>
    public void LimitUnitSelectionZeroAttack()
    {
        bool displayMessage = false;

        bool allUnitIsNormalAttackIsZero = true;
        bool someUnitIsNormalAttackIsZero = false;

        foreach (UnitData unit in m_stackLogic.Units)
        {
            if (m_stackLogic.GetUnitNormalAttack(unit) > 0)
                allUnitIsNormalAttackIsZero = false;

            if (m_stackLogic.GetUnitNormalAttack(unit) == 0 && !m_stackLogic.IsUnitCommander(unit))
                someUnitIsNormalAttackIsZero = true;
        }

        if (!allUnitIsNormalAttackIsZero && someUnitIsNormalAttackIsZero)
        {
            // Walks backwards, so a removal does not shift an entry that has not been visited yet.
            for (int i = m_stackLogic.SelectedUnits.Count - 1; i >= 0; i--)
            {
                UnitData unit = m_stackLogic.SelectedUnits[i];
                if (m_stackLogic.GetUnitNormalAttack(unit) == 0 && !m_stackLogic.IsUnitCommander(unit))
                {
                    m_stackLogic.SelectedUnits.Remove(unit);
                    displayMessage = true;
                }
            }
        }
        else if (allUnitIsNormalAttackIsZero)
        {
            for (int i = m_stackLogic.SelectedUnits.Count - 1; i >= 0; i--)
            {
                UnitData unit = m_stackLogic.SelectedUnits[i];
                if (m_stackLogic.GetUnitNormalMovement(unit) == 0)
                {
                    m_stackLogic.SelectedUnits.Remove(unit);
                    displayMessage = true;
                }
            }
        }

        // Despite its name, the flag only triggers a redisplay of the stack panel; no message is
        // shown.
        if (displayMessage)
        {
            UnitStackPanel unitStackPanel = GUIManager.Instance.GetPage(UniSWFPageId.UnitStackPanel) as UnitStackPanel;
            unitStackPanel.RedisplayUnitStack();
        }
    }

    /// <summary>
    /// Drops the last selected unit until the activation points cover the unactivated units in the
    /// selection. The message is shown once per removal. For example, 1 point with 3 unactivated
    /// units selected removes two units and shows the message twice.
    /// </summary>
    public void LimitUnitSelectionActivationPoints()
    {
        bool displayMessage = false;

        while (m_stackLogic.ScenarioLogic.ActivationPoints < m_stackLogic.GetUnactivatedUnitsCountInSelection())
        {
            m_stackLogic.SelectedUnits.RemoveAt(m_stackLogic.SelectedUnits.Count - 1);
            GUIManager.Instance.DisplayIngameMessage("WB000TRAIGM009", "WB000TRAIGM010", 3);
            displayMessage = true;
        }

        if (displayMessage)
        {
            UnitStackPanel unitStackPanel = GUIManager.Instance.GetPage(UniSWFPageId.UnitStackPanel) as UnitStackPanel;
            unitStackPanel.RedisplayUnitStack();
        }
    }

    #endregion
    //-------------------------------------------------------------------------------------------------------
    #region OnEnterSelectionState

    //-------------------------------------------------------------------------------------------------------
    private void OnEnter_SelectionState()
    {
        // Drops the unit-selection tutorials before the view returns to plain selection.
        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT023");
        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT024");
        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT025");
        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT026");

        Debug.Log("OnEnter_SelectionState");
        // Lifts the combat camera restriction and forgets the selected stack.
        WBGameSceneManager.GetSceneManager().m_cameraController.RestrictCameraCombat(false);
        m_currentSelectedStack = null;

        m_movementPathRenderer.gameObject.SetActive(false);
        DisplayObjectives();

        Debug.Log("CurrentTurn: " + m_scenarioLogic.ScenarioDatas.CurrentTurn + " currentimpulsion: " + m_scenarioLogic.ScenarioDatas.CurrentImpulsion);
        IngameMenuBar ingameMenuBarPage = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
        ingameMenuBarPage.ChangeIngameMenuBarState(IngameMenuBar.IngameMenuBarState.DefaultState);

        // Shows the attacked-hex texture on m_hexResult when a result is waiting to be displayed.
        if (m_haveToDiplayResult == true)
            WBGameSceneManager.GetSceneManager().m_hexagonTextureManager.DisplayTexture(HexagonTextureManager.HexagonTextureType.AttackedHex, m_hexResult, false);

        // Empties the moving-unit list, then forces a full garbage collection.
        WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.MovingUnits.Clear();
        System.GC.Collect();
        
        // Autosaves only in a single-player game during the player's own faction turn, and only
        // after a flagged combat or movement. Both flags are then reset, so each flagged action
        // leads to at most one save.
        if(!PersistantSceneObjectHandler.Instance.MultiplayerGame && m_scenarioLogic.ScenarioDatas.ActiveFaction == m_scenarioLogic.ScenarioDatas.PlayerFaction)
        {
            if(m_saveAfterCombat || m_saveAfterMovement)
            {
                // The label reads as the current turn over the last turn, as both are shown to the
                // player.
                string turnLabel = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().GetCurrentTurnDisplayed() + "/" + WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().GetScenarioEndTurnDisplayed();

                SaveManager.Instance.SaveGame(WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic(), "autosave", System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Day, System.DateTime.Now.Month, System.DateTime.Now.Year, turnLabel);
                m_saveAfterCombat = false;
                m_saveAfterMovement = false;
            }
        }
    }

    #endregion
}
