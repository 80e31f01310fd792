/*
 * Runs the combat part of the action state machine, with one OnEnter_, Update_ and OnExit_
 * callback for each combat state. A bombing starts from a hexagon click in BombingSelectionState,
 * and a ground attack starts from the selected stack; both go through CombatPreparation, where the
 * supporting stacks and air units are gathered and confirmed. CombatActionLogic then builds the
 * CombatResult and the animation helpers. From there it moves to the ambush, air-unit, rotation
 * and CombatAction phases, and later to pursuit choice and pursuit movement. The states share
 * fields such as m_currentTargetStack, m_currentSelectedStack, m_bombing,
 * m_possibleAttackingStacks, m_possibleAirUnits and the helper objects, and each state reads what
 * an earlier state stored there.
 */
using GameRules;
using pumpkin.display;
using pumpkin.events;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class ActionManager : MonoBehaviour
{
    #region Bombing Selection

    #region Selection State Machine Callbacks

    /// <summary>
    /// Runs every frame while the player picks a bombing target. A click on a targetable hexagon
    /// opens CombatPreparation in bombing mode, but only while the combat panel is hidden. A click
    /// anywhere else, or a pending m_exit request, returns to the selection state.
    /// </summary>
    private void Update_BombingSelectionState()
    {
        // The targetable hexagons are repainted on each frame, and OnExit_BombingSelectionState
        // resets them.
        SetTargetableHexagonsTexture();

        if (m_exit)
        {
            // The flag is cleared before the state changes, so the next entry into this state does
            // not leave again at once.
            m_exit = false;
            SetSelectionState();
        }
        else if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            RaycastHit hit;
            GetPickingInfo(out hit);
            // The hexagon and the stack come from the same raycast. m_currentTargetStack is read
            // later by CombatPreparation and CombatActionLogic, so it is stored even when the
            // click misses a target.
            m_selectedHex = GetHexPicked(hit);
            m_currentTargetStack = GetStackPicked(hit);

            // The Hexagon reference is used as a Unity bool, which is false for a null or
            // destroyed component, so a click on empty space fails this test.
            if (m_selectedHex && m_currentTargetableGraphicHexagons.Contains(m_selectedHex))
            {
                UnitCombatPanel unitCombatPanel = (UnitCombatPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitCombatPanel);

                if (unitCombatPanel.IsHidden())
                {
                    WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT032");
                    // bombing is true and comeFromSelectionState is false, so cancelling the
                    // preparation returns to BombingSelectionState rather than SelectedStateMine.
                    SetCombatPreparationState(true, false);
                }
            }
            else
            {
                SetSelectionState();
            }
        }
        // This check comes after the click handling, so the debug flag can override a state change
        // made earlier in the same frame.
        if (PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick)
        {
            SetSelectionState();
        }
    }

    /// <summary>
    /// Undoes the bombing-selection display: it drops the tutorial step, hides the title band and
    /// clears the hexagon textures painted by the Update callback.
    /// </summary>
    private void OnExit_BombingSelectionState()
    {
        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT032");
        IngameTitleBand ingameTitleBand = (IngameTitleBand)GUIManager.Instance.GetPage(UniSWFPageId.IngameTitleBand);
        ingameTitleBand.HideTitleBand();

        ResetHexagonsTexture();
    }

    /// <summary>
    /// Public entry point into bombing selection. Other code calls this instead of setting the
    /// state number directly.
    /// </summary>
    public void SetBombingSelectionState()
    {
        m_actionManagerStateMachine.SetState((int)ActionStates.BombingSelectionState);
    }

    #endregion

    #region CombatAction Callbacks
    /// <summary>
    /// Starts the ground combat animation. m_groundAttackCombatHelper must already have been
    /// created by OnEnter_CombatActionLogic.
    /// </summary>
    private void OnEnter_CombatAction()
    {
        Debug.Log("CombatAction");
        m_groundAttackCombatHelper.StartGroundCombatAnimation();
        DeactivateSelectionCursor();
    }
	
    /// <summary>
    /// Advances the combat animation on each frame until the helper reports that it has finished.
    /// </summary>
    private void Update_CombatAction()
    {
        m_groundAttackCombatHelper.Update();

        if (m_groundAttackCombatHelper.CombatIsFinish())
        {
            // The combat sound effects are stopped before leaving the state, so they do not play
            // on into the retreat phase.
            m_groundAttackCombatHelper.StopSoundEffects();
            // Combat passes through the retreat loop first; the pursuit start then leads to
            // CombatResult.
            m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.CombatStartPursuit, (int)ActionStates.CombatResult);
            m_actionManagerStateMachine.SetState((int)ActionStates.CombatStartRetreat);
        }
    }

    /// <summary>
    /// m_saveAfterCombat is raised here. This runs on any exit from CombatAction and also removes
    /// the border animation that Update_CombatPreparation showed on confirmation.
    /// </summary>
    private void OnExit_CombatAction()
    {
        m_saveAfterCombat = true;

        IngameIaTurnPanel ingameIaTurnPanel = (IngameIaTurnPanel)GUIManager.Instance.GetPage(UniSWFPageId.IngameIaTurnPanel);
        GUIManager.Instance.m_soundGUIManager.PlayGUISound("Sound/Ingame/SFX_WAB_Attaque_OFF");
        ingameIaTurnPanel.HideBorderAnimation();
        ingameIaTurnPanel.HideAnimation();
        ingameIaTurnPanel.HideSkipButton();
    }
    #endregion

    #region CombatActionLogic Callbacks
    /// <summary>
    /// Turns the confirmed choice into combat data. It resolves the logic stacks, plans the
    /// rotations, builds the CombatResult (the bombing constructor takes no attacker), lists the
    /// coordinates of the attackers that take part, and creates the ambush and ground helpers. It
    /// also copies the retreat and pursuit lists that later states display.
    /// </summary>
    private void OnEnter_CombatActionLogic()
    {
        Debug.Log("CombatActionLogic");
        m_stackLogicTarget = m_currentTargetStack.GetComponent<UnitStack>().LogicStack;

        if (m_bombing)
        {
            // A bombing has no attacking stack of its own. Both attacker fields are nulled, so the
            // helpers below receive a null attacker.
            m_currentSelectedStack = null;
            m_stackLogic = null;
        }
        else
        {
            // The visual stack is updated before its LogicStack is read, so the stack logic and
            // shoot type come from the refreshed stack.
            m_currentSelectedStack.GetComponent<UnitStack>().UpdateUnitStack(false);
            m_stackLogic = m_currentSelectedStack.GetComponent<UnitStack>().LogicStack;

            // Stock ShootType for retreatPhase
            m_attackerShootTypeForRetreat = m_stackLogic.GetShootType();
        }

        // PrepareGroundUnitRotation stores m_stackTargetOriginalPosition, which the CombatResult
        // constructors below take as an argument. This call must therefore come first.
        PrepareGroundUnitRotation();

        if (m_bombing)
        {
            // This constructor leaves out the attacker stack, because in bombing mode only the
            // supporting stacks and the air units fight.
            m_combatResult = new CombatResult(m_stackLogicTarget, m_possibleAttackingStacks, m_possibleAirUnits, true, m_stackTargetOriginalPosition);
        }
        else
        {
            m_combatResult = new CombatResult(m_stackLogic, m_stackLogicTarget, m_possibleAttackingStacks, m_possibleAirUnits, true, m_stackTargetOriginalPosition);
        }
        
        // A new list is made for each combat. It gets one entry for each supporting stack that has
        // at least one selected unit.
        m_attackerCoords = new List<MapCoordinate>();

        foreach (StackLogic attackingStack in m_possibleAttackingStacks)
        {
            // Stacks that were offered as supporters but had no unit selected are left out. For
            // example, three possible stacks with 2, 0 and 1 selected units give two coordinates.
            if (attackingStack.SelectedUnits.Count > 0)
            {
                m_attackerCoords.Add(attackingStack.GetCoordinates());
            }
        }

        if (!m_bombing)
        {
            // The ambush helper is only created for ground attacks. Update_CombatActionLogic only
            // launches the ambush phase when m_bombing is false.
            m_ambushCombatHelper = new AmbushCombatHelper();
            m_ambushCombatHelper.Initialize(m_currentTargetStack, m_currentSelectedStack);
        }

        // In bombing mode m_currentSelectedStack was set to null above, so the helper is given a
        // null attacker.
        m_groundAttackCombatHelper = new GroundAttackCombatHelper();
        m_groundAttackCombatHelper.Initialize(m_currentTargetStack,
                                              m_currentSelectedStack,
                                              m_possibleAttackingStacks,
                                              m_possibleAirUnits,
                                              m_selectedHex);
        
		// The ambush flag is read from the scenario's combat losses after the CombatResult above
		// has been built.
		m_ambush = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_combatLosses.hasAmbushOccured;

        DeactivateSelectionCursor();
		
		// Manage Retreat results
		m_retreatDisplayResult = new List<KeyValuePair<StackLogic, RetreatResultAnimation>>( m_scenarioLogic.m_retreatDisplayResult );

        // Both lists are new shallow copies, so later changes to the scenario's lists do not
        // change what the retreat and pursuit displays show.
        m_pursuitDisplayList = new List<UnitData>(m_scenarioLogic.m_pursuitList);
		
    }

    /// <summary>
    /// Chooses the first phase of the combat. An ambush in a ground attack goes through rotation
    /// and then the ambush phase. Otherwise, selected air units on the 3D camera go to the air-unit
    /// phase. In all other cases it goes through rotation and then CombatAction. Every branch
    /// changes the state.
    /// </summary>
    private void Update_CombatActionLogic()
    {
        // This returns the air units that are actually selected. The air phase is skipped on the
        // 2D camera even when this list is not empty.
        List<AirUnitLogic> filteredAirUnits = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().GetAndSelectAirUnitsFromList(m_possibleAirUnits);

        if (m_ambush && !m_bombing)
        {
            LaunchAmbushCombatRotationState();
        }
        else if (filteredAirUnits.Count > 0 && !WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
        {
            m_actionManagerStateMachine.SetState((int)ActionStates.CombatAirUnitsPhase);
        }
        else
        {            
            LaunchGroundUnitCombatRotationState();
        }
    }

    private void OnExit_CombatActionLogic()
    {}

    /// <summary>
    /// Builds two maps keyed by UnitStack: the current facing of each stack, and the facing toward
    /// its opponent along a line. Each supporting attacker and the main attacker face the target
    /// hexagon, and in a ground attack the target faces the attacker's hexagon. The two maps are
    /// passed to CreateRotationActions.
    /// </summary>
    public void PrepareGroundUnitRotation()
    {
        Dictionary<UnitStack, MapOrientation> finalUnitStackOrientations = new Dictionary<UnitStack, MapOrientation>();
        Dictionary<UnitStack, MapOrientation> attackOrientationByLine = new Dictionary<UnitStack, MapOrientation>();

        MapCoordinate targetCoordinates = m_currentTargetStack.GetComponent<UnitStack>().LogicStack.CurrentOccupiedHexagon.m_gridCoordinates;

        StackLogic targetStackLogic = m_currentTargetStack.GetComponent<UnitStack>().LogicStack;

        if (!m_bombing)
        {
            StackLogic attackerStackLogic = m_currentSelectedStack.GetComponent<UnitStack>().LogicStack;
            // Dictionary.Add throws on a duplicate key, so each UnitStack may appear only once.
            // CombatPreparation removes the selected stack from m_possibleAttackingStacks for this
            // reason.
            finalUnitStackOrientations.Add(m_currentSelectedStack.GetComponent<UnitStack>(), attackerStackLogic.GetOrientation());
            finalUnitStackOrientations.Add(m_currentTargetStack.GetComponent<UnitStack>(), targetStackLogic.GetOrientation());

            attackOrientationByLine.Add(m_currentSelectedStack.GetComponent<UnitStack>(), attackerStackLogic.GetAttackOrientationByLine(targetCoordinates));
            
            // Change the target stack orientation and keep it in memory to remet it after combat
            attackOrientationByLine.Add(m_currentTargetStack.GetComponent<UnitStack>(), targetStackLogic.GetAttackOrientationByLine(attackerStackLogic.CurrentOccupiedHexagon.m_gridCoordinates));
            m_stackTargetOriginalOrientation = targetStackLogic.GetAttackOrientationByLine(attackerStackLogic.CurrentOccupiedHexagon.m_gridCoordinates);
        }

        // Stock targetStackLogic original coordinates to reput the targetStackLogic after combat
        m_stackTargetOriginalPosition = targetStackLogic.CurrentOccupiedHexagon.m_gridCoordinates;

        UnitManager unitManager = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager;

        List<StackLogic> attackingStacksList = GroundAttackCombatHelper.GetAttackerStackLogic(m_possibleAttackingStacks, unitManager);

        foreach (StackLogic attackingStackLogic in attackingStacksList)
        {
            // m_unitStacks is indexed by StackLogic, so an attacker without a registered visual
            // stack throws KeyNotFoundException here.
            finalUnitStackOrientations.Add(unitManager.m_unitStacks[attackingStackLogic].GetComponent<UnitStack>(), attackingStackLogic.GetOrientation());

            attackOrientationByLine.Add(unitManager.m_unitStacks[attackingStackLogic].GetComponent<UnitStack>(), attackingStackLogic.GetAttackOrientationByLine(targetCoordinates));
        }

        CreateRotationActions(finalUnitStackOrientations, attackOrientationByLine);
    }

    /// <summary>
    /// Sets CombatAction as the planned state after RotationState and then enters the rotation, so
    /// the units turn to face each other before the combat animation starts.
    /// </summary>
    public void LaunchGroundUnitCombatRotationState()
    {
        m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.RotationState, (int)ActionStates.CombatAction);
        m_actionManagerStateMachine.SetState((int)ActionStates.RotationState);
    }

    /// <summary>
    /// The same rotation step as LaunchGroundUnitCombatRotationState, but the planned state after
    /// it is the ambush phase.
    /// </summary>
    public void LaunchAmbushCombatRotationState()
    {
        m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.RotationState, (int)ActionStates.CombatAmbushPhase);
        m_actionManagerStateMachine.SetState((int)ActionStates.RotationState);
    }
    #endregion

    #region CombatAirUnitsPhase Callbacks

    /// <summary>
    /// Makes sure the camera is zoomed in at least to 0.15 before the aircraft fly. For example, a
    /// CurrentProfileLerp of 0.05 is raised to 0.15, while 0.4 is left unchanged.
    /// </summary>
    private void OnEnter_CombatAirUnitsPhase()
    {
        Debug.Log("CombatAirUnitsPhase");

        IngameCameraController cameraController = WBGameSceneManager.GetSceneManager().m_cameraController;
        float maxZoomActPhaseAirAttack = 0.15f;

        if (cameraController.CurrentProfileLerp < maxZoomActPhaseAirAttack)
        {
            cameraController.SetZoomTarget(maxZoomActPhaseAirAttack, 0.66f);
        }

        // The helper gets both sets of spline parameters. In bombing mode m_currentSelectedStack
        // is null here.
        m_airUnitCombatHelper = new AirUnitCombatHelper();
        m_airUnitCombatHelper.Initialize(m_currentSelectedStack, m_currentTargetStack, m_airUnitSplineParameters, m_airUnitSplineParameters_bombing);
    }

    private void Update_CombatAirUnitsPhase()
    {
        m_airUnitCombatHelper.Update();

        // When the flight ends, the ground effects are destroyed before the rotation and then the
        // ground combat begin.
        if (m_airUnitCombatHelper.HasMovementEnded())
        {
            m_airUnitCombatHelper.DestroyGroundFxs();
            LaunchGroundUnitCombatRotationState();
        }
    }

    private void OnExit_CombatAirUnitsPhase()
    {
    }

    /// <summary>
    /// Draws the air-unit flight paths in the Unity editor. Each Bezier trajectory is drawn as
    /// green segments with small spheres, and its key points as larger red spheres.
    /// </summary>
    public void OnDrawGizmos()
    {
        Gizmos.color = Color.green;

        if (m_airUnitCombatHelper != null && m_airUnitCombatHelper.AirAnimations != null && m_airUnitCombatHelper.AirAnimations.Count > 0)
        {
            foreach (AirUnitSplineAnimation airAnimation in m_airUnitCombatHelper.AirAnimations.Values)
            {
                List<Vector3> points = airAnimation.BezierTrajectory;
                List<Vector3> keyPoints = airAnimation.KeyPoints;
                // The first point only starts the first segment, so spheres are drawn from index 1
                // onward.
                Vector3 lastPoint = points[0];

                for (int i = 1; i < points.Count; ++i)
                {
                    Vector3 point = points[i];
                    Gizmos.DrawSphere(point, 0.1f);
                    Gizmos.DrawLine(lastPoint, point);

                    lastPoint = point;
                }

                Gizmos.color = Color.red;

                for (int i = 0; i < keyPoints.Count; ++i)
                {
                    Vector3 keyPoint = keyPoints[i];
                    Gizmos.DrawSphere(keyPoint, 0.2f);
                }
            }
        }
    }
    #endregion

    #region CombatAmbushPhase Callbacks

    /// <summary>
    /// Starts the ambush animation prepared by the AmbushCombatHelper that
    /// OnEnter_CombatActionLogic created.
    /// </summary>
    private void OnEnter_CombatAmbushPhase()
    {
        Debug.Log("OnEnter_CombatAmbushPhase");
        m_ambushCombatHelper.StartCombatAmbushAnimation();
    }

    /// <summary>
    /// Once the ambush ends, it makes the same choice as Update_CombatActionLogic: selected air
    /// units on the 3D camera go to the air phase, and otherwise the ground rotation runs.
    /// </summary>
    private void Update_CombatAmbushPhase()
    {
        m_ambushCombatHelper.Update();

        if (m_ambushCombatHelper.IsAmbushEnded())
        {
            List<AirUnitLogic> filteredAirUnits = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().GetAndSelectAirUnitsFromList(m_possibleAirUnits);

            if (filteredAirUnits.Count > 0 && !WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
            {
                m_actionManagerStateMachine.SetState((int)ActionStates.CombatAirUnitsPhase);
            }
            else
            {
                LaunchGroundUnitCombatRotationState();
            }
        }
    }

    private void OnExit_CombatAmbushPhase()
    {
    }

    #endregion

    #region CombatPreparation Callbacks
    /// <summary>
    /// Read-only view of the mode that SetCombatPreparationState stored.
    /// </summary>
    public bool Bombing
    {
        get
        {
            return m_bombing;
        }
    }

    /// <summary>
    /// Sets up the attack screen. It gathers the air units and stacks that may support the attack
    /// (bombing uses the Air_Sol mission flag and artillery, a ground attack uses Air_Sol_Bags and
    /// the possible attackers), fills the combat panel, turns on the stack HUDs on the 3D camera,
    /// centres and locks the camera on the target, and switches the menu bar to its combat state.
    /// </summary>
    private void OnEnter_CombatPreparation()
    {
        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT025");
        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT026");
        
        UnitCombatPanel unitCombatPanel = (UnitCombatPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitCombatPanel);
        unitCombatPanel.ResetArrowDictionnary();

        UnitStackPanel unitStackPanel = (UnitStackPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitStackPanel);
        unitStackPanel.HideUnitStack();
        
        // stackLogic stays null unless the state was entered from selection. The ground branch
        // below reads stackLogic.ScenarioLogic, so a ground attack needs m_comeFromSelectionState
        // to be true.
        StackLogic stackLogic = null;

        if (m_comeFromSelectionState)
        {
            stackLogic = m_currentSelectedStack.GetComponent<UnitStack>().LogicStack;
        }

        StackLogic targetStackLogic = m_currentTargetStack.GetComponent<UnitStack>().LogicStack;

        // Initialize VisualCombatObject
        WBGameSceneManager.GetSceneManager().m_visualCombatObject.SetTargetStack(targetStackLogic);

        ResetHexagonsTexture();

        m_possibleAirUnits.Clear();
        m_possibleAttackingStacks.Clear();

        UnitStack currentUnitStackAttacker = null;
        UnitStack currentTargetUnitStack = null;

        if (m_bombing)
        {
            WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial("WB000TUTTUT033", false, 0, 0, true, false);

            // Get Air Enought For Bombing
            m_possibleAirUnits = m_scenarioLogic.GetAirUnits(StackGetterFlags.Everyone, AirUnitMissionFlags.Air_Sol);
            // The mission-filtered air units are narrowed further to those allowed against the
            // target's coordinates.
            m_possibleAirUnits = m_scenarioLogic.GetAirUnitsRestricted(m_possibleAirUnits, targetStackLogic.GetCoordinates());

            // Get bombing Artilleries stacks        
            m_possibleAttackingStacks = m_scenarioLogic.GetBombingArtilleryStacks(targetStackLogic.CurrentOccupiedHexagon);

            // Affect texture to attacked Hexagon
            GameObject hex = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(targetStackLogic.CurrentOccupiedHexagon.m_gridCoordinates);
            // The Hexagon component sits on the parent of the graphic hexagon object that the map
            // manager returns.
            m_hexagonAttacked = hex.transform.parent.GetComponent<Hexagon>();

            unitCombatPanel.NewDisplayUnitStack(stackLogic, targetStackLogic, m_possibleAttackingStacks, m_possibleAirUnits, m_bombing);
        }
        else
        {
            WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial("WB000TUTTUT004", false, 0, 0, true, false);

            // Get Air Enought For GroundAttack
            m_possibleAirUnits = m_scenarioLogic.GetAirUnits(StackGetterFlags.Everyone, AirUnitMissionFlags.Air_Sol_Bags);
            m_possibleAirUnits = m_scenarioLogic.GetAirUnitsRestricted(m_possibleAirUnits, targetStackLogic.GetCoordinates());

            // le stack original peut ne pas recuperer les stacks attaquants, donc les recuperer autrement
            m_possibleAttackingStacks = stackLogic.ScenarioLogic.GetPossibleAttackers(targetStackLogic.CurrentOccupiedHexagon);

            // Affect texture to attacked Hexagon
            m_hexagonAttacked = SetHexagonTextureByContains(targetStackLogic.CurrentOccupiedHexagon.m_gridCoordinates, stackLogic);
            m_hexagonAttacked.SetMaterial(Hexagon.HexagonTexture.StandardTexture);

            // The selected stack is the main attacker, so it is removed from the supporters. This
            // keeps it from being counted twice and from being added twice to the rotation maps in
            // PrepareGroundUnitRotation.
            m_possibleAttackingStacks.Remove(stackLogic);

            // The stack codes are computed before the panel is filled, using the final supporter
            // list with the attacker already removed.
            m_scenarioLogic.ComputeStackLogicCode(stackLogic, m_possibleAttackingStacks, targetStackLogic);
            unitCombatPanel.NewDisplayUnitStack(stackLogic, targetStackLogic, m_possibleAttackingStacks, m_possibleAirUnits, m_bombing);

            // The attacker's UnitStack is only looked up when one is registered, and otherwise
            // stays null.
            if (WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.UnitStacks.ContainsKey(stackLogic))
            {
                currentUnitStackAttacker = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.UnitStacks[stackLogic].GetComponent<UnitStack>();
            }
        }

        if (WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.UnitStacks.ContainsKey(targetStackLogic))
        {
            currentTargetUnitStack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.UnitStacks[targetStackLogic].GetComponent<UnitStack>();
        }

        // The stack HUDs are only turned on for the 3D camera, and the force points are turned off
        // while the HUDs are shown.
        if (!WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
        {
            WBGameSceneManager.GetSceneManager().m_cameraController.SetAllForcePointActive(false);

            foreach (StackLogic attackingStackLogic in m_possibleAttackingStacks)
            {
                UnitStack attackingUnitStack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.UnitStacks[attackingStackLogic].GetComponent<UnitStack>();
                attackingUnitStack.StackHud.SetActive(true);
            }

            if (!m_bombing)
            {
                // A bombing has no attacker stack, so only the supporters and the target get their
                // HUD in that mode.
                currentUnitStackAttacker.StackHud.SetActive(true);
            }

            currentTargetUnitStack.StackHud.SetActive(true);
        }

        WBGameSceneManager.GetSceneManager().m_visualCombatObject.AttachObjectAttackedStack(targetStackLogic);

        // CAMERA
        IngameCameraController cameraController = WBGameSceneManager.GetSceneManager().m_cameraController;
    
        GameObject targetGraphicHex = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(targetStackLogic.GetCoordinates());

        if (targetGraphicHex != null)
        {
            cameraController.SetTranslationTargetPos(targetGraphicHex.transform.position, new Vector2(0.5f, 0.4f), 0.33f);
        }

        // The combat camera restriction stays on until the cancel path in Update_CombatPreparation
        // turns it off.
        cameraController.RestrictCameraCombat(true);
        //!CAMERA

        IngameMenuBar ingameMenuBar = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
        ingameMenuBar.ChangeIngameMenuBarState(IngameMenuBar.IngameMenuBarState.CombatState);
    }

    /// <summary>
    /// Waits for the player's decision. Confirming is done with the panel's attack button or a
    /// click on the target stack itself. Cancelling is done with the panel's cancel button or any
    /// other click. A cancel first closes whichever detail panel is open, one panel per cancel, and
    /// only leaves the state once none is visible.
    /// </summary>
    private void Update_CombatPreparation()
    {
        bool onAttackedStackSelected = false;

        if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            RaycastHit info;
            if (GetPickingInfo(out info))
            {
                GameObject stackOver = GetStackPicked(info);

                if (stackOver != null)
                {
                    // This compares GameObject references, so only a click on the exact target
                    // stack counts as a confirmation.
                    onAttackedStackSelected = m_currentTargetStack == stackOver;
                }
            }
        }

        UnitCombatPanel unitCombatPanel = (UnitCombatPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitCombatPanel);

        if (unitCombatPanel.AttackValidated || onAttackedStackSelected )
        {
            List<string> actifList = unitCombatPanel.GetTmpList();

            // The bolt animations only play when some units were switched on, the player's faction
            // is the active one, and the camera is in 3D.
            if (actifList.Count > 0 && 
                WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ScenarioDatas.PlayerFaction ==
                WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ScenarioDatas.ActiveFaction &&
                !WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera() )
            {
                if (m_currentSelectedStack)
                {
                    UnitStack unitStack = m_currentSelectedStack.GetComponent<UnitStack>();
                    List<UnitData> units = unitStack.LogicStack.Units;
              
                    // A stack gets the animation when any of its unit ExcelIds is in the
                    // switched-on list. For example, units A and B against the list [B] give one
                    // match.
                    if (units.Select(x => x.ExcelId).Intersect(actifList).ToList().Count > 0)
                    {
                        WBGameSceneManager.GetSceneManager().m_boltAnimationManager.DisplayAnimOnStack(unitStack, false);
                    }
                }

                foreach (StackLogic stackLogic in m_possibleAttackingStacks)
                {
                    List<UnitData> units = stackLogic.Units;

                    if (units.Select(x => x.ExcelId).Intersect(actifList).ToList().Count > 0)
                    {
                        UnitStack unitStack = null;

                        // A supporter without a registered visual stack throws in the lookup. The
                        // exception is logged, unitStack stays null, and the finally block then
                        // skips the animation for that stack.
                        try
                        {
                            unitStack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks[stackLogic].GetComponent<UnitStack>();
                        }
                        catch(Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                        finally
                        {                            
                            if(unitStack)
                            {
                                WBGameSceneManager.GetSceneManager().m_boltAnimationManager.DisplayAnimOnStack(unitStack, false);
                            }
                        }
                    }
                }
            }

            // The switched-on units are confirmed before the panel's attacking-unit selection is
            // reset.
            unitCombatPanel.ConfirmUnitsActivated();
            unitCombatPanel.ResetAttackingUnits();


            WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT004");
            WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT029");
            WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT033");

            m_hexagonAttacked.SetMaterial(Hexagon.HexagonTexture.StandardTexture);

            // From here the combat runs through CombatActionLogic, which uses the lists and the
            // target gathered in OnEnter_CombatPreparation.
            m_actionManagerStateMachine.SetState((int)ActionStates.CombatActionLogic);

            WBGameSceneManager.GetSceneManager().m_visualCombatObject.HideAllArrowObject();
            WBGameSceneManager.GetSceneManager().m_visualCombatObject.HideAllDistArrowObject();

            UpdateCombatStackHuds(3, false);

            if (!WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
            {
                WBGameSceneManager.GetSceneManager().m_cameraController.SetAllForcePointActive(false);
            }

            IngameIaTurnPanel ingameIaTurnPanel = (IngameIaTurnPanel)GUIManager.Instance.GetPage(UniSWFPageId.IngameIaTurnPanel);
            ingameIaTurnPanel.HideText();
            ingameIaTurnPanel.HideSkipButton();
            // This border animation is removed again in OnExit_CombatAction.
            ingameIaTurnPanel.ShowBorderAnimation();
            GUIManager.Instance.m_soundGUIManager.PlayGUISound("Sound/Ingame/SFX_WAB_Clic_Attaque");
            GUIManager.Instance.m_soundGUIManager.PlayGUISound("Sound/Ingame/SFX_WAB_Attaque_On");
        }
        else if (unitCombatPanel.CancelRequested || InputManagerUnity.Instance.InputManager.HasClicked)
        {
            // Any click that was not on the target stack also reaches this branch, so a stray
            // click counts as a cancel request.
            UnitDetailsPanel unitDetailsPanel = GetPage<UnitDetailsPanel>(UniSWFPageId.UnitDetailsPanel);
            AirUnitDetailsPanel airUnitDetailsPanel = GetPage<AirUnitDetailsPanel>(UniSWFPageId.AirUnitDetailsPanel);
            UnitMaterialPanel unitMaterialPanel = GetPage<UnitMaterialPanel>(UniSWFPageId.UnitMaterialPanel);

            // Only one panel is closed per cancel, checked in this order: unit details, air-unit
            // details, material.
            if(unitDetailsPanel.Root.visible)
            {
                unitDetailsPanel.HidePanel();
            }
            else if(airUnitDetailsPanel.Root.visible)
            {
                airUnitDetailsPanel.HideAirUnitDetails();
            }
            else if(unitMaterialPanel.Root.visible)
            {
                unitMaterialPanel.HidePanel();
            }
            else
            {
                WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT004");
                WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT029");
                WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT033");
                IngameCameraController cameraController = WBGameSceneManager.GetSceneManager().m_cameraController;
                // Removes the camera restriction that OnEnter_CombatPreparation applied.
                cameraController.RestrictCameraCombat(false);

                WBGameSceneManager.GetSceneManager().m_visualCombatObject.HideAllObject(true);

                if (!WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
                {
                    WBGameSceneManager.GetSceneManager().m_cameraController.SetAllForcePointActive(true);
                }

                // A ground attack returns to the selected stack, showing its panel again and
                // moving the camera back to it. A bombing returns to target picking.
                if (m_comeFromSelectionState)
                {
                    m_currentEffectManager.SetState(ActionManager.ActionStates.SelectedStateMine);
                    StackLogic stackLogic = m_currentSelectedStack.GetComponent<UnitStack>().LogicStack;

                    UnitStackPanel unitStackPanel = (UnitStackPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitStackPanel);
                    unitStackPanel.NewDisplayUnitStack(stackLogic);

                    GameObject stackGraphicHex = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(stackLogic.GetCoordinates());

                    if (stackGraphicHex != null)
                    {
                        cameraController.SetTranslationTargetPos(stackGraphicHex.transform.position, new Vector2(0.5f, 0.4f), 0.33f);
                    }
    
                    m_actionManagerStateMachine.SetState((int)ActionStates.SelectedStateMine);
                }
                else
                {
                    m_actionManagerStateMachine.SetState((int)ActionStates.BombingSelectionState);
                }
            }
        }
    }

    /// <summary>
    /// Runs when the attack is confirmed and when it is cancelled. It hides the combat panel, puts
    /// the menu bar back in its default state and refreshes the HUD of each supporting stack.
    /// </summary>
    private void OnExit_CombatPreparation()
    {
        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT021");

        UnitCombatPanel unitCombatPanel = (UnitCombatPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitCombatPanel);
        unitCombatPanel.HideUnitStack();
        unitCombatPanel.ResetAttackingUnits();

        IngameMenuBar ingameMenuBar = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
        ingameMenuBar.ChangeIngameMenuBarState(IngameMenuBar.IngameMenuBarState.DefaultState);

        foreach (StackLogic stackAttack in m_possibleAttackingStacks)
        {
            UnitStack unitStack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.UnitStacks[stackAttack].GetComponent<UnitStack>();
            unitStack.StackHud.GetComponent<StackHud>().UpdateInformations(3, false, false);
        }
    }

    /// <summary>
    /// Both flags are stored before SetState, because OnEnter_CombatPreparation reads them as it
    /// runs.
    /// </summary>
    public void SetCombatPreparationState(bool bombing, bool comeFromSelectionState)
    {
        m_comeFromSelectionState = comeFromSelectionState;
        m_bombing = bombing;
        m_actionManagerStateMachine.SetState((int)ActionStates.CombatPreparation);
    }
    #endregion

    #region CombatPursuitChoice Callbacks

    /// <summary>
    /// Shows the pursuit offer. The pursuit panel lists the scenario's pursuit stack and the units
    /// copied in CombatActionLogic. The pursuit hexagon is highlighted as either available or
    /// visible-ZOC, depending on IsHexagonVisibleZoc for the pursuer's faction. The selection
    /// cursor is placed on the pursuing stack.
    /// </summary>
    private void OnEnter_CombatPursuitChoice()
    {
        Debug.Log("OnEnter_CombatPursuitChoice");

        if (!WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
        {
            UpdateCombatStackHuds(30, true);
            WBGameSceneManager.GetSceneManager().m_cameraController.SetAllForcePointActive(true);
        }

        UnitPursuitPanel unitPursuitPanel = (UnitPursuitPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitPursuitPanel);

        GameRules.StackLogic pursuitStack = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_pursuitStack;
        unitPursuitPanel.DisplayPursuitUnitStack(pursuitStack, m_pursuitDisplayList);

        // Get Hexagon for pursuit
        GameRules.HexagonLogic pursuitPossibleHex = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_pursuitHex;

        // The map manager's result is used without a null check. Only the Hexagon component found
        // on its parent is checked further down.
        Hexagon pursuitPossibleGraphicHex = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(pursuitPossibleHex.m_gridCoordinates).transform.parent.GetComponent<Hexagon>();

        if (!pursuitPossibleHex.IsHexagonVisibleZoc(pursuitStack.GetStackFaction()))
        {
            // The Contains checks keep a hexagon that is already highlighted from being added to
            // the list a second time.
            if (pursuitPossibleGraphicHex != null && !m_currentAvailableGraphicHexagons.Contains(pursuitPossibleGraphicHex))
            {
                m_currentAvailableGraphicHexagons.Add(pursuitPossibleGraphicHex);
            }
        }
        else
        {
            if (pursuitPossibleGraphicHex != null && !m_currentVisibleZocGraphicHexagons.Contains(pursuitPossibleGraphicHex))
            {
                m_currentVisibleZocGraphicHexagons.Add(pursuitPossibleGraphicHex);
            }
        }
        //!Hexagon

        SetAvailableHexagonsTexture();
        SetZocVisibleHexagonsTexture();

        IngameTitleBand ingameTitleBand = (IngameTitleBand)GUIManager.Instance.GetPage(UniSWFPageId.IngameTitleBand);
        ingameTitleBand.DisplayTitleBand("WB000TRAUCT031", true);

        GameObject currentUnitStack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.UnitStacks[pursuitStack];
        ActivateSelectionCursor(currentUnitStack); // Active proper effects upon currentUnitStacks
        LaunchAnimationCursor();

        WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial("WB000TUTTUT014", false, 0, 0, true, false);
    }

    /// <summary>
    /// Validating is done with the panel button or a click on the one pursuit hexagon. Unlike
    /// preparation, only the panel's cancel button declines, so a stray click does nothing here.
    /// </summary>
    private void Update_CombatPursuitChoice()
    {
        UnitPursuitPanel unitPursuitPanel = (UnitPursuitPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitPursuitPanel);

        bool onHexagonSelected = false;

        if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            RaycastHit info;
            if (GetPickingInfo(out info))
            {
                GameRules.HexagonLogic pursuitPossibleHexLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_pursuitHex;

                Hexagon hexSelect = GetHexPicked(info);
                // The picked hexagon is matched by its logic hexagon reference against the
                // scenario's m_pursuitHex.
                onHexagonSelected = hexSelect != null && hexSelect.m_logicHexagon == pursuitPossibleHexLogic;
            }
        }

        if (unitPursuitPanel.PursuitValidated || onHexagonSelected)
        {
            m_actionManagerStateMachine.SetState((int)ActionStates.CombatPursuitMovement);
        }
        else if (unitPursuitPanel.CancelRequested)
        {
            UnitDetailsPanel unitDetailsPanel = GetPage<UnitDetailsPanel>(UniSWFPageId.UnitDetailsPanel);
            AirUnitDetailsPanel airUnitDetailsPanel = GetPage<AirUnitDetailsPanel>(UniSWFPageId.AirUnitDetailsPanel);
            UnitMaterialPanel unitMaterialPanel = GetPage<UnitMaterialPanel>(UniSWFPageId.UnitMaterialPanel);

            if(unitDetailsPanel.Root.visible)
            {
                unitDetailsPanel.HidePanel();
            }
            else if(airUnitDetailsPanel.Root.visible)
            {
                airUnitDetailsPanel.HideAirUnitDetails();
            }
            else if(unitMaterialPanel.Root.visible)
            {
                unitMaterialPanel.HidePanel();
            }
            else
            {
                // Declining pursuit goes straight to CombatResult.
                m_actionManagerStateMachine.SetState((int)ActionStates.CombatResult);
            }
        }
    }

    /// <summary>
    /// m_pursuitDone is set whether the pursuit was accepted or declined, because both paths leave
    /// through this callback.
    /// </summary>
    private void OnExit_CombatPursuitChoice()
    {
        UnitPursuitPanel unitPursuitPanel = (UnitPursuitPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitPursuitPanel);
        unitPursuitPanel.HidePursuitUnitStack();

        IngameTitleBand ingameTitleBand = (IngameTitleBand)GUIManager.Instance.GetPage(UniSWFPageId.IngameTitleBand);
        ingameTitleBand.HideTitleBand();

        m_pursuitDone = true;
        DeactivateSelectionCursor();

        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT014");
    }
    #endregion

    #region CombatPursuitMovement Callbacks

    /// <summary>
    /// Moves the pursuing stack onto the pursuit hexagon. The floating pursuit text is shown first.
    /// Then a two-entry path of the current hexagon and the destination is built and handed to a
    /// new StackMovementHelper.
    /// </summary>
    private void OnEnter_CombatPursuitMovement()
    {
        Debug.Log("OnEnter_CombatPursuitMovement");
        // Get Base stackLogic (StackToMove)
        StackLogic currentStackLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_pursuitStack;
        UnitStack currentUnitStack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.m_unitStacks[currentStackLogic].GetComponent<UnitStack>();

        // Get Target
        HexagonLogic pursuitPossibleHex = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_pursuitHex;

        // Display floating text
        WBGameSceneManager.GetSceneManager().m_floatingText.DisplayMessageAtCoord(LocalstringManager.Instance.GetLocalstring("WB000TRAUCT031"), string.Empty, 
            WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(currentStackLogic.GetCoordinates()).gameObject.transform.position, Color.white, false);

        // Build path list
        List<HexagonLogic> hexagonPath = new List<HexagonLogic>();

        // The path holds exactly two entries: the stack's current hexagon first, then the pursuit
        // hexagon.
        HexagonLogic currentHex = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().LogicMap.GetHexagonByGridCoord(currentStackLogic.GetCoordinates());
        hexagonPath.Add(currentHex);
        hexagonPath.Add(pursuitPossibleHex);

        bool isCamera2D = WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera();

        // Initialize Movement
        m_stackMovementHelper = new StackMovementHelper();
        // The same path list is passed as both path arguments. The movement is sped up when
        // m_speedUp is set or the camera is 2D.
        m_stackMovementHelper.Initialize(currentUnitStack, hexagonPath, hexagonPath, currentStackLogic.GetOrientation(), 
                                         m_movementHeightAnimationData, m_speedUp || isCamera2D, 1, !m_artificialIntelligenceEnded, null);

        // When the helper resolved a unit stack, its logic stack and effect manager become the
        // action manager's current ones for the movement that follows.
        if (m_stackMovementHelper.m_unitStack != null)
        {
            m_stackLogic = m_stackMovementHelper.m_unitStack.LogicStack;
            m_currentEffectManager = m_stackMovementHelper.m_currentEffectManager;
        }
    }
    #endregion

    #endregion
}
