/*
 * Runs the opponent (AI) turn as a set of enter/update/exit handlers of the action manager's state
 * machine, plus the automatic replenishment and bombing-selection entries. StartState runs the
 * mastermind's root node on a background thread while Update polls a flag; on exit the resulting
 * actions are copied into m_artificialIntelligenceActions. Each entry into MainState takes the
 * front action, and MainState's Update sends it to the attack, movement, replenishment or
 * reinforcement state, which later return to MainState. When the list is empty, play moves to the
 * analysis state, where clicks on hexes show combat results. Shared fields carry the current
 * action, the camera-follow flag, a per-move visibility cache and the temporary renderers,
 * alongside skip and debug flags on PersistantSceneObjectHandler.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using GameRules;
using GameRules.IA;

public partial class ActionManager : MonoBehaviour
{
    /// <summary>
    /// Runs every frame of the analysis state that follows the AI turn. A click on a hex in
    /// m_hexList opens the combat results for that coordinate, either in the choice panel or in the
    /// single-result panel. A click anywhere else, or a panel's own Closed flag, hides the panels.
    /// </summary>
    private void Update_ArtificialIntelligenceAnalyzeTurnState()
    {
        // Marks that this frame's click opened a panel, so the close checks further down do not
        // hide that panel in the same frame.
        bool combatResultRequestHandled = false;
        CombatResultPanel currentPanel = this.GetPage<CombatResultPanel>(UniSWFPageId.CombatResultPanel);
        CombatResultChoicePanel cropanel = this.GetPage<CombatResultChoicePanel>(UniSWFPageId.CombatResultChoicePanel);

        if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            RaycastHit hit;
            if (GetPickingInfo(out hit))
            {
                Hexagon hex = GetHexPicked(hit);

                // Only hexes in m_hexList react, and other clicks fall through to the close logic
                // below. Several combat results can share one grid coordinate, which is why the
                // query can return more than one.
                if (hex != null && m_hexList.Contains(hex))
                {
                    IEnumerable<GameRules.CombatResult> query = (from results in m_combatResultList
                                                                 where results.Coordinate == hex.m_logicHexagon.m_gridCoordinates
                                                                 select results);

                    List<GameRules.CombatResult> combatResults = query.ToList<GameRules.CombatResult>();
                    // For example, two results on the clicked hex open the choice panel listing
                    // both. A visible single-result panel (alpha not 0) is hidden so that only one
                    // panel shows at a time.
                    if (combatResults.Count > 1)
                    {
                        cropanel.DisplayCombatResultChoicePanel(combatResults);
                        if (currentPanel.Root.alpha != 0)
                        {
                            currentPanel.HideCombatResultPanel();
                        }
                    }
                    else
                    {
                        // With one result, only that result is shown and a visible choice panel is
                        // hidden.
                        currentPanel.DisplayCombatResultPanel(combatResults.First(), false);

                        if (cropanel.Root.alpha != 0)
                        {
                            cropanel.HideCombatResultPanel();
                        }
                    }

                    // The tutorial is dropped while a result is on screen and restarted when the
                    // result panel is hidden below.
                    WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT011");
                    combatResultRequestHandled = true;
                }
            }
        }

        if (null != currentPanel)
        {
            // Closed is reset to false right away so that each close request is handled only once.
            if (currentPanel.Closed || (InputManagerUnity.Instance.InputManager.HasClicked && !combatResultRequestHandled))
            {
                Debug.Log("go to HideCombatResultPanel");
                currentPanel.Closed = false;
                currentPanel.HideCombatResultPanel();
                WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial("WB000TUTTUT011");

                // When the single result was opened from the choice list, hiding it shows that
                // list again.
                if (currentPanel.ReopenCombatChoicePanel == true)
                {
                    cropanel.ReDisplayCombatResultChoicePanel();
                }
            }
        }

        if (null != cropanel)
        {
            // Applies the same close rule to the choice panel, with its own Closed flag reset.
            if (cropanel.Closed || (InputManagerUnity.Instance.InputManager.HasClicked && !combatResultRequestHandled))
            {
                cropanel.Closed = false;
                cropanel.HideCombatResultPanel();
            }
        }

        // Debug jump to the end of the turn: both panels, the temporary meshes and the menu bar
        // are reset before going to EndImpulsion.
        if (PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick)
        {
            if (null != cropanel)
            {
                cropanel.Closed = false;
                cropanel.HideCombatResultPanel();
            }

            if (null != currentPanel)
            {
                currentPanel.Closed = false;
                currentPanel.HideCombatResultPanel();
                WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial("WB000TUTTUT011");
            }

            // These renderers were switched on by IA_TemporaryStackMeshesSetVisibility for stacks
            // that were hidden while moving. They are switched back off and the list is emptied.
            // The null check skips Unity objects that have been destroyed since they were added.
            foreach (Renderer r in m_movementTransientRenderers)
            {
                if (r != null)
                {
                    r.enabled = false;
                }
            }
            m_movementTransientRenderers.Clear();

            // The menu bar goes back to its default state and the observation panel is hidden
            // before the jump.
            IngameMenuBar menuBar = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
            menuBar.ChangeIngameMenuBarState(IngameMenuBar.IngameMenuBarState.DefaultState);
            IngameIaTurnPanel ingameIaTurnPanel = (IngameIaTurnPanel)GUIManager.Instance.GetPage(UniSWFPageId.IngameIaTurnPanel);
            ingameIaTurnPanel.HideObservationPhase();

            // The debug flag is cleared before the state change so the jump happens only once.
            PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick = false;
            m_actionManagerStateMachine.SetState((int)ActionStates.EndImpulsion);
        }
    }

    /// <summary>
    /// Puts the standard texture back on every analysis hex and hides the attack texture. The exit
    /// handler of the analysis state calls it.
    /// </summary>
    private void ResetAnalysisHex()
    {
        foreach (Hexagon hex in m_hexList)
        {
            hex.SetMaterial(Hexagon.HexagonTexture.StandardTexture);
        }

        HideAttackTexture();
    }

    private void OnExit_ArtificialIntelligenceAnalyzeTurnState()
    {
        ResetAnalysisHex();
        Debug.Log("OnExit_ArtificialIntelligenceAnalyzeTurnState");
        // The tutorial started during analysis is validated when the state is left.
        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT011");
    }

    private void OnEnter_ArtificialIntelligenceCombatAirUnitsPhase()
    {
        Debug.Log("OnEnter_ArtificialIntelligenceCombatAirUnitsPhase");
        // A fresh helper is built each time this phase is entered, from the current attacker
        // stack, the target stack and both spline parameter sets (normal and bombing).
        m_airUnitCombatHelper = new AirUnitCombatHelper();
        m_airUnitCombatHelper.Initialize(m_currentSelectedStack, m_currentTargetStack, m_airUnitSplineParameters, m_airUnitSplineParameters_bombing);
    }

    private void Update_ArtificialIntelligenceCombatAirUnitsPhase()
    {
        m_airUnitCombatHelper.Update();
        // When the air animation finishes, its ground effects are destroyed and the ground combat
        // continues with the rotation state.
        if (m_airUnitCombatHelper.HasMovementEnded())
        {
            m_airUnitCombatHelper.DestroyGroundFxs();
            LaunchGroundUnitArtificialIntelligenceCombatRotationState();
        }
    }

    private void OnExit_ArtificialIntelligenceCombatAirUnitsPhase()
    {

    }

    private void OnEnter_ArtificialIntelligenceCombatAmbushPhase()
    {
        Debug.Log("OnEnter_ArtificialIntelligenceCombatAmbushPhase");
        // Unlike the air helper, the ambush helper is not recreated here; the one already held in
        // m_ambushCombatHelper starts its animation.
        m_ambushCombatHelper.StartCombatAmbushAnimation();
    }

    private void Update_ArtificialIntelligenceCombatAmbushPhase()
    {
        m_ambushCombatHelper.Update();
        if (m_ambushCombatHelper.IsAmbushEnded())
        {
            // After the ambush, the air-units phase plays only when air units are available and
            // the camera is not in 2D view. Otherwise the ground rotation starts directly, so air
            // animations are never played in 2D.
            if (m_possibleAirUnits.Count > 0 && !WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
            {
                m_actionManagerStateMachine.SetState((int)ActionStates.ArtificialIntelligenceCombatAirUnitsPhase);
            }
            else
            {
                LaunchGroundUnitArtificialIntelligenceCombatRotationState();
            }
        }
    }

    private void OnExit_ArtificialIntelligenceCombatAmbushPhase()
    {

    }

    private void OnEnter_ArtificialIntelligenceEndCombatSkip()
    {
        Debug.Log("OnEnter_ArtificialIntelligenceEndCombatSkip");
        // The combat is finalized at once on entry, and the next Update goes straight to the
        // retreat start.
        m_groundAttackCombatHelper.UpdateEndCombat();
        EndOpponentTurnCombatState();
    }

    private void Update_ArtificialIntelligenceEndCombatSkip()
    {
        // This is used to skip the entire IA turn (debug option)
        m_actionManagerStateMachine.SetState((int)ActionStates.CombatStartRetreat);
    }

    private void OnExit_ArtificialIntelligenceEndCombatSkip()
    {

    }


    /// <summary>
    /// Each entry takes the front action off m_artificialIntelligenceActions and makes it current.
    /// An empty list sets m_artificialIntelligenceEnded instead, which Update reads to finish the
    /// turn.
    /// </summary>
    private void OnEnter_ArtificialIntelligenceMainState()
    {
        Debug.Log("OnEnter_ArtificialIntelligenceMainState");
        if (m_artificialIntelligenceActions.Count > 0)
        {
            m_artificialIntelligenceCurrentAction = m_artificialIntelligenceActions[0];
            m_artificialIntelligenceActions.Remove(m_artificialIntelligenceCurrentAction);
        }
        else
        {
            m_artificialIntelligenceEnded = true;
        }

        // Skip asked
        if (PersistantSceneObjectHandler.Instance.IaRequestSkip)
        {
            // On a skip request, the camera frames the whole scenario area once instead of
            // following each action. The center is the sum of the two corners halved by Divide(2);
            // for example, corners (4,2) and (10,8) give (14,10) and then (7,5).
            IngameCameraController cameraController = WBGameSceneManager.GetSceneManager().m_cameraController;

            if (WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_upCorner != null
                && WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_downCorner != null)
            {
                MapCoordinate centerCoord = new MapCoordinate(WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_upCorner.m_x, WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_upCorner.m_y);
                centerCoord.Add(WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_downCorner);
                centerCoord.Divide(2);

                GameObject centerHex = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(centerCoord);
                if (centerHex != null)
                {
                    Vector3 centerHexPosition = centerHex.transform.position;
                    cameraController.SetTranslationTargetPos(centerHexPosition, new Vector2(0.5f, 0.5f), m_cameraAutomaticMovementDuration);
                }

                // The zoom is derived from the area's span compared with the map size. A span of 6
                // by 6 on a 30 by 20 map gives 0.2 and 0.3, so the zoom target is 0.40 × 0.3 =
                // 0.12.
                float widthFactor = Mathf.Abs(WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_upCorner.m_x - WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_downCorner.m_x);
                float heightFactor = Mathf.Abs(WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_upCorner.m_y - WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_downCorner.m_y);

                float widthFactorPerHex = widthFactor / WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().LogicMap.m_mapWidth;
                float heightFactorPerHex = heightFactor / WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().LogicMap.m_mapHeight;

                float zoomFactor = 0.40f;
                cameraController.SetZoomTarget(zoomFactor * Mathf.Max(widthFactorPerHex, heightFactorPerHex), m_cameraAutomaticMovementDuration);
            }
            else
            {
                // Edit zoom for big map
                MapCoordinate centerCoord = new MapCoordinate(0, 0);
                // Without scenario corners, the camera centers on coordinate (0,0) and uses the
                // fixed 0.40 zoom.
                GameObject centerHex = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(centerCoord);
                if (centerHex != null)
                {
                    Vector3 centerHexPosition = centerHex.transform.position;
                    cameraController.SetTranslationTargetPos(centerHexPosition, new Vector2(0.5f, 0.5f), m_cameraAutomaticMovementDuration);
                }
                float zoomFactor = 0.40f;
                cameraController.SetZoomTarget(zoomFactor, m_cameraAutomaticMovementDuration);
            }

            // Lifts the opponent-turn camera restriction that StartState set, for as long as the
            // skip lasts.
            cameraController.RestrictCameraOpponentTurn(false);
        }
    }

    /// <summary>
    /// Either closes the AI turn, once MainState found no action left, or switches to the state
    /// that plays the current action. Every return here passes through OnEnter again, which is how
    /// the next action gets taken.
    /// </summary>
    private void Update_ArtificialIntelligenceMainState()
    {
        if (m_artificialIntelligenceEnded)
        {
            IngameCameraController cameraController = WBGameSceneManager.GetSceneManager().m_cameraController;
            cameraController.RestrictCameraOpponentTurn(false);

            // Both debug flags are cleared so that neither a skip nor a next-impulsion request
            // raised during the AI turn carries over into the analysis state. That state reads
            // DebugNextImpulsionClick to jump to EndImpulsion.
            PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick = false;
            PersistantSceneObjectHandler.Instance.IaRequestSkip = false;
            IngameIaTurnPanel ingameIaTurnPanel = (IngameIaTurnPanel)GUIManager.Instance.GetPage(UniSWFPageId.IngameIaTurnPanel);
            // Starts the observation phase and brings back the pass button that StartState hid.
            ingameIaTurnPanel.DisplayObservationPhase();

            m_actionManagerStateMachine.SetState((int)ActionStates.ArtificialIntelligenceAnalyzeTurnState);

            IngameMenuBar menuBar = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
            menuBar.ShowPassButton();

            // Forces a full garbage collection and unloads unused Unity assets once, when the
            // whole AI turn is over, not after each action.
            System.GC.Collect();
            Resources.UnloadUnusedAssets();
        }
        else
        {
            switch (m_artificialIntelligenceCurrentAction.ActionType)
            {
                // Combat and the first bombing type both clear m_bombing, and only BOMBING2 sets
                // it before entering the shared attack state.
                case GameRules.WBActionType.WB_ACTION_TYPE_COMBAT:
                    m_bombing = false;
                    m_actionManagerStateMachine.SetState((int)ActionStates.ArtificialIntelligenceAttackState);
                    break;
                case GameRules.WBActionType.WB_ACTION_TYPE_BOMBING:
                    m_bombing = false;
                    m_actionManagerStateMachine.SetState((int)ActionStates.ArtificialIntelligenceAttackState);
                    break;
                case GameRules.WBActionType.WB_ACTION_TYPE_BOMBING2:
                    m_bombing = true;
                    m_actionManagerStateMachine.SetState((int)ActionStates.ArtificialIntelligenceAttackState);
                    break;
                case GameRules.WBActionType.WB_ACTION_TYPE_MOVE:
                    m_actionManagerStateMachine.SetState((int)ActionStates.ArtificialIntelligenceMovementState, true);
                    break;
                case GameRules.WBActionType.WB_ACTION_TYPE_REPLENISHMENT:

                    // Consecutive replenishment actions at the front of the list are gathered into
                    // one batch with the current one. Gathering stops at the first action of
                    // another type. For example, a current R with remaining [R, R, M] gives a
                    // batch of three, and [M] is left.
                    List<ReplenishmentAction> replenishmentActions = new List<ReplenishmentAction>();
                    replenishmentActions.Add((ReplenishmentAction)m_artificialIntelligenceCurrentAction);

                    // Then get all remaining ones
                    List<WBAction> actions = new List<WBAction>(m_artificialIntelligenceActions);
                    // The loop walks a copy because it removes items from the original list as it
                    // goes. Each match sits at the front of the original, so removing index 0
                    // removes that same action, and it also becomes the current action.
                    foreach (WBAction action in actions)
                    {
                        if (action.ActionType == GameRules.WBActionType.WB_ACTION_TYPE_REPLENISHMENT)
                        {
                            replenishmentActions.Add((ReplenishmentAction)action);
                            m_artificialIntelligenceCurrentAction = m_artificialIntelligenceActions[0];
                            m_artificialIntelligenceActions.Remove(m_artificialIntelligenceCurrentAction);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // After replenishment, the replenishment state hands back to the main AI state,
                    // which plays the next action.
                    m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.ReplenishmentState, (int)ActionStates.ArtificialIntelligenceMainState);
                    // The batch is played in the replenishment state, which then returns to
                    // MainState, as planned just above.
                    SetReplenishmentState(replenishmentActions);
                    break;
                case GameRules.WBActionType.WB_ACTION_TYPE_REINFORCEMENT:
                    m_actionManagerStateMachine.SetState((int)ActionStates.ArtificialIntelligenceReinforcementState);
                    break;
            }
        }
    }


    private void OnExit_ArtificialIntelligenceMainState()
    {

    }

    /// <summary>
    /// Sets up the animation for one AI move. The move needs exactly one logic stack for its actors
    /// and a target coordinate; otherwise an error is logged and control returns to MainState.
    /// </summary>
    private void OnEnter_ArtificialIntelligenceMovementState()
    {
        ScenarioLogic scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        List<StackLogic> stackLogicList = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.GetAssociatedLogicStacks(m_artificialIntelligenceCurrentAction.ActorsList);
        Debug.Log("OnEnter_ArtificialIntelligenceMovementState");
        if ((stackLogicList.Count == 1) && (m_artificialIntelligenceCurrentAction.TargetCoordinates != null))
        {
            m_stackLogic = stackLogicList[0];
            // The stack's selection is rebuilt from scratch: only actor units that belong to this
            // stack are selected.
            m_stackLogic.SelectedUnits.Clear();

            List<UnitData> unitDatas = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.GetAssociatedUnitData(m_artificialIntelligenceCurrentAction.ActorsList);
            foreach (UnitData u in unitDatas)
            {
                if (m_stackLogic.Units.Contains(u))
                {
                    m_stackLogic.SelectedUnits.Add(u);
                }
            }

            m_stackMovementHelper = new StackMovementHelper();

            HexagonLogic targetHexLogic = scenarioLogic.LogicMap.GetHexagonByGridCoord(m_artificialIntelligenceCurrentAction.TargetCoordinates);

            // When Option1 is 1, no path search is done and both paths are just the current hex
            // and the target. Otherwise the shortest path is used for display, and
            // ComputePossiblePath derives the path actually walked from it.
            if (m_artificialIntelligenceCurrentAction.Option1 == 1)
            {
                // Blind movement
                // Fake path
                hexDisplayPath = new List<HexagonLogic>();
                hexDisplayPath.Add(m_stackLogic.CurrentOccupiedHexagon);
                hexDisplayPath.Add(targetHexLogic);

                hexMovementPath = new List<HexagonLogic>();
                hexMovementPath.Add(m_stackLogic.CurrentOccupiedHexagon);
                hexMovementPath.Add(targetHexLogic);
            }
            else
            {
                hexDisplayPath = m_stackLogic.ComputeShortestPathList(targetHexLogic, true);
                hexMovementPath = m_stackLogic.ComputePossiblePath(hexDisplayPath);
            }

            // never show all hexagons
            bool showAllHexagons = false;

            UnitStack owningUnitStack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks[m_stackLogic].GetComponent<UnitStack>();
            // Initialize reports whether an animation could be built. Option1, whether the AI turn
            // is still running and the move action itself are all passed through to the helper.
            bool animationComputed = m_stackMovementHelper.Initialize(owningUnitStack,
                    hexMovementPath,
                    hexDisplayPath,
                    m_previousUnitStackOrientation,
                    m_movementHeightAnimationData,
                    showAllHexagons,
                    m_artificialIntelligenceCurrentAction.Option1,
                    !m_artificialIntelligenceEnded,
                    (MoveAction)m_artificialIntelligenceCurrentAction);

            // From here on, the stack used is the one the helper exposes after initialization.
            m_stackLogic = m_stackMovementHelper.StackLogic;

            // The enemy-territory result and the current detection level are stored before the
            // early return. Update and IA_AnticipateCameraFollow compare upcoming coordinates
            // against m_enterTerritoryFirstHex using them.
            m_enterTerritory = ((MoveAction)m_artificialIntelligenceCurrentAction).EnterEnemiTerritory(scenarioLogic, m_enterTerritoryFirstHex);
            m_enterTerritoryVisibility = scenarioLogic.GetDetection();

            if (!animationComputed)
            {
                // No animation could be generated
                return;
            }

            // The visibility cache belongs to the moving stack, so it is emptied at the start of
            // every move.
            m_movementVisibilityCache.Clear();

            // Cache movement visibility information (hexagons are hidden during camera follow...)
            bool isVisible = false;
            StackVisibility bestVis = StackVisibility.Hidden;
            // Finds the highest enemy visibility along the whole path, with a higher enum value
            // meaning more visible. isVisible turns true only if some hex is above Hidden; for
            // example, Hidden, Seen, Hidden gives Seen.
            for (int i = 0; i < m_stackMovementHelper.HexMovementPath.Count; ++i)
            {
                StackVisibility currentVis = IA_GetMovementVisibilityCached(m_stackMovementHelper.HexMovementPath[i].m_gridCoordinates);
                if (currentVis > bestVis)
                {
                    bestVis = currentVis;
                    isVisible = true;
                }
            }

            if (isVisible)
            {
                if (bestVis != m_stackLogic.Visibility)
                {
                    // Update stack visibility
                    m_stackLogic.Visibility = bestVis;
                    // The stack is shown at its best visibility on the path before it starts
                    // moving, and only when that differs from its current visibility.
                    owningUnitStack.UpdateVisibility(true, true);
                }
            }

            // If hidden, skip animation
            if (!isVisible)
            {
                // A move no enemy can see on any hex is fast-forwarded and its effects stopped. A
                // skip request fast-forwards a visible move with a different argument.
                m_stackMovementHelper.SkipAnimation(50);
                m_stackMovementHelper.m_currentEffectManager.StopMoveAndIdleEffect();
            }
            else if (PersistantSceneObjectHandler.Instance.IaRequestSkip)
            {
                m_stackMovementHelper.SkipAnimation(25);
                m_stackMovementHelper.m_currentEffectManager.StopMoveAndIdleEffect();
            }

            // If visible, move camera
            m_followStarted = false;
            // The camera follows at once only when the stack's graphics are visible and no skip is
            // requested. Otherwise IA_AnticipateCameraFollow may start following later.
            if (owningUnitStack.m_graphicStack.GetComponent<StackGraphic>().m_graphicStackVisible && !PersistantSceneObjectHandler.Instance.IaRequestSkip)
            {
                IngameCameraController cameraController = WBGameSceneManager.GetSceneManager().m_cameraController;
                cameraController.SetTranslationTargetPosFollow(owningUnitStack.gameObject, m_cameraAutomaticMovementDuration);
                cameraController.SetZoomTarget(m_cameraAutomaticMovementZoom, m_cameraAutomaticMovementDuration);
                m_followStarted = true;
            }

            IA_AnticipateCameraFollow();

        }
        else
        {
            Debug.LogError("Invalid IA Movement : Actor count " + stackLogicList.Count + (m_artificialIntelligenceCurrentAction.TargetCoordinates == null ? "Target Null " : string.Empty));
            m_actionManagerStateMachine.SetState((int)ActionStates.ArtificialIntelligenceMainState);
        }
    }

    /// <summary>
    /// Advances the move each frame and, each time the stack enters a new hex, updates its
    /// visibility one hex ahead. When the move ends, it hands the resulting rotations to the
    /// rotation state.
    /// </summary>
    private void Update_ArtificialIntelligenceMovementState()
    {
        // A path of zero or one hex means there is nothing to animate, so control returns to
        // MainState.
        if (this.hexMovementPath.Count <= 1)
        {
            m_actionManagerStateMachine.SetState((int)ActionStates.ArtificialIntelligenceMainState);
            return;
        }

        // Update movement
        m_stackMovementHelper.UpdateMovement(false);

        // Update visibility if necessary
        if (m_stackMovementHelper.HasSwitchedCoordinate())
        {
            // Visibility is judged one hex ahead, the hex being entered next.
            MapCoordinate nextCoord = m_stackMovementHelper.GetNextCoordinate(1);
            bool firstEnterTerritoryHex = m_enterTerritory && ((m_enterTerritoryVisibility >= StackVisibility.Seen) &&
                                                               (nextCoord == m_enterTerritoryFirstHex));

            StackVisibility nextVisibility = IA_GetMovementVisibilityCached(nextCoord);
            UnitStack owningUnitStack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks[m_stackLogic].GetComponent<UnitStack>();
            // Whether the stack counts as hidden depends on the view. In 3D it depends on its
            // graphic stack; in 2D it depends on its logic visibility being below Seen.
            bool hidden = ((!WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera()) && (!owningUnitStack.m_graphicStack.GetComponent<StackGraphic>().m_graphicStackVisible)) ||
                          ((WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera()) && (m_stackLogic.Visibility < StackVisibility.Seen));
            if (hidden)
            {
                IA_AnticipateCameraFollow();

                // A hidden stack about to enter a seen hex, or the first enemy-territory hex while
                // detection is at least Seen, is revealed early. In 2D its logic visibility is
                // raised. In 3D only its meshes are enabled temporarily and its HUD updated, and
                // those renderers are switched off later at the end of the turn.
                if ((nextVisibility >= StackVisibility.Seen) || firstEnterTerritoryHex)
                {
                    // Camera will take a few time to reach the stack...
                    // Make the stack visible and play the armored vehicle sound, and the armored vehicle visual fx
                    if (WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
                    {
                        // Make visible
                        m_stackLogic.Visibility = nextVisibility;
                        owningUnitStack.UpdateVisibility(true, true);
                    }
                    else
                    {
                        IA_TemporaryStackMeshesSetVisibility(owningUnitStack.m_graphicStack.GetComponent<StackGraphic>().m_visualStack, true);
                        owningUnitStack.StackHud.GetComponent<StackHud>().UpdateVisibility(nextVisibility, (int)VisibilityModes.Simple, false);

                        // Play fx
                        m_stackMovementHelper.m_currentEffectManager.PlayFx(FxType.Moving);
                        m_stackMovementHelper.m_currentEffectManager.PlayFx(FxType.MovingSecond);
                    }
                }
            }
            else if (nextVisibility == StackVisibility.Hidden)
            {
                if (WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
                {
                    // Make invisible
                    m_stackLogic.Visibility = nextVisibility;
                    owningUnitStack.UpdateVisibility(true, true);
                }
                else
                {
                    // Make invisible
                    m_stackLogic.Visibility = nextVisibility;
                    owningUnitStack.UpdateVisibility(true, true);

                    // Stop fx
                    m_stackMovementHelper.m_currentEffectManager.StopMovingFxs();

                    // Stop following
                    if (m_followStarted)
                    {
                        m_followStarted = false;
                        IngameCameraController cameraController = WBGameSceneManager.GetSceneManager().m_cameraController;
                        cameraController.StopFollow();
                    }
                }
            }
        }

        // If movement finished
        if (m_stackMovementHelper.HasMovementEnded())
        {
            // Rotations the move produced are played in the rotation state, which then hands back
            // to the main AI state.
            Dictionary<UnitStack, MapOrientation> unitOriginToRotate = m_stackMovementHelper.GetUnitOriginToRotate();
            // The two rotation maps are read before switching state, because the rotation state
            // plays them from the selection and actions created here.
            Dictionary<UnitStack, MapOrientation> unitToRotate = m_stackMovementHelper.GetUnitToRotate();

            SelectAllUnitsForRotation(unitToRotate);
            CreateRotationActions(unitOriginToRotate, unitToRotate);
            // The rotation state is planned to hand control back to MainState, which then plays
            // the next action.
            m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.RotationState, (int)ActionStates.ArtificialIntelligenceMainState);
            m_actionManagerStateMachine.SetState((int)ActionStates.RotationState);
        }
    }

    private void OnExit_ArtificialIntelligenceMovementState()
    {
        IngameCameraController cameraController = WBGameSceneManager.GetSceneManager().m_cameraController;
        // Stops any camera follow started during the move, however the state is left.
        cameraController.StopFollow();
    }

    /// <summary>
    /// Enables or disables every skinned and regular mesh renderer under the visual stack. Each one
    /// is added to m_movementTransientRenderers, which StartState clears and the debug jump
    /// switches off and clears.
    /// </summary>
    private void IA_TemporaryStackMeshesSetVisibility(GameObject visualStack, bool visibility)
    {
        SkinnedMeshRenderer[] renderers = visualStack.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (SkinnedMeshRenderer r in renderers)
        {
            r.enabled = visibility;
            m_movementTransientRenderers.Add(r);
        }

        MeshRenderer[] meshRenderers = visualStack.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer r in meshRenderers)
        {
            r.enabled = visibility;
            m_movementTransientRenderers.Add(r);
        }
    }

    /// <summary>
    /// Computed lazily: the first query for a coordinate asks for the best visibility any
    /// enemy-faction stack has of m_stackLogic at that hex, and later queries reuse that value. The
    /// cached values hold only for the current m_stackLogic, which is why each move clears the
    /// cache.
    /// </summary>
    private StackVisibility IA_GetMovementVisibilityCached(MapCoordinate coord)
    {
        if (!m_movementVisibilityCache.ContainsKey(coord))
        {
            ScenarioLogic scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
            List<StackLogic> stacks = scenarioLogic.GetStacks(StackGetterFlags.StackGetterFilterFactionEnemy);
            StackVisibility visibility = scenarioLogic.GetBestUnitVisibilityLevel(stacks, m_stackLogic, coord);
            m_movementVisibilityCache.Add(coord, visibility);
        }
        return m_movementVisibilityCache[coord];
    }

    /// <summary>
    /// Starts the camera follow early, when the hex two steps ahead will be seen or is the first
    /// enemy-territory hex while detection is at least Seen. The camera then arrives about when the
    /// stack appears. It does nothing while a follow is running or a skip is requested, and
    /// m_followStarted keeps it from restarting.
    /// </summary>
    private void IA_AnticipateCameraFollow()
    {
        if (!m_followStarted && !PersistantSceneObjectHandler.Instance.IaRequestSkip)
        {
            UnitStack owningUnitStack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks[m_stackLogic].GetComponent<UnitStack>();
            MapCoordinate nextCoord = m_stackMovementHelper.GetNextCoordinate(2);

            StackVisibility nextVisibility = IA_GetMovementVisibilityCached(nextCoord);
            bool firstEnterTerritoryHex = m_enterTerritory && ((m_enterTerritoryVisibility >= StackVisibility.Seen) &&
                                                               (nextCoord == m_enterTerritoryFirstHex));

            if ((nextVisibility >= StackVisibility.Seen) || firstEnterTerritoryHex)
            {
                // Start to move camera 2 hex ahead
                IngameCameraController cameraController = WBGameSceneManager.GetSceneManager().m_cameraController;
                cameraController.SetTranslationTargetPosFollow(owningUnitStack.gameObject, m_cameraAutomaticMovementDuration);
                cameraController.SetZoomTarget(m_cameraAutomaticMovementZoom, m_cameraAutomaticMovementDuration);
                m_followStarted = true;
            }
        }

    }


    private void OnEnter_ArtificialIntelligenceReinforcementState()
    {
        Debug.Log("OnEnter_ArtificialIntelligenceReinforcementState");
        // Units are created only when the reinforcement has a target coordinate. The next Update
        // returns to MainState either way.
        if (m_artificialIntelligenceCurrentAction.TargetCoordinates != null)
        {
            UnitStack createdUnitstack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.ReinforceLogicUnits((ReinforcementAction)m_artificialIntelligenceCurrentAction);
            createdUnitstack.UpdateVisibility(false, true);
        }
    }

    private void Update_ArtificialIntelligenceReinforcementState()
    {
        m_actionManagerStateMachine.SetState((int)ActionStates.ArtificialIntelligenceMainState);
    }

    private void OnExit_ArtificialIntelligenceReinforcementState()
    {

    }

    private void OnEnter_ArtificialIntelligenceRetreatEndPhase()
    {
        Debug.Log("OnEnter_ArtificialIntelligenceRetreatEndPhase");

        // Stacks recorded during retreat are destroyed or updated, and this step is skipped when
        // the dictionary is null or empty. Enemy visibility is then recomputed before the combat
        // stacks are refreshed, and the next frame returns to MainState.
        if (null != m_retreatToUpdateStacks && m_retreatToUpdateStacks.Count > 0)
        {
            WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.DestroyOrUpdateStacksFromDictionary(m_retreatToUpdateStacks);
        }

        WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ComputeEnemyUnitsVisibility();
        UpdateCombatStackAfterCombat();
    }

    private void Update_ArtificialIntelligenceRetreatEndPhase()
    {
        m_actionManagerStateMachine.SetState((int)ActionStates.ArtificialIntelligenceMainState);
    }

    private void OnExit_ArtificialIntelligenceRetreatEndPhase()
    {

    }

    // Mind & Thread
    public ArtificialIntelligenceMasterMind MasterMind
    {
        // Gives read access to the mastermind whose root node the background thread runs.
        get { return m_masterMind; }
    }

    /// <summary>
    /// Body of the background thread. On success it clears m_artificialIntelligenceThinking for the
    /// main thread to see. On an exception it stores the exception and raises a flag instead, and
    /// the thinking flag stays set.
    /// </summary>
    private void OnThreadExecuteRootNode()
    {
        try
        {
            m_masterMind.ExecuteRootNode();
            m_artificialIntelligenceThinking = false;
        }
        catch (Exception e)
        {
            m_exception = e;
            m_artificialIntelligenceException = true;
        }
    }

    /// <summary>
    /// Opens the AI turn: the menu bar switches to the opponent state, the pass button is hidden,
    /// flags are reset and the camera is restricted. The AI computation then starts, unless the AI
    /// state is DoNothing, in which case no thread is started and thinking is cleared at once.
    /// </summary>
    private void OnEnter_ArtificialIntelligenceStartState()
    {
        Debug.Log("OnEnter_ArtificialIntelligenceStartState");
        IngameMenuBar menuBar = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
        menuBar.ChangeIngameMenuBarState(IngameMenuBar.IngameMenuBarState.OpponentTurnState);
        menuBar.HidePassButton();
        PersistantSceneObjectHandler.Instance.IaRequestSkip = false;

        // Both flags are set before the thread starts so that Update never reads values left from
        // a previous turn.
        m_artificialIntelligenceThinking = true;
        m_artificialIntelligenceException = false;
        m_movementTransientRenderers.Clear();

        IngameCameraController cameraController = WBGameSceneManager.GetSceneManager().m_cameraController;
        cameraController.RestrictCameraOpponentTurn(true);
        IngameIaTurnPanel ingameIaTurnPanel = (IngameIaTurnPanel)GUIManager.Instance.GetPage(UniSWFPageId.IngameIaTurnPanel);

        ingameIaTurnPanel.ShowBorderAnimation();
        ingameIaTurnPanel.PlaySpinnerAnimation();

        if (PersistantSceneObjectHandler.Instance.m_currentIaState == IaState.DoNothing)
        {
            m_artificialIntelligenceThinking = false;
        }
        else
        {
            // Multi-thread is used to make the ActionManager MasterMind.ExecuteRootNode();
            // The GUI is blocked (waiting for the thread to finish)
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                this.OnThreadExecuteRootNode();
            });

            // The thread is never joined; Update_ArtificialIntelligenceStartState polls
            // m_artificialIntelligenceThinking every frame instead.
            thread.Start();
        }
    }

    /// <summary>
    /// Waits for the AI computation, then moves on. In automatic-replenishment mode, impulsions 1
    /// and 2 first run the automatic replenishment, planned to return to MainState; impulsion 3,
    /// for example, goes straight to MainState.
    /// </summary>
    private void Update_ArtificialIntelligenceStartState()
    {
        if (!m_artificialIntelligenceThinking)
        {
            Debug.Log("Update_ArtificialIntelligenceStartState not thinking");
            IngameIaTurnPanel ingameIaTurnPanel = (IngameIaTurnPanel)GUIManager.Instance.GetPage(UniSWFPageId.IngameIaTurnPanel);
            ingameIaTurnPanel.ShowIaPlayingText();

            if (m_scenarioLogic.GetReplenishmentModeForFaction(m_scenarioLogic.ScenarioDatas.ActiveFaction) == ScenarioConstants.ReplenishmentMode.REPLENISHMENT_MODE_AUTOMATIC_DURING_FIRST_TWO_IMPULSIONS)
            {
                if ((m_scenarioLogic.ScenarioDatas.CurrentImpulsion == 1) ||
                    (m_scenarioLogic.ScenarioDatas.CurrentImpulsion == 2))
                {
                    m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.AutoReplenishmentState, (int)ActionStates.ArtificialIntelligenceMainState);
                    m_actionManagerStateMachine.SetState((int)ActionStates.AutoReplenishmentState);
                }
                else
                {
                    m_actionManagerStateMachine.SetState((int)ActionStates.ArtificialIntelligenceMainState);
                }
            }
            else
            {
                m_actionManagerStateMachine.SetState((int)ActionStates.ArtificialIntelligenceMainState);
            }
        }

        // Check for IA exception
        if (m_artificialIntelligenceException)
        {
            // The stored exception from the thread is logged once and the flag is cleared.
            Debug.LogError("m_masterMind.ExecuteRootNode() Exception -> " + m_exception.ToString());
            m_artificialIntelligenceException = false;
        }
    }

    private void OnExit_ArtificialIntelligenceStartState()
    {
        // A fresh action list is built from the keys of the mastermind's result pairs, in the
        // order they are enumerated; the float values are not used. The ended flag is reset so
        // MainState starts by playing actions.
        m_artificialIntelligenceActions = new List<WBAction>();

        foreach (KeyValuePair<WBAction, float> resultAction in WBGameSceneManager.GetSceneManager().m_scenarioManager.MasterMind.ResultActions)
        {
            m_artificialIntelligenceActions.Add(resultAction.Key);
        }

        m_artificialIntelligenceEnded = false;

        System.GC.Collect();
    }

    private void OnEnter_AutoReplenishmentState()
    {
        Debug.Log("OnEnter_AutoReplenishmentState");
        ScenarioLogic scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        // Replenishment actions for the active faction come from the scenario logic.
        List<ReplenishmentAction> replenishmentActions = scenarioLogic.LaunchAutomaticReplenishment(scenarioLogic.ScenarioDatas.ActiveFaction);

        // When the active faction is the AI one, the actions are put at the front of the AI list
        // and the previously planned next state is taken. Inserting each one at index 0 reverses
        // their order: a, b, c end up as c, b, a. For the player's faction, the actions go through
        // SetReplenishmentState instead.
        if (PersistantSceneObjectHandler.Instance.IaActive && (PersistantSceneObjectHandler.Instance.DebugArtificialIntelligenceFaction == m_scenarioLogic.ScenarioDatas.ActiveFaction))
        {
            foreach (ReplenishmentAction action in replenishmentActions)
            {
                m_artificialIntelligenceActions.Insert(0, action);
            }
            m_actionManagerStateMachine.SetNextStatePlanned();
        }
        else
        {
            WBGameSceneManager.GetSceneManager().m_actionManager.SetReplenishmentState(replenishmentActions);
        }

    }

    private void Update_AutoReplenishmentState()
    {
        // Nothing
    }

    private void OnExit_AutoReplenishmentState()
    {

    }
    
    /// <summary>
    /// Entry point for the player's automatic replenishment. The replenishment state is planned to
    /// end in SelectionState before the automatic step runs.
    /// </summary>
    public void SetAutoReplenishmentState()
    {
        // The player's auto replenishment ends in selection.
        m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.ReplenishmentState, (int)ActionStates.SelectionState);
        m_actionManagerStateMachine.SetState((int)ActionStates.AutoReplenishmentState);
    }

    /// <summary>
    /// Starts bombing target selection. The current selection and the targetable hexes are cleared,
    /// then filled with the graphic hex of each bombable logic hex, without duplicates. With no
    /// bombable hex, a message is shown for 3 seconds and m_exit is set.
    /// </summary>
    private void OnEnter_BombingSelectionState()
    {
        Debug.Log("BOMBING: OnEnter_BombingSelectionState");
        WBGameSceneManager.GetSceneManager().m_cameraController.RestrictCameraCombat(false);

        m_currentSelectedStack = null;
        m_currentTargetableGraphicHexagons.Clear();
        List<HexagonLogic> bombableHexList = m_scenarioLogic.GetBombableHexs();
        if (bombableHexList.Count > 0)
        {
            ResetObjectivesHexagonsTexture();

            IngameTitleBand band = this.GetPage<IngameTitleBand>(UniSWFPageId.IngameTitleBand);
            band.DisplayTitleBand("WB000TRAUCT023", true);
            foreach (HexagonLogic hl in bombableHexList)
            {
                MapCoordinate bombableCoord = hl.m_gridCoordinates;
                GameObject bombableHex = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(bombableCoord);
                // The Hexagon component sits on the parent of the graphic hex object, not on the
                // object itself.
                Hexagon rightHex = bombableHex.transform.parent.GetComponent<Hexagon>();
                if (rightHex != null)
                {
                    if (!m_currentTargetableGraphicHexagons.Contains(rightHex))
                        m_currentTargetableGraphicHexagons.Add(rightHex);
                }
            }
        }
        else
        {
            GUIManager.Instance.DisplayIngameMessage("WB000TRAUCT027", "WB000TRAUCT028", 3.0f);
            m_exit = true;
        }
    }
}
