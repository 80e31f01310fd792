/*
 * Handles player input and state transitions around stack selection and the start of a game
 * scenario and of each impulsion, as one part of the ActionManager state machine.
 * Update_SelectionState raycasts each click onto hexes and units, resolves the picked hexagon and
 * stack through GetHexPicked and GetStackPicked, and either selects a stack (own or enemy) or
 * moves the empty cursor. Update_StartGameScenario waits for scene initialization, then plans the
 * next states (StartTurn, StartImpulsion, FinishImpulsion, ChangeImpulsion) from multiplayer turn
 * and impulsion or from save loading. OnEnter_StartImpulsion shows the active faction's flag and
 * title band, and Update_StartImpulsion waits for a timer or click before restoring objectives and
 * moving on. Shared fields such as m_currentSelectedStack, m_stackLogic, m_currentEffectManager
 * and m_hexResult carry selection and pending-result state between these handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using GameRules;
using GameRules.IA;

using pumpkin.display;
using pumpkin.text;

using UnityEngine;

public partial class ActionManager : MonoBehaviour
{
	/// <summary>
	/// Handles user events during the SelectionState game state.
	/// - Update_SelectionState	: hexagon picking
	/// </summary>
	private void Update_SelectionState()
	{
		// All work below runs only on a frame with a click; the debug impulsion skip at the end of
		// the method is checked on every frame.
		if ( InputManagerUnity.Instance.InputManager.HasClicked )
		{
            // These tutorial validations and the title band hiding run on any click, before the
            // raycast, so they happen even when the click hits nothing.
            WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT015");
		    WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT030");
            WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT034");
		    WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT045");
            WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT036");
		    WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT041");
            IngameTitleBand titleBand = GetPage<IngameTitleBand>(UniSWFPageId.IngameTitleBand);
            titleBand.HideTitleBand();

			// Nothing changes in selection when the ray misses both the Hexes and Units layers.
			RaycastHit raycastHit;
			bool hasHit = this.GetPickingInfo(out raycastHit);

			if (hasHit)
			{
				// May be null when the hit object matches neither hierarchy GetHexPicked
				// recognises; later steps check hexPicked for null where it is dereferenced.
				Hexagon hexPicked = this.GetHexPicked(raycastHit);
							
				// update selection of hexes
				selectedHex = hexPicked;

				// shortcut to display final impulsion 
                if (m_haveToDiplayResult && hexPicked == m_hexResult)
                {
                    // Clicking the hexagon that holds a pending result takes the shortcut to
                    // ResultState and clears the pending flag so the shortcut fires only once.
                    WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial("WB000TUTTUT012");
					// Delete one state result
					// and go to ResultState
					m_actionManagerStateMachine.SetState((int)ActionStates.ResultState );
					m_haveToDiplayResult = false;
				}
				else
				{
					// Any other click while a result is pending drops it: the result hexagon gets
					// its standard material back and its overlay texture is hidden before the
					// normal selection path continues.
					if (m_haveToDiplayResult)
					{
						m_hexResult.SetMaterial(Hexagon.HexagonTexture.StandardTexture);
                        WBGameSceneManager.GetSceneManager().m_hexagonTextureManager.HideTexture(m_hexResult);
                        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT012");
						m_haveToDiplayResult = false;
					}

					// The terrain panel is only refreshed when a hexagon was resolved from the
					// hit.
					if( hexPicked != null )
					{
						this.GetPage<IngameMenuBar>(UniSWFPageId.IngameMenuBar).UpdateTerrain(hexPicked.m_logicHexagon);
					}

					// Get the stack picked if their is one
					GameObject newSelectedStack = this.GetStackPicked( raycastHit );

					// Check if a unit can be selected

					bool canBeSelected = CanSelectStack( newSelectedStack );
					// Selection needs a stack with visibility above None and map mode turned off;
					// otherwise the click only moves the empty cursor.
					if( canBeSelected && IsMapModeEnabled == false )
					{
						// Select the stack
						this.SelectStack( newSelectedStack );

                        // SelectStack has just set m_currentSelectedStack, so this compares the
                        // active faction with the faction of the newly selected stack.
                        m_ownStackSelected = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ScenarioDatas.ActiveFaction == m_currentSelectedStack.GetComponent<UnitStack>().LogicStack.GetStackFaction();

						if( m_ownStackSelected )
						{
							// m_currentEffectManager now belongs to the new stack, since
							// SelectStack replaced it.
							m_currentEffectManager.SetState( ActionManager.ActionStates.SelectedStateMine );
							m_currentTargetHexagon = null;

							// Create the unit stack panel and update it
							UnitStackPanel unitStackPanel = (UnitStackPanel)GUIManager.Instance.GetPage( UniSWFPageId.UnitStackPanel );
                            // m_stackLogic was set by SelectStack from the same UnitStack, so the
                            // panel shows the stack just picked.
                            unitStackPanel.NewDisplayUnitStack( m_stackLogic );
							// Play the selection sound
                            GUIManager.Instance.m_soundGUIManager.PlayGUISound( SoundGUIManager.SoundGUIType.StackSelection,0 );

                            // StartTutorial is called once for each commander unit found in the
                            // stack.
                            foreach (var unit in m_stackLogic.Units)
                            {
                                if (m_stackLogic.GetUnitType(unit) == ScenarioConstants.UnitType.Commander)
                                {
                                    WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial("WB000TUTTUT019",false,0,0,false,false);
                                }
                            }

                            // Objective hexagon textures are reset before the state change so they
                            // do not stay drawn while the selected stack's moves are shown.
                            this.ResetObjectivesHexagonsTexture();

							// Set the state with an intermediate state
                            m_actionManagerStateMachine.SetStateWithIntermediateState((int)ActionStates.SelectedStateMine, (int)ActionStates.ComputePath, false );
						}
						else
						{
							// An enemy stack is selected but handled by its own state, without the
							// own-stack panel, sound or effect setup above.
							m_actionManagerStateMachine.SetState( (int)ActionStates.EnemyStackSelectedState );
						}
					}
					else
                    {
                        // Update the cursor pos on any hexagon picked
						this.UpdateEmptyCursorPosition( hexPicked );

						// Stay on the SelectionState
						m_actionManagerStateMachine.SetState( (int)ActionStates.SelectionState, true );
					}
				}
			}
		}

		// Debug button that lets user skip impulsion
		if (PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick)
		{
			// The flag is cleared first so one debug press ends exactly one impulsion.
			PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick = false;
			m_actionManagerStateMachine.SetState((int)ActionStates.EndImpulsion);
		}
	}


	/// <summary>
	/// Cleans up any result highlight left when leaving SelectionState by a path other than the
	/// result shortcut.
	/// </summary>
	private void OnExit_SelectionState()
	{
		// Test if we are still waiting for the result to be hidden
		if (m_hexResult != null)
		{
			// m_hexResult is not cleared here, only its material and overlay; the flag below stops
			// the result shortcut from firing afterwards.
			m_hexResult.SetMaterial(Hexagon.HexagonTexture.StandardTexture);
            WBGameSceneManager.GetSceneManager().m_hexagonTextureManager.HideTexture(m_hexResult);
		}
		// Disable
		m_haveToDiplayResult = false;
        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT012");

	}

	#region private methods 

	// Check if a stack can be selected
    bool CanSelectStack( GameObject selectedStack )
	{
        // The && chain short-circuits, so a null object or one without a UnitStack returns false
        // before LogicStack is read; stacks with visibility None are never selectable.
        return (selectedStack != null) && (selectedStack.GetComponent<UnitStack>() != null) && (selectedStack.GetComponent<UnitStack>().LogicStack.Visibility > StackVisibility.None);
	}

	// Raycast from the last click position on hexes and units
	private bool GetPickingInfo(out RaycastHit hitInfo)
	{
		// Uses the last recorded click position, not the current pointer, so it matches the click
		// that triggered the update.
		Ray ray = Camera.main.ScreenPointToRay(InputManagerUnity.Instance.InputManager.LastClickPos);

		// Each layer index becomes one bit; if Hexes were layer 8 and Units layer 9 the mask would
		// be 256 | 512 = 768, and the raycast ignores every other layer.
		int layerMask = 1 << LayerMask.NameToLayer("Hexes");
		layerMask |= 1 << LayerMask.NameToLayer("Units");

		// With float.MaxValue as distance, any collider on those layers along the ray can be hit,
		// and only the nearest hit is returned.
		return Physics.Raycast(ray, out hitInfo, float.MaxValue, layerMask);
	}

	// Select the stack
	void SelectStack( GameObject selectedStack )
	{
		// Must be set first: the cursor placement and the logic and effect lookups below all read
		// m_currentSelectedStack.
		m_currentSelectedStack = selectedStack;
		
		// reset the cursor animation
		this.m_selectedUnitCursor.ResetAnimation();
		
		// The cursor is placed on the stack before its logic is cached, using the stack's own
		// coordinates.
		this.ActivateSelectionCursor( m_currentSelectedStack );

		// Get the unit stack
		m_stackLogic = m_currentSelectedStack.GetComponent<UnitStack>().LogicStack;

        // Unity's bool conversion makes this false for a null or destroyed EffectManager; a
        // previous stack's effect is put back to SelectionState before the field is replaced, so
        // only the new stack shows a selected effect.
        if (m_currentEffectManager)
        {
            m_currentEffectManager.SetState(ActionStates.SelectionState);
        }
		// The effect manager is found through the UnitStack's graphic stack and its effect object;
		// each step needs that component to exist.
		this.m_currentEffectManager = m_currentSelectedStack.GetComponent<UnitStack>().m_graphicStack.GetComponent<StackGraphic>().m_effect.GetComponent<EffectManager>();

        DebugConsole.Log(m_stackLogic.GetStackSupplyLevel());

        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT006");
        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT042");
        
	}

	// Activate the selection cursor
	void ActivateSelectionCursor( GameObject stack )
	{
		// The map manager maps the stack's logical coordinates back to the graphic hexagon, whose
		// height sets the cursor altitude.
		MapCoordinate stackCoordinates = stack.GetComponent<UnitStack>().LogicStack.GetCoordinates();
        GameObject stackHexagon = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_mapManager.GetGraphicHexagonByCoord(stackCoordinates);

		this.m_selectionCursor.SetActive( true );
        // x and z follow the stack, y sits 0.1 above the hexagon's bounds height; for a bounds
        // height of 0.5 the cursor is at y = 0.6.
        this.m_selectionCursor.transform.position = new Vector3( stack.transform.position.x, stackHexagon.renderer.bounds.size.y + 0.1f, stack.transform.position.z );
	}

	// deactivate the selection cursor
	void DeactivateSelectionCursor()
	{
		this.m_selectionCursor.SetActive( false );
    }

    /// <summary>
    /// Chooses the cursor animation from the selection: no stack uses enemy_act; a player stack
    /// with no reachable, zone-of-control, targetable or strategic hexagons uses player_desact; an
    /// enemy stack on a targetable hexagon uses enemy_act.
    /// </summary>
    private void LaunchAnimationCursor()
    {
        if (m_currentSelectedStack == null )
        {
			Debug.Log("Launch animation enemy selection");
            this.m_selectedUnitCursor.LaunchAnimation(SelectedUnitCursor.SelectedCursorType.enemy_act);
        }
        else
        {
            // my unit
            if (m_stackLogic.IsPlayerStack())
            {
                // All four hexagon lists empty means the player stack has nothing to do this turn,
                // so the inactive player cursor is shown.
                if (m_currentAvailableGraphicHexagons.Count == 0 && m_currentVisibleZocGraphicHexagons.Count == 0 && m_currentTargetableGraphicHexagons.Count == 0 && m_currentStratAvailableGraphicHexagons.Count == 0)
                {
                    this.m_selectedUnitCursor.LaunchAnimation(SelectedUnitCursor.SelectedCursorType.player_desact);
                }
                else
                {
                    this.m_selectedUnitCursor.LaunchAnimation(SelectedUnitCursor.SelectedCursorType.player_act);
                }
            }
            // enemy unit
            else
            {
                // The enemy cursor is active only when the stack's current hexagon is targetable
                // according to the scenario logic.
                if( this.m_stackLogic.ScenarioLogic.IsTargetableHexagon( this.m_stackLogic.CurrentOccupiedHexagon ) )
                {
                    this.m_selectedUnitCursor.LaunchAnimation(SelectedUnitCursor.SelectedCursorType.enemy_act);
                }
                else
                {
                    this.m_selectedUnitCursor.LaunchAnimation(SelectedUnitCursor.SelectedCursorType.enemy_desact);
                }
            }
            
        }
    }

	#endregion


	/// <summary>
	/// State to go when an action is done
	/// </summary>
	public void SetSelectionState()
	{
        // Objective textures are reset before the state change, as in the own-stack selection
        // path.
        this.ResetObjectivesHexagonsTexture();
		// Returns to SelectionState with ComputePath given as the intermediate state, matching the
		// call used when an own stack is selected.
		m_actionManagerStateMachine.SetStateWithIntermediateState((int)ActionStates.SelectionState, (int)ActionStates.ComputePath, false);
	}


	/// <summary>
	/// Beware, use this method not to select a new UnitStack but to reinitilize the UnitStack selection
	/// </summary>
	public void DeselectStack()
	{
        // Clears the path, hexagon textures and cursor animation before the stack reference is
        // dropped, while the current selection is still available.
        this.Deletepath();

        // Done after the path is removed and before m_currentSelectedStack is cleared.
        this.ResetHexagonsTexture();

        // Stops only the selected-unit cursor animation; the selection cursor object itself is not
        // deactivated here.
        this.m_selectedUnitCursor.StopAnimation();


		// Reset selected units now
		if ( m_currentSelectedStack != null && m_currentSelectedStack.GetComponent<UnitStack>() != null )
		{
			// Units chosen inside the stack are reset in logic, then move and idle effects are
			// stopped on the graphic stack.
			m_currentSelectedStack.GetComponent<UnitStack>().LogicStack.ResetSelectedUnits();
            m_currentSelectedStack.GetComponent<UnitStack>().StopMoveAndIdleEffect();
		}

		// Deselect
		m_currentSelectedStack = null;

        // Reset selected hex
        m_selectedHex = null;

        // Reset the unitsack panel and the unit details panel
        UnitStackPanel unitStackPanel = (UnitStackPanel)GUIManager.Instance.GetPage( UniSWFPageId.UnitStackPanel );
        // All three unit panels are hidden so no information about the deselected stack stays on
        // screen.
        unitStackPanel.HideUnitStack();
		UnitDetailsPanel unitDetailsPanel = (UnitDetailsPanel)GUIManager.Instance.GetPage( UniSWFPageId.UnitDetailsPanel );
        // The details and material panels are hidden by their root visibility.
        unitDetailsPanel.Root.visible = false;
		UnitMaterialPanel unitMaterialPanel = (UnitMaterialPanel)GUIManager.Instance.GetPage( UniSWFPageId.UnitMaterialPanel );
        unitMaterialPanel.Root.visible = false;
        // Hide tutorial 02
        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial(TutorialsID.WB000TUTTUT002);

	}


	/// <summary>
	/// Puts every hexagon in the selected stack's zone-of-control list back to the standard
	/// material; m_currentSelectedStack must not be null when this is called.
	/// </summary>
	private void ResetZoc()
	{
		StackLogic stack = m_currentSelectedStack.GetComponent<UnitStack>().LogicStack;
        // Logs the occupied hexagon's grid coordinates and the size of the zone-of-control list
        // before resetting it.
        Debug.Log("hide hex "+stack.CurrentOccupiedHexagon.m_gridCoordinates.m_x+"/"+stack.CurrentOccupiedHexagon.m_gridCoordinates.m_y+"nb zoc : "+stack.ZocList.Count);
		foreach (HexagonLogic hex in stack.ZocList)
		{
			MapCoordinate mapCoord = hex.m_gridCoordinates;
            // Each logical hexagon is mapped to its graphic object through the map manager, and
            // the Hexagon component is read from that object.
            Hexagon hexagon = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(mapCoord).GetComponent<Hexagon>();
			
			// Set mat
			hexagon.SetMaterial(Hexagon.HexagonTexture.StandardTexture);
		}
	}


	#region private methods

	/// <summary>
	/// Resolves a raycast hit to a Hexagon for two hierarchies: a collider whose parent holds the
	/// Hexagon, or a collider two levels under a UnitStack, in which case the stack's occupied
	/// hexagon is looked up instead.
	/// </summary>
	private Hexagon GetHexPicked(RaycastHit hitInfo)
	{
        Hexagon hexPicked = null;

        // The hexagon case is tried first; the stack case only runs when it found nothing.
        if (hitInfo.transform != null && hitInfo.transform.gameObject != null &&
            hitInfo.transform.parent != null
            && hitInfo.transform.parent.GetComponent<Hexagon>() != null)
        {
            hexPicked = hitInfo.transform.parent.GetComponent<Hexagon>();
        }

        // A click on a unit model selects the hexagon under it, so clicking a stack and clicking
        // its hexagon give the same hexagon.
        if (hexPicked == null && hitInfo.transform != null && hitInfo.transform.gameObject != null &&
            hitInfo.transform.parent != null && hitInfo.transform.parent.parent != null
            && hitInfo.transform.parent.parent.GetComponent<UnitStack>() != null)
        {
            GameObject objectPick = hitInfo.transform.parent.parent.gameObject;

            // CurrentOccupiedHexagon is the logical tile; its grid coordinates locate the graphic
            // hexagon below.
            HexagonLogic tileOccupied = objectPick.GetComponent<UnitStack>().LogicStack.CurrentOccupiedHexagon;

            GameObject graphicHexagon = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(tileOccupied.m_gridCoordinates);

            // The Hexagon component sits on the parent of the graphic hexagon, matching the
            // hierarchy checked in the first branch.
            hexPicked = graphicHexagon.transform.parent.GetComponent<Hexagon>();
        }

		// Null when the hit matches neither hierarchy.
		return hexPicked;
	}

	/// <summary>
	/// Returns the stack GameObject for a hit on a unit model or on a hexagon that holds a stack;
	/// null when neither applies.
	/// </summary>
	private GameObject GetStackPicked(RaycastHit hitInfo)
	{

        GameObject stackPicked = null;

        // A hit two levels under a UnitStack gives that stack directly.
        if (hitInfo.transform != null && hitInfo.transform.gameObject != null &&
            hitInfo.transform.parent != null && hitInfo.transform.parent.parent != null
            && hitInfo.transform.parent.parent.GetComponent<UnitStack>() != null)
        {
            stackPicked = hitInfo.transform.parent.parent.gameObject;
        }

        // A hexagon hit is checked afterwards; when the hexagon holds a stack found in the
        // dictionary, that stack replaces any result from the first check.
        if (hitInfo.transform != null && hitInfo.transform.gameObject != null &&
            hitInfo.transform.parent != null && hitInfo.transform.parent.GetComponent<Hexagon>() != null)
        {
            Hexagon hexPicked = hitInfo.transform.parent.GetComponent<Hexagon>();

            if (hexPicked.m_logicHexagon.StackLogic != null)
            {
                // The unit manager's dictionary maps each StackLogic to its GameObject;
                // ContainsKey avoids an exception from the indexer.
                Dictionary<StackLogic, GameObject> stacks =  WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.UnitStacks;
                if (stacks.ContainsKey(hexPicked.m_logicHexagon.StackLogic))
                {
                    stackPicked = stacks[hexPicked.m_logicHexagon.StackLogic];
                }
                else
                {
                    // A logical stack with no entry leaves stackPicked unchanged and only logs an
                    // error.
                    Debug.LogError("ActionManager_SelectionState> Could not find stack logic in stack dictionnary");
                }
            }
       }

		// CanSelectStack tests this value for null before use.
		return stackPicked;
	}


	/// <summary>
	/// Add the script to list : use in Update Stack path
	/// </summary>
	/// <param name="mapCoord">coordinates of the hexagon</param>
	/// <param name="list">list receiving the hexagon script</param>
	public void AddHexagonScriptToList(MapCoordinate mapCoord, List<Hexagon> list)
	{
		// Does nothing when the scene manager is not initialised or the list is null, so callers
		// may pass a null list.
		if ( WBGameSceneManager.GetSceneManager().Initialized && list != null )
		{
            // Missing graphics or a parent without a Hexagon component are skipped silently, so
            // the list can end up shorter than the number of coordinates given.
            GameObject graphicHexagon = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(mapCoord);

			if (graphicHexagon != null && graphicHexagon.transform.parent != null )
			{
				// As elsewhere in this class, the Hexagon script sits on the parent of the graphic
				// hexagon.
				Hexagon currentHexScript = graphicHexagon.transform.parent.GetComponent<Hexagon>();

				if (currentHexScript != null)
				{
					// Add hex to list
					list.Add( currentHexScript );
				}
			}
		}
	}


	// Update the empty cursor position
	private void UpdateEmptyCursorPosition( Hexagon hex )
	{
		// Moves the cursor to an empty hexagon; a null hexagon only stops the cursor animation and
		// leaves the selection cursor where it was.
		Debug.Log ("UpdateEmptyCursorPosition");
		if (hex != null)
		{
            // The animation is reset before launching, so LaunchAnimationCursor starts the chosen
            // animation from its beginning.
            m_selectedUnitCursor.ResetAnimation();

            // LaunchAnimationCursor reads m_currentSelectedStack and m_stackLogic, so the
            // animation depends on any stack still selected.
            this.LaunchAnimationCursor();
            this.m_selectionCursor.SetActive(true);
            // Same height rule as ActivateSelectionCursor: hexagon bounds height plus 0.1, at the
            // hexagon's x and z.
            this.m_selectionCursor.transform.position = new Vector3(hex.transform.position.x, hex.GraphicHexagon.renderer.bounds.size.y + 0.1f, hex.transform.position.z);
		}
		else
		{
            // The selection cursor object is left active; only the animation stops.
            this.m_selectedUnitCursor.StopAnimation();
		}
	}

	#endregion


    /// <summary>
    /// Sets up a new scenario run once on entry: it may shorten the scenario, hides the cursor and
    /// menu bar, caches the master mind, logs the start event and starts the journal music.
    /// </summary>
    private void OnEnter_StartGameScenario()
    {
        // With the restriction on, the end turn becomes starting turn plus the allowed duration; a
        // start turn of 5 with a duration of 3 gives end turn 8.
        if (RestrictionManager.Instance.m_restrictScenarioDuration)
        {
            WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().OverwriteEndTurn(WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().m_startingTurn + RestrictionManager.Instance.m_restrictedScenarioTurnDuration);
        }
        // Marks the AI as finished, so nothing waits on it when play begins.
        m_artificialIntelligenceEnded = true;
        this.m_selectionCursor.SetActive(false);
        Debug.Log("ActionManager - StartGameScenario");
        IngameMenuBar menubar = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
        menubar.ChangeIngameMenuBarState(IngameMenuBar.IngameMenuBarState.Invisible);
		// Cached once here for the impulsion states that follow.
		m_masterMind = WBGameSceneManager.GetSceneManager().m_scenarioManager.MasterMind;

		HandleFlurryStartInformation();

        GUIManager.Instance.m_ambientSound.StartJournalMusic();
    }

    /// <summary>
    /// Runs each frame and returns early until scene initialisation is done, then picks where play
    /// resumes and plans the states after StartTurn and FinishImpulsion.
    /// </summary>
    private void Update_StartGameScenario()
    {
        // Do nothing until camera intro is over && also SceneManager.Init 
        if (!WBGameSceneManager.GetSceneManager().IsInitDone())
        {
            return;
        }

        // restart multi
		if ( PersistantSceneObjectHandler.Instance.MultiplayerGame )
		{
            // In a multiplayer game the resume point comes from the stored turn and impulsion; the
            // turn is converted to its displayed number, where 1 is the first turn.
            if (WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().GetCurrentTurnDisplayed(PersistantSceneObjectHandler.Instance.MultiCurrentTurn) == 1) // First turn
			{
                // First turn, impulsion 1: play the intro and go StartTurn then StartImpulsion.
                if (PersistantSceneObjectHandler.Instance.MultiCurrentImpulsion == 1) // First impulsion
				{
                    // The intro camera transition is started and the intro flag set before
                    // StartTurn is entered.
                    WBGameSceneManager.GetSceneManager().m_cameraController.StartIntroToJournalTransition();

					m_displayStartTurnIntro = true;
					// Planned transitions are registered before entering StartTurn so
					// that the state knows where to go once the intro ends.
					m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.StartTurn, (int)ActionStates.StartImpulsion);
					m_actionManagerStateMachine.SetState((int)ActionStates.StartTurn);
				}
                else if (PersistantSceneObjectHandler.Instance.MultiCurrentImpulsion == 2) // First impulsion OVER
				{
                    // First turn, impulsion 2: with the intro, StartTurn leads to FinishImpulsion
                    // and then ChangeImpulsion.
                    WBGameSceneManager.GetSceneManager().m_cameraController.StartIntroToJournalTransition();

					m_displayStartTurnIntro = true;
					m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.StartTurn, (int)ActionStates.FinishImpulsion);
					m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.FinishImpulsion, (int)ActionStates.ChangeImpulsion);
					m_actionManagerStateMachine.SetState((int)ActionStates.StartTurn);
					
				}
				else
				{
                    // First turn, any other impulsion: no intro, the camera jumps to its ingame
                    // position and play goes straight to FinishImpulsion then ChangeImpulsion.
                    m_displayStartTurnIntro = false;
                    // IntroEnded is called because the intro is skipped in this case.
                    WBGameSceneManager.GetSceneManager().IntroEnded();
                    WBGameSceneManager.GetSceneManager().m_cameraController.SetIngameCameraPositionInstant();

					m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.FinishImpulsion, (int)ActionStates.ChangeImpulsion );
					m_actionManagerStateMachine.SetState((int)ActionStates.FinishImpulsion);
				}
			}
            else if (PersistantSceneObjectHandler.Instance.MultiCurrentImpulsion == 1)
			{
				// Later turn, impulsion 1: no intro; FinishImpulsion leads to ChangeImpulsion, and
				// StartTurn is planned to lead to StartImpulsion for the turn that follows.
				Debug.Log("Update_StartGameScenario MultiCurrentImpulsion == 1");
				m_displayStartTurnIntro = false;
                WBGameSceneManager.GetSceneManager().IntroEnded();
                WBGameSceneManager.GetSceneManager().m_cameraController.SetIngameCameraPositionInstant();

				m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.FinishImpulsion, (int)ActionStates.ChangeImpulsion );
				m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.StartTurn, (int)ActionStates.StartImpulsion);
				m_actionManagerStateMachine.SetState((int)ActionStates.FinishImpulsion);
			}
            else if (PersistantSceneObjectHandler.Instance.MultiCurrentImpulsion == 2)
			{
				// Later turn, impulsion 2: same plan as first turn impulsion 2, including the
				// intro transition.
				Debug.Log("Update_StartGameScenario MultiCurrentImpulsion == 2");
                WBGameSceneManager.GetSceneManager().m_cameraController.StartIntroToJournalTransition();

				m_displayStartTurnIntro = true;
				m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.StartTurn, (int)ActionStates.FinishImpulsion);
				m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.FinishImpulsion, (int)ActionStates.ChangeImpulsion );
				m_actionManagerStateMachine.SetState((int)ActionStates.StartTurn);
				
			}
			else
			{
				// Any other impulsion on a later turn: no intro, straight to FinishImpulsion then
				// ChangeImpulsion.
				m_displayStartTurnIntro = false;
                WBGameSceneManager.GetSceneManager().IntroEnded();
                WBGameSceneManager.GetSceneManager().m_cameraController.SetIngameCameraPositionInstant();

				m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.FinishImpulsion, (int)ActionStates.ChangeImpulsion );
				m_actionManagerStateMachine.SetState((int)ActionStates.FinishImpulsion);
			}
		}
		else
		{
			// If resuming the game scenario
			if ( PersistantSceneObjectHandler.Instance.LoadingFromSave)
			{
				// Resuming from a save enters StartGameScenarioSmooth, with StartTurn planned to
				// lead to StartImpulsion.
				m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.StartTurn, (int)ActionStates.StartImpulsion);
                m_actionManagerStateMachine.SetState((int)ActionStates.StartGameScenarioSmooth);
               
			}
			else
			{
                // A new solo scenario plays the intro transition and goes StartTurn then
                // StartImpulsion.
                Debug.Log("StartGameScenario");
                // Switch camera to state intro2 (which shows the flag of the faction starting to play)
                WBGameSceneManager.GetSceneManager().m_cameraController.StartIntroToJournalTransition();
				Debug.Log("IntroJournal over");
				m_displayStartTurnIntro = true;
				m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.StartTurn, (int)ActionStates.StartImpulsion);
				m_actionManagerStateMachine.SetState((int)ActionStates.StartTurn);
			}
		}
    }


    /// <summary>
    /// Applies profile settings on leaving: the stored grid integer is cast to a GridState, and the
    /// objectives setting is saved for Update_StartImpulsion to apply.
    /// </summary>
    private void OnExit_StartGameScenario()
    {
        IngameMenuBar.GridState state = (IngameMenuBar.GridState)WBProfileManager.Instance.CurrentProfile.Grid;
        IngameMenuBar menuBar = GUIManager.Instance.GetPage<IngameMenuBar>(UniSWFPageId.IngameMenuBar);
        menuBar.SetGridState(state);
        // The saved objective display state is applied later, when the impulsion flag is
        // dismissed.
        m_savedObjectivesDisplayState = (ObjectiveDisplayStates)WBProfileManager.Instance.CurrentProfile.Objectives;
	}


	/// <summary>
	/// Logs one of two scenario-start events depending on a camera mode integer stored in
	/// PlayerPrefs; a missing key reads as 1, which counts as 3D.
	/// </summary>
	private void HandleFlurryStartInformation()
    {
        int mode = PlayerPrefs.GetInt("com.warsandbattles.Camera3D", 1);
        if (mode == 1)
        {
            WBFlurryManager.Instance.LogEvent(WBFlurryManager.ScenarioStarted3D, false, null);
        }
        else
        {
            WBFlurryManager.Instance.LogEvent(WBFlurryManager.ScenarioStarted2D, false, null);
        }
    }

	/// <summary>
	/// Impulsion 1 skips the solo logic and graphic start here; any other impulsion creates its
	/// random values, starts in logic, then refreshes the map graphics.
	/// </summary>
	private void OnEnter_StartImpulsion()
	{
		if ( m_scenarioLogic.ScenarioDatas.CurrentImpulsion != 1 )
		{
			StartImpulsionSoloLogic();
			StartImpulsionSoloGraphic();
		}

        // The menu bar is hidden while the impulsion flag and title band are shown.
        IngameMenuBar menubar = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
        menubar.ChangeIngameMenuBarState(IngameMenuBar.IngameMenuBarState.Invisible);

        Debug.Log("ActionManager - StartImpulsion");

		// Reset the impulsion display timer
		m_startImpulsionTime = 0f;
		// Logs the scenario logic and its data objects.
		UnityEngine.Debug.Log("[OnEnter_StartImpulsion] " + m_scenarioLogic + " " + m_scenarioLogic.ScenarioDatas);
		// UI Impulsion
		float[] colorRGBA = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().GetFactionLightColor(WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ScenarioDatas.ActiveFaction);
		Color color = new Color(colorRGBA[0], colorRGBA[1], colorRGBA[2], colorRGBA[3]);

        // Faction1 gets its title text and flag; every other faction uses the Faction2 text and
        // flag.
        if (WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ScenarioDatas.ActiveFaction == ScenarioConstants.Faction.Faction1)
		{
            this.GetPage<IngameTitleBand>(UniSWFPageId.IngameTitleBand).DisplayCampTitleBand("WB000TRAIBP002", m_scenarioLogic.BattleName+"TRAGEN002", color);
            WBGameSceneManager.GetSceneManager().m_flagContainer.DisplayFlag(ScenarioConstants.Faction.Faction1);
		}
		else
		{
            this.GetPage<IngameTitleBand>(UniSWFPageId.IngameTitleBand).DisplayCampTitleBand("WB000TRAIBP002", m_scenarioLogic.BattleName + "TRAGEN003", color);
            WBGameSceneManager.GetSceneManager().m_flagContainer.DisplayFlag(ScenarioConstants.Faction.Faction2);
		}

        GUIManager.Instance.m_soundGUIManager.PlayGUISound("Sound/Ingame/SFX_WAB_Flag");

		// Save the ScenarioData
        WBGameSceneManager.GetSceneManager().m_scenarioManager.LastScenarioData = new ScenarioData(m_scenarioLogic.ScenarioDatas);

        // In 2D camera mode all baked units are hidden; otherwise force points are turned off, and
        // Update_StartImpulsion turns them back on.
        if (WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
        {
            WBGameSceneManager.GetSceneManager().m_meshBakerManager.HideAllUnits();
        }
        else
        {
            WBGameSceneManager.GetSceneManager().m_cameraController.SetAllForcePointActive(false);
        }
	}

	/// <summary>
	/// Each frame, waits until the display time passes or the player clicks, then hides the flag
	/// and moves to the next state; the AI-controlled faction uses its own display time.
	/// </summary>
	private void Update_StartImpulsion()
	{
	    // The AI branch applies only when AI is active and the debug AI faction is the one playing
	    // this impulsion.
	    if (PersistantSceneObjectHandler.Instance.IaActive && PersistantSceneObjectHandler.Instance.DebugArtificialIntelligenceFaction == m_scenarioLogic.ScenarioDatas.ActiveFaction)
        {
            // A click skips the wait for the AI faction as well.
            if (((m_startImpulsionTime > m_impulsionDisplayTimeFlagForIA)) ||
                    (InputManagerUnity.Instance.InputManager.HasClicked))
            {
                WBGameSceneManager.GetSceneManager().m_flagContainer.HideFlag();
                GUIManager.Instance.m_soundGUIManager.PlayGUISound("Sound/Ingame/SFX_WAB_Flag_Off");

                WBGameSceneManager.GetSceneManager().m_cameraController.SetAllForcePointActive(true);
                // For the AI faction the saved objective display is restored only on impulsions 1
                // and 2.
                if (m_scenarioLogic.ScenarioDatas.CurrentImpulsion == 1 ||
                          m_scenarioLogic.ScenarioDatas.CurrentImpulsion == 2)
                {
                    WBGameSceneManager.GetSceneManager().m_actionManager.SetStateObjectives(m_savedObjectivesDisplayState,false,false);
                    IngameMenuBar menuBar = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
                    menuBar.SetFrameObjective(m_savedObjectivesDisplayState);
                }

                GetPage<IngameTitleBand>(UniSWFPageId.IngameTitleBand).HideTitleBand();

                // The AI faction goes to StartImpulsionWaitingIA instead of selection.
                m_actionManagerStateMachine.SetState((int)ActionStates.StartImpulsionWaitingIA);
            }
        }
	    else if ((m_startImpulsionTime > m_impulsionDisplayTimeFlag) ||
			(InputManagerUnity.Instance.InputManager.HasClicked))
		{
            // The ingame message appears only in scenarios with more than two impulsions, and only
            // during impulsions 1 and 2.
            if (m_scenarioLogic.GetMaxImpulsion() > 2 &&
                m_scenarioLogic.ScenarioDatas.CurrentImpulsion < 3)
            {
                GUIManager.Instance.DisplayIngameMessage("WB000TRAIGM001", "WB000TRAIGM002", 3);
            }
		    WBGameSceneManager.GetSceneManager().m_flagContainer.HideFlag();
            GUIManager.Instance.m_soundGUIManager.PlayGUISound("Sound/Ingame/SFX_WAB_Flag_Off");

            WBGameSceneManager.GetSceneManager().m_cameraController.SetAllForcePointActive(true);
            // For a human faction the objective display is restored on every impulsion, unlike the
            // AI branch.
            WBGameSceneManager.GetSceneManager().m_actionManager.SetStateObjectives(m_savedObjectivesDisplayState,false,false);
            IngameMenuBar menuBar = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
            menuBar.SetFrameObjective(m_savedObjectivesDisplayState);

            // On impulsions 1 and 2 auto replenishment takes over when the faction's mode is Auto;
            // otherwise stack HUDs are refreshed and selection starts.
            if (m_scenarioLogic.ScenarioDatas.CurrentImpulsion == 1 ||
                      m_scenarioLogic.ScenarioDatas.CurrentImpulsion == 2)
			{
				StartImpulsionTut();
				// Start supply
                if (m_scenarioLogic.GetReplenishmentModeForFaction(m_scenarioLogic.ScenarioDatas.ActiveFaction) == ScenarioConstants.ReplenishmentMode.Auto)
                {
                    SetAutoReplenishmentState();
                }
                else
                {
                    StartImpulsionUpdateUnitStack();
                    SetSelectionState();
                }
			}
			else
			{
				// Later impulsions refresh the HUDs before the tutorial step, the reverse of the
				// order used for impulsions 1 and 2.
				StartImpulsionUpdateUnitStack();
				StartImpulsionTut();
				// SetState( next impulsion )
				SetSelectionState();
			}
		}

		// Added after the checks, so the first frame in this state sees a time of 0 and the
		// threshold is crossed one frame after the time is reached.
		m_startImpulsionTime += Time.deltaTime;
	}

	private void OnExit_StartImpulsion()
	{
	}

	#region private methods

    // Start new impulsion logic
    public void StartImpulsionSoloLogic()
    {
        // The random values for the impulsion are created before the new impulsion starts in
        // logic.
        m_scenarioLogic.CreateImpulsionRandom();
        m_scenarioLogic.StartNewImpulsion();
    }

    // Start new impulsion graphic
    public void StartImpulsionSoloGraphic()
    {
        // Display graphical units
        UnitManager unitManager = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager;
        // New stacks are displayed first so the visibility refresh below includes them.
        unitManager.DisplayNewStacks();

        // compute visibility FOW
        ScenarioLogic scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        // Enemy visibility is shown when the debug AI faction is playing, or in multiplayer when
        // the active faction is not the player's faction.
        bool displayVisibility = PersistantSceneObjectHandler.Instance.DebugArtificialIntelligenceFaction == m_scenarioLogic.ScenarioDatas.ActiveFaction
            || (PersistantSceneObjectHandler.Instance.MultiplayerGame && m_scenarioLogic.ScenarioDatas.ActiveFaction != m_scenarioLogic.ScenarioDatas.PlayerFaction);
        scenarioLogic.ComputeEnemyUnitsVisibility(displayVisibility);
        // Graphic visibility is refreshed after the logical computation, then fog of war and zone
        // borders follow, and availability is refreshed last.
        unitManager.RefreshVisibilityInformation(true);

		WBGameSceneManager.GetSceneManager().m_fogOfWar.ComputeAllHexagonsVisibility();
		WBGameSceneManager.GetSceneManager().m_controledZoneBorder.UpdateZoneBorder();

        unitManager.RefreshAvailibility();
    }

    // Start new impulsion UI
    public void StartImpulsionUpdateUnitStack()
    {
        // Only stacks of the active faction get their HUD refreshed; the dictionary indexer needs
        // each of them to have an entry in UnitStacks.
        foreach (StackLogic stack in this.m_scenarioLogic.Stacks)
        {
            if (stack.GetStackFaction() == this.m_scenarioLogic.ScenarioDatas.ActiveFaction)
            {
                UnitStack unitStack = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.UnitStacks[stack].GetComponent<UnitStack>();
                unitStack.StackHud.GetComponent<StackHud>().UpdateInformations(30, true,true);
            }
        }
    }

	#endregion

}
