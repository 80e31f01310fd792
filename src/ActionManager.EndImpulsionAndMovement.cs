/*
 * Runs the end-of-impulsion, end-of-turn, movement and opponent-turn states of the action
 * manager's state machine as OnEnter_, Update_ and OnExit_ handlers. In the solo flow,
 * OnEnter_EndImpulsion either proceeds at once or shows a popup whose callbacks set
 * m_endImpulsionOk or m_endImpulsionCancel, and Update_EndImpulsion polls those flags, updates
 * achievement meters, advances the scenario and picks the next state. In the multiplayer flow, the
 * turn is sent over Photon, and the response callbacks and their popups set
 * m_endImpulsionMultiDone and m_errorCancel, which Update_EndImpulsionMulti reads to choose end
 * game, return to the portal or selection. Movement shows a path first, and a second click on the
 * same hex queues a rotation state followed by MovementState. MovementState drives a
 * StackMovementHelper until it finishes and then queues another rotation that leads back to
 * selection.
 */
using System.Collections.Generic;
using System.IO;
using ExitGames.Client.Photon;
using GameRules;
using GameRules.IA;
using pumpkin.events;
using UnityEngine;

public partial class ActionManager : MonoBehaviour
{
	/// <summary>
	/// Reached from Update_EndImpulsionMulti only while m_backToPortalDone is false, so the
	/// analytics event and the scene transition happen once per pass through that state. The
	/// victory type and score are sent as string parameters, and the timed duration event is closed
	/// before the portal transition begins.
	/// </summary>
	void BackToPortal()
	{
		// A direct cast, so a page that is not a LoadingScreen throws InvalidCastException instead
		// of producing null.
		LoadingScreen lscreen = (LoadingScreen)GUIManager.Instance.GetPage(UniSWFPageId.LoadingScreenPanel);

		Dictionary<string, string> dict = new Dictionary<string, string>()
		{
			{ WBFlurryManager.ScenarioEndingParam, m_scenarioLogic.GetVictoryType(false).ToString() },
			{ WBFlurryManager.ScenarioScoreParam, m_scenarioLogic.GetPlayerScore().ToString() }
		};
		WBFlurryManager.Instance.LogEvent(WBFlurryManager.AddIngameEventDetail(WBFlurryManager.ScenarioEndEvent), false, dict);
		WBFlurryManager.Instance.EndTimedEvent(WBFlurryManager.ScenarioDurationEvent);

		// Only an Axis player gets the FROMGAMEAXIS transition. Any other faction value gets
		// FROMGAMEALLIED.
		lscreen.DisplayTransitionScene("Portal", true, m_scenarioLogic.ScenarioDatas.PlayerFaction == ScenarioConstants.Faction.Axis ? TransitionManager.TransitionType.FROMGAMEAXIS : TransitionManager.TransitionType.FROMGAMEALLIED);
	}

	/// <summary>
	/// Clears the current stack before entering selection, so the selection state starts with
	/// nothing selected.
	/// </summary>
	public void ForceSelectionStateAndDeselectStack()
    {
        DeselectStack();
        SetSelectionState();
    }
	void HandleFlurryEndInformation()
	{
		// The stored camera preference defaults to 1 when it has never been saved, so an unset
		// preference logs the 3D event. Only the value 1 counts as 3D, and any other value logs
		// the 2D event.
		if (PlayerPrefs.GetInt("com.warsandbattles.Camera3D", 1) == 1)
		{
			WBFlurryManager.Instance.LogEvent(WBFlurryManager.ScenarioEnded3D);
		}
		else
		{
			WBFlurryManager.Instance.LogEvent(WBFlurryManager.ScenarioEnded2D);
		}
	}

	/// <summary>
	/// Decides whether the impulsion may end without asking the player. Any answer arrives later
	/// through flags that Update_EndImpulsion polls every frame.
	/// </summary>
	void OnEnter_EndImpulsion()
	{
		WBPhotonClient.Instance.ResetTryConnect();

		// Immediate only when the popup preference is stored as 0. The default of 1 means the
		// confirmation popup is shown.
		endImpulsionImmediate = PlayerPrefs.GetInt("com.warsandbattles.Popup", 1) == 0;
		Debug.Log("ActionManager - EndImpulsion " + endImpulsionImmediate);

        IngameMenuBar menu = (IngameMenuBar) GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
        menu.ResetButtons();

        if (!endImpulsionImmediate)
        {
            // True when the AI is enabled and plays the faction that is active now.
            var ia = PersistantSceneObjectHandler.Instance.IaActive && PersistantSceneObjectHandler.Instance.DebugArtificialIntelligenceFaction == m_scenarioLogic.ScenarioDatas.ActiveFaction;
            // True in a multiplayer game when the active faction is not the local player. Both
            // cases skip the popup by setting m_endImpulsionOk directly.
            var multi = PersistantSceneObjectHandler.Instance.MultiplayerGame && !PersistantSceneObjectHandler.Instance.m_scenarioData.ActiveFaction.Equals(PersistantSceneObjectHandler.Instance.m_scenarioData.PlayerFaction);
            if (ia || multi)
            {
                m_endImpulsionOk = true;
            }
            else
            {
                // Until one of the two buttons is clicked, no flag is set, and the state machine
                // stays in EndImpulsion. Validate leads to the next impulsion, and Cancel returns
                // to selection.
                GUIManager.Instance.GetPage<PopUpPanel>(UniSWFPageId.PopUpPanel).DisplayPopUpMessage(LocalstringManager.Instance.GetLocalstring("WB000TRAIBP004"), LocalstringManager.Instance.GetLocalstring("WB000TRAGEN017"), false, true, true, ValidateNextImpulsion, CancelNextImpulsion);
            }
        }

		// Cleared on every entry, whether or not the popup is shown.
		m_combatResultList.Clear();
	}

	/// <summary>
	/// Polled each frame. When the impulsion may end, every branch below sets a new state, so the
	/// state is left in the same frame.
	/// </summary>
	void Update_EndImpulsion()
	{
		if (this.endImpulsionImmediate || m_endImpulsionOk)
		{
			// Consumed here so a later pass through this state does not start already confirmed.
			// endImpulsionImmediate is recomputed on each entry instead.
			m_endImpulsionOk = false;
            
            // Achievement meters are only updated when it is the local player's turn.
            if (WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().IsPlayerTurn())
            {
                ScenarioLogic scenario = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();

                foreach (var stack in scenario.GetStacks(StackGetterFlags.SEARCH_IN_AIR | StackGetterFlags.SEARCH_IN_WATER))
                {
                    foreach (UnitData unitData in stack.Units)
                    {
                        // Counts each naval unit whose current movement is below its base
                        // movement, one unit at a time. For example, a naval unit with base 3 and
                        // current 1 adds 1 to AMPH_LAND, while one still at 3 adds nothing.
                        if (stack.GetUnitCurrentMovement(unitData) < stack.GetUnitBaseMovement(unitData) && stack.IsUnitNaval(unitData))
                        {
                            WBProfileManager.Instance.CurrentProfile.IncreaseAchievementMeter(WBProfile.WBAchievementsMeters.AMPH_LAND, 1);
                        }
                    }
                }

                foreach(UnitData unitData in WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().TBPinfos.LostedUnits)
                {
                    // Only losses outside the player's faction count. A single lost unit can raise
                    // both meters below.
                    if(unitData.GetUnitFaction(scenario.ParametersData) != scenario.ScenarioDatas.PlayerFaction)
                    {
                        if (scenario.ParametersData.GetParameterInt(unitData.ExcelId, (int)UnitDataParameterId.TYPE) == (int)ScenarioParameters.UnitType.SUPER_CHAR)
                        {
                            WBProfileManager.Instance.CurrentProfile.IncreaseAchievementMeter(WBProfile.WBAchievementsMeters.KILL_SUPER_CHAR, 1);
                        }
                        // The experience parameter must equal exactly 99. Any other value, higher
                        // or lower, does not count.
                        if (scenario.ParametersData.GetParameterInt(unitData.ExcelId, (int)UnitDataParameterId.EXPERIENCE) == 99)
                        {
                            WBProfileManager.Instance.CurrentProfile.IncreaseAchievementMeter(WBProfile.WBAchievementsMeters.KILL_VETERAN, 1);
                        }
                    }
                }
            }

            // Short-circuit order matters here. When the local multiplayer player is active,
            // EndImpulsionSolo is never called, so the faction swap and the scenario's
            // EndImpulsion do not run on this path.
            if (PersistantSceneObjectHandler.Instance.MultiplayerGame && PersistantSceneObjectHandler.Instance.m_scenarioData.ActiveFaction.Equals(PersistantSceneObjectHandler.Instance.m_scenarioData.PlayerFaction))
			{
				m_actionManagerStateMachine.SetState((int)ActionStates.MultiplayerYouInitTurn);
			}
			else if (!EndImpulsionSolo())
			{
				// This is checked after EndImpulsionSolo has run, so the active faction here is
				// the one after the scenario logic ended the impulsion.
				if (m_masterMind != null && PersistantSceneObjectHandler.Instance.IaActive && PersistantSceneObjectHandler.Instance.DebugArtificialIntelligenceFaction == m_scenarioLogic.ScenarioDatas.ActiveFaction)
				{
					m_masterMind.PrepareIAScenarioLogicCopy();
				}

                // CurrentImpulsion is read after EndImpulsion() has advanced it. Impulsion 1 goes
                // through the end-of-turn state; any other goes straight to the start-impulsion
                // banner.
                if (m_scenarioLogic.ScenarioDatas.CurrentImpulsion == 1)
                {
                    m_actionManagerStateMachine.SetState((int)ActionStates.EndTurn);
                }
                else
                {
                    m_actionManagerStateMachine.SetState((int)ActionStates.StartImpulsion);
                }
			}
		}

		// Set by CancelNextImpulsion. The flag is consumed and the player returns to selection
		// without the impulsion advancing.
		if (m_endImpulsionCancel)
		{
			this.m_endImpulsionCancel = false;
			SetSelectionState();
		}
	}

	void OnExit_EndImpulsion()
	{
		// Every tutorial is dropped when leaving, whichever state comes next.
		WBGameSceneManager.GetSceneManager().m_tutorialManager.DropAllTutorials();
	}

	/// <summary>
	/// Ends the impulsion on the scenario logic and reports whether the game is over. Returning
	/// true means EndGameCaller has already been set, so the caller must not set another state.
	/// Returning false leaves the choice of the next state to the caller.
	/// </summary>
	public bool EndImpulsionSolo()
	{
		// Only in hot-seat play (no AI, no multiplayer) is the player faction flipped. Axis
		// becomes Allied, and any other value becomes Axis, so the other side plays from the same
		// device. The flip happens before EndImpulsion, so the scenario logic sees the new player
		// faction.
		if (!PersistantSceneObjectHandler.Instance.IaActive && !PersistantSceneObjectHandler.Instance.MultiplayerGame)
		{
			//swap faction
			if (m_scenarioLogic.ScenarioDatas.PlayerFaction == ScenarioConstants.Faction.Axis)
			{
				m_scenarioLogic.ScenarioDatas.PlayerFaction = ScenarioConstants.Faction.Allied;
			}
			else
			{
				m_scenarioLogic.ScenarioDatas.PlayerFaction = ScenarioConstants.Faction.Axis;
			}
		}

		m_scenarioLogic.EndImpulsion();

		if (m_scenarioLogic.IsEndGameSolo())
		{
			// In multiplayer, the server game is closed before the end-game state is requested.
			if (PersistantSceneObjectHandler.Instance.MultiplayerGame)
			{
				WBClientListener.Instance.CloseGame(PersistantSceneObjectHandler.Instance.m_gameIdOnServer);
			}

			this.m_actionManagerStateMachine.SetState((int)ActionStates.EndGameCaller);

			return true;
		}

		return false;
	}


	/// <summary>
	/// Called by the popup shown in OnEnter_EndImpulsion. It sets the flag that Update_EndImpulsion
	/// reads on its next frame, then closes the popup.
	/// </summary>
	void ValidateNextImpulsion(CEvent mouseEvent)
	{
		m_endImpulsionOk = true;

		GUIManager.Instance.GetPage<PopUpPanel>(UniSWFPageId.PopUpPanel).ClosePopUpPanel();

        GUIManager.Instance.m_soundGUIManager.PlayGUISound("Sound/Ingame/SFX_WAB_Clic_Passer_Ok");
    }

    /// <summary>
    /// Sets the flag that Update_EndImpulsion turns into a return to selection, then closes the
    /// popup and plays the cancel sound.
    /// </summary>
    void CancelNextImpulsion(CEvent mouseEvent)
	{
		this.m_endImpulsionCancel = true;

		GUIManager.Instance.GetPage<PopUpPanel>(UniSWFPageId.PopUpPanel).ClosePopUpPanel();

        GUIManager.Instance.m_soundGUIManager.PlayGUISound("Sound/Ingame/SFX_WAB_Clic_Cancel_Back");
    }

	/// <summary>
	/// Writes the scenario's random-debug log to its own file, but only when DEBUG_RANDOM_NETWORK
	/// is set. The folder is created on first use.
	/// </summary>
	void WriteInDebugRandomFile(string content)
	{
		string directoryPath = FilePathing.ApplicationSaveDataPath + "/DebugRandom/";

		//Flag to write file
        if (ApplicationStaticParameters.DEBUG_RANDOM_NETWORK)
		{
			if (!FileManager.Instance.CheckDirectory(directoryPath))
			{
				FileManager.Instance.CreateDirectory(directoryPath);
			}

			string filePath = directoryPath;

            // The file name uses the current time to the second with a 12-hour clock. Two writes
            // that produce the same name reuse the file.
            filePath += "DebugRandom_" + System.DateTime.Now.ToString("dd-MM-yyyy_hh-mm-ss") + ".cs";

            FileStream mydebugstream = null;

			// An existing file is truncated and rewritten, not appended to.
			if (File.Exists(filePath))
			{
				mydebugstream = File.Open(filePath, FileMode.Truncate, FileAccess.Write);
			}
			else
			{
				mydebugstream = File.Open(filePath, FileMode.Create, FileAccess.Write);
			}

			StreamWriter mystreamWriter = new StreamWriter(mydebugstream);

			mystreamWriter.Write(content);

			// Closing the writer flushes the buffered text and closes mydebugstream with it. The
			// following Close has no further effect.
			mystreamWriter.Close();
			mydebugstream.Close();
		}
	}
	
	/// <summary>
	/// The three flags are reset before subscribing and sending, so values left from an earlier
	/// pass cannot end this state at once.
	/// </summary>
	void OnEnter_EndImpulsionMulti()
	{
		Debug.Log("ActionManager - EndImpulsionMulti");
		Debug.Log("OnEnter_EndImpulsionMulti CurrentImpulsion: " + m_scenarioLogic.ScenarioDatas.CurrentImpulsion);

		m_endImpulsionMultiDone	= false;
		m_errorCancel			= false;
		m_backToPortalDone		= false;

		// Both handlers are registered for the same combined operation code and are told apart by
		// return code. OnExit_EndImpulsionMulti removes both.
		WBClientListener.Instance.SubscribeToPhotonClient(SendNextTurnSuccess, (OperationCode.EndGame | OperationCode.GetGameInfo), ReturnCode.Ok);
		WBClientListener.Instance.SubscribeToPhotonClient(SendNextTurnFail, (OperationCode.EndGame | OperationCode.GetGameInfo), ReturnCode.Error);

		EndImpulsionMulti();
	}

	void Update_EndImpulsionMulti()
	{
		// Nothing happens until the send has finished and the player has dismissed its popup, or
		// until the send has failed and been cancelled.
		if (m_endImpulsionMultiDone)
		{
			if (!m_errorCancel)
			{
                // 4 cas de fins possibles :
                // 1 joueur a capitulé => IsEndGameMultiPlayer() vrai => EndGameCaller 
                // 1 joueur s'est retiré => backToPortal
                // ou victoire par PA ou objectifs => resynchro => seule la victoire fonctionne => EndGameCaller
                // a priori match nul impossible... mais possible suite a problème réseau (les 2 adversaires se croient gagnant).

				if (m_scenarioLogic.IsEndGameMultiPlayer())
				{
					Debug.Log("ActionManager - EndImpulsionMulti Update1");
					m_actionManagerStateMachine.SetState((int)ActionStates.EndGameCaller);
				}
				else if (!m_backToPortalDone)
                {
                    Debug.Log("ActionManager - EndImpulsionMulti Update2");
                    
                    // Set before the call because this Update keeps running while the portal
                    // transition loads, and without the flag BackToPortal would fire every frame.
                    m_backToPortalDone = true;

					this.BackToPortal();
				}
			}
			else
			{
				Debug.Log("ActionManager - EndImpulsionMulti Update3");
                // A failed or cancelled send returns the player to selection, and the turn is not
                // submitted.
                m_actionManagerStateMachine.SetState((int)ActionStates.SelectionState);

            }
        }

		// A debug trigger that is checked whatever the send status. It is cleared first so that it
		// fires once.
		if (PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick)
		{
			PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick = false;
			m_actionManagerStateMachine.SetState((int)ActionStates.EndImpulsionSolo);
		}
	}

	void OnExit_EndImpulsionMulti()
	{
		// Pairs with the subscriptions in OnEnter_EndImpulsionMulti, so the callbacks cannot fire
		// after this state is left.
		WBClientListener.Instance.UnSubscribeToPhotonClient(SendNextTurnSuccess);
		WBClientListener.Instance.UnSubscribeToPhotonClient(SendNextTurnFail);
	}

	/// <summary>
	/// Sends the turn and is called again by RetrySendTurn. When logged in, it sends the game id,
	/// the scenario's action list, the profile grade and whether the game is over, then shows a
	/// spinner. The outcome arrives through SendNextTurnSuccess or SendNextTurnFail. When not
	/// logged in, it shows an error and sets both flags, so Update_EndImpulsionMulti returns to
	/// selection on its next frame.
	/// </summary>
	public void EndImpulsionMulti()
	{
		int gameId = PersistantSceneObjectHandler.Instance.m_gameIdOnServer;

		Debug.Log("Scenario data id " + gameId);
		// Logs the Axis total as "blue" and the Allied total as "Red".
		DebugConsole.Log(string.Concat("blue -> ", m_scenarioLogic.ScenarioDatas.Scores[ScenarioConstants.Faction.Axis].TotalVictoryPoint, " / Red -> ", m_scenarioLogic.ScenarioDatas.Scores[ScenarioConstants.Faction.Allied].TotalVictoryPoint));

		if (WBPhotonClient.Instance.IsLogged)
		{
			// Read once here, so the server receives the end-game state from the moment the turn
			// was sent.
			bool isEndGame = m_scenarioLogic.IsEndGameMultiPlayer();
			WBPhotonClient.Instance.SendNextTurn(gameId, WBGameSceneManager.GetSceneManager().m_scenarioManager.ActionList, WBProfileManager.Instance.CurrentProfile.Grade, isEndGame);
			GUIManager.Instance.GetPage<PopUpPanel>(UniSWFPageId.PopUpPanel).DisplaySpinner(string.Empty, 8f);
        }
		else
		{
			GUIManager.Instance.GetPage<PopUpPanel>(UniSWFPageId.PopUpPanel).DisplayErrorMessage(LocalstringManager.Instance.GetLocalstring("WB000TRASYS014"), false, null);
            WBPhotonClient.Instance.ResetTryConnect();

            m_errorCancel = true;
			m_endImpulsionMultiDone = true;
		}

        // Set on both paths, so any later return to the portal opens on this panel.
        PersistantSceneObjectHandler.Instance.pageToLoadOnPortal = UniSWFPageId.PortalMulti_MyGamePanel;

        Debug.Log(m_scenarioLogic.GetDebugRandomLogs());

        // Runs on every send attempt, including retries. Each attempt may create a new debug file
        // when the flag is enabled.
        this.WriteInDebugRandomFile(m_scenarioLogic.GetDebugRandomLogs());
    }
	/// <summary>
	/// Builds the confirmation text. The second line is appended only when the game is not over.
	/// m_endImpulsionMultiDone is not set here; it is set in SendTurnSuccess once the player
	/// confirms, so the state waits on this popup.
	/// </summary>
	public void SendNextTurnSuccess(OperationResponse op)
	{
        Debug.Log("SendNextTurnSuccess");

        string popupContent = LocalstringManager.Instance.GetLocalstring("WB000TRASYS007");
        if (!m_scenarioLogic.IsEndGameMultiPlayer())
        {
            popupContent += "\n" + LocalstringManager.Instance.GetLocalstring("WB000TRASYS008");
        }

		GUIManager.Instance.GetPage<PopUpPanel>(UniSWFPageId.PopUpPanel).DisplayPopUpMessage(popupContent, LocalstringManager.Instance.GetLocalstring("WB000TRASYS006"), false, true, false, SendTurnSuccess, null);
	}

	/// <summary>
	/// The only place a successful send marks the pass as done. m_errorCancel stays false, so
	/// Update_EndImpulsionMulti goes to end game or the portal.
	/// </summary>
	void SendTurnSuccess(CEvent ce)
	{
        Debug.Log("SendTurnSuccess");

        this.m_endImpulsionMultiDone = true;
		GUIManager.Instance.GetPage<PopUpPanel>(UniSWFPageId.PopUpPanel).ClosePopUpPanel();
	}

	/// <summary>
	/// Offers a choice. Retry calls EndImpulsionMulti again and leaves the flags untouched. Cancel
	/// marks the pass as done with an error.
	/// </summary>
	public void SendNextTurnFail(OperationResponse op)
	{
        Debug.Log("SendNextTurnFail");

        string popupContent = LocalstringManager.Instance.GetLocalstring("WB000TRASYS009") + "\n" + LocalstringManager.Instance.GetLocalstring("WB000TRASYS010");
		GUIManager.Instance.GetPage<PopUpPanel>(UniSWFPageId.PopUpPanel).DisplayPopUpMessage(popupContent, LocalstringManager.Instance.GetLocalstring("WB000TRASYS005").ToUpper(), false, false, true, RetrySendTurn, CancelSendTurn);
	}

	void RetrySendTurn(CEvent ce)
	{
		EndImpulsionMulti();
	}

	/// <summary>
	/// Setting both flags sends Update_EndImpulsionMulti to SelectionState on its next frame.
	/// </summary>
	void CancelSendTurn(CEvent ce)
	{
		this.m_errorCancel			= true;
		this.m_endImpulsionMultiDone = true;
		GUIManager.Instance.GetPage<PopUpPanel>(UniSWFPageId.PopUpPanel).ClosePopUpPanel();
	}

	void OnEnter_EndTurn()
	{
        Debug.Log("ActionManager - EndTurn");
	}

	/// <summary>
	/// Runs on the first update. It saves the profile locally and on the server, runs the
	/// start-of-impulsion solo logic, and moves straight to EndTurnMultiplayer.
	/// </summary>
	void Update_EndTurn()
	{
		WBProfileManager.Instance.SaveCurrentProfile();
		WBClientListener.Instance.SaveProfile(WBProfileManager.Instance.CurrentProfile);
        Debug.Log("[Update_EndTurn] SaveProfile");

		StartImpulsionSoloLogic();

		m_actionManagerStateMachine.SetState((int)ActionStates.EndTurnMultiplayer);
	}

	void OnExit_EndTurn()
    {
        // Static memory is freed before unused assets are unloaded, once per turn as this state is
        // left.
        UnityHelper.FreeStaticMemory();
        Resources.UnloadUnusedAssets();
    }


	void OnEnter_IntermediateState()
	{
		// Reset on entry, so the wait described in Update_IntermediateState is counted from zero
		// on every visit.
		frameCounter = 0;
	}

	void Update_IntermediateState()
	{
		// Switches on the update where the counter equals NB_FRAME_TO_WAIT, which is that many
		// updates plus one after entry. With NB_FRAME_TO_WAIT = 1 the counter reads 0 and 1, so
		// the second update changes state.
		if(frameCounter == NB_FRAME_TO_WAIT)
		{
			m_actionManagerStateMachine.SetState(m_actionManagerStateMachine.StateAfterIntermediate);
			// Also reset here after the switch, so the counter does not carry over even though
			// OnEnter resets it again.
			frameCounter = 0;
		}

		frameCounter++;
	}

	void OnExit_IntermediateState()
	{
	}

    /// <summary>
    /// Entered when a target hex has been picked for the selected stack. It marks the target,
    /// computes the full shortest path to display and the part of it the stack can actually move,
    /// shows the path cost, and draws the path.
    /// </summary>
    void OnEnter_MovementPathDisplay()
    {
        Debug.Log("OnEnter_MovementPathDisplay");
        m_movementPathRenderer.gameObject.SetActive(true);

        HexagonLogic selectedHexagonLogic = m_selectedHex.GetComponent<Hexagon>().m_logicHexagon;

        SetHexagonTargetTexture(selectedHexagonLogic.m_gridCoordinates);

        // Both paths are kept in fields because a later click uses hexMovementPath for the first
        // rotation, and OnEnter_MovementState hands both paths to the movement helper.
        hexDisplayPath = m_stackLogic.ComputeShortestPathList(m_currentTargetHexagon.m_logicHexagon, true);
        hexMovementPath = m_stackLogic.ComputePossiblePath(hexDisplayPath);

        // The cost is shown negated with at most one decimal. A cost of 2.5 shows "-2.5", and 3.0
        // shows "-3".
        WBGameSceneManager.GetSceneManager().m_floatingText.DisplayMessageAtCoord(LocalstringManager.Instance.GetLocalstring("WB000TRASMT003"),
            "-" + m_stackLogic.CurrentPathCost.ToString("0.#"), WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(selectedHexagonLogic.m_gridCoordinates).gameObject.transform.position,
            Color.yellow, true);


        DisplayPath(hexDisplayPath);
        
        GUIManager.Instance.m_soundGUIManager.PlayGUISound("Sound/Ingame/SFX_WAB_Clic_Select_Place");
    }

    /// <summary>
    /// Waits for a click. A change in the unit selection cancels to selection. A second click on
    /// the same reachable hex starts the move, a click on another reachable hex retargets, and any
    /// other click falls back to stack selection or plain selection.
    /// </summary>
    void Update_MovementPathDisplay()
    {
        UpdateDisplaySelectedUnits();

        if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            RaycastHit hit;
            bool picked = GetPickingInfo(out hit);

            // Checked before picking, so a change in which units are selected always abandons the
            // displayed path, wherever the click lands.
            if (m_stackLogic.selectedUnitsHasChange)
            {
                m_currentEffectManager.SetState(ActionStates.SelectedStateMine);

                DeselectStack();
                m_actionManagerStateMachine.SetState((int)ActionStates.SelectionState);
            }
            else if (picked)
            {
                Hexagon pickedHexagon = GetHexPicked(hit);

                if (pickedHexagon == null)
                {
                    m_currentEffectManager.SetState(ActionStates.SelectionState);

                    DeselectStack();
                    SetSelectionState();
                    return;
                }

                // A hex counts as reachable if it is in the normal set, the strategic set or the
                // visible ZOC set.
                if (pickedHexagon != null &&
                    (m_stackLogic.AvailablesHexagons.Contains(pickedHexagon.m_logicHexagon) ||
                      m_stackLogic.StratAvailablesHexagons.Contains(pickedHexagon.m_logicHexagon) ||
                      m_stackLogic.VisibleZocHexagons.Contains(pickedHexagon.m_logicHexagon)))
                {
                    // Clicking the already targeted hex confirms the move.
                    if (pickedHexagon == m_selectedHex)
                    {
                        //PlayerFaction ? -> displayActivation animation
                        if((WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ScenarioDatas.PlayerFaction == WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ScenarioDatas.ActiveFaction)
                            && !WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
                        {
                            UnitStack us = m_currentSelectedStack.GetComponent<UnitStack>();
                            // The bolt animation plays only on the player's own turn, in 3D, and
                            // when at least one unit in the stack has not yet been activated.
                            if (us.LogicStack.Units.Exists((unit) => { return unit.m_unitImpulsionData.Activated == false; }))
                                WBGameSceneManager.GetSceneManager().m_boltAnimationManager.DisplayAnimOnStack(us, false);    
                        }

                        WBGameSceneManager.GetSceneManager().m_floatingText.FinishPausedMessage();


                        m_previousUnitStackOrientation = m_currentSelectedStack.GetComponent<UnitStack>().LogicStack.GetOrientation();

                        Dictionary<UnitStack, MapOrientation> previousUnitStackDictionary = new Dictionary<UnitStack, MapOrientation>()
                        {
                            {m_currentSelectedStack.GetComponent<UnitStack>(), m_previousUnitStackOrientation}
                        };

                        // The first rotation turns the stack from its current orientation to face
                        // the second hex of hexMovementPath. This assumes the path holds the start
                        // hex and at least one step.
                        Dictionary<UnitStack, MapOrientation> unitStackDictionary = new Dictionary<UnitStack, MapOrientation>()
                        {
                            { m_currentSelectedStack.GetComponent<UnitStack>(), hexMovementPath[0].GetOrientationByHexagonFacing(hexMovementPath[1].m_gridCoordinates) }
                        };
                        CreateRotationActions(previousUnitStackDictionary, unitStackDictionary);

                        WBGameSceneManager.GetSceneManager().m_tutorialManager.ValidateTutorial(TutorialsID.WB000TUTTUT002);
                        // MovementState is entered once the rotation state has played the rotations.
                        m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.RotationState, (int)ActionStates.MovementState);
                        m_actionManagerStateMachine.SetState((int)ActionStates.RotationState);
                        GUIManager.Instance.m_soundGUIManager.PlayGUISound("Sound/Ingame/SFX_WAB_Clic_Move_To_Place");
                    }
                    else
                    {
                        // Clicking a different reachable hex records it as the new target and
                        // passes through WaitingState instead of moving.
                        m_selectedHex = pickedHexagon;
                        m_actionManagerStateMachine.SetState((int)ActionStates.WaitingState, true);
                    }
                    return;
                }

                // The click fell outside every reachable hex. The path's stack is dropped, and the
                // click is reinterpreted as a stack pick.
                DeselectStack();
                GameObject pickedStack = GetStackPicked(hit);

                if (CanSelectStack(pickedStack) && !IsMapModeEnabled)
                {
                    SelectStack(pickedStack);
                    // Compares the stack's faction with the active faction, not the player
                    // faction, to decide between own-stack and enemy-stack selection.
                    m_ownStackSelected = (WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ScenarioDatas.ActiveFaction == m_currentSelectedStack.GetComponent<UnitStack>().LogicStack.GetStackFaction());
                    if (m_ownStackSelected)
                    {
                        m_currentEffectManager.SetState(ActionStates.SelectedStateMine);

                        m_currentTargetHexagon = null;

                        UnitStackPanel unitStackPanel = (UnitStackPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitStackPanel);
                        unitStackPanel.NewDisplayUnitStack(m_stackLogic);
                        GUIManager.Instance.m_soundGUIManager.PlayGUISound(GameSoundLoop.Selection_Stack);

                        // Reset the objectives hexagons texture
                        ResetObjectivesHexagonsTexture();

                        // Goes to StackSelection through IntermediateStateTwo instead of switching
                        // directly.
                        m_actionManagerStateMachine.SetStateWithIntermediateState((int)ActionStates.StackSelection, (int)ActionStates.IntermediateStateTwo);
                    }
                    else
                    {
                        m_actionManagerStateMachine.SetState((int)ActionStates.EnnemyStackSelection);
                    }
                }
                else
                {
                    m_currentEffectManager.SetState(ActionStates.SelectionState);

                    // With no selectable stack, or in map mode, the empty cursor is moved to the
                    // clicked hex.
                    Hexagon pickedHexagonForCursor = GetHexPicked(hit);
                    UpdateEmptyCursorPosition(pickedHexagonForCursor);
                    SetSelectionState();
                }
            }
            else
            {
                m_currentEffectManager.SetState(ActionStates.SelectionState);

                DeselectStack();
                SetSelectionState();
            }
        }
    }

    void OnExit_MovementPathDisplay()
    {
        WBGameSceneManager.GetSceneManager().m_floatingText.DeletePausedMessage();
        // The stack is deselected only when selection comes next. Moving on to rotation or waiting
        // keeps the stack selected, and the drawn path is hidden in every case.
        if (m_actionManagerStateMachine.GetNextStateForCurrentState() == (int)ActionStates.SelectionState)
        {
            DeselectStack();
        }
        Deletepath();
    }

    /// <summary>
    /// Builds one point per hex, at the graphic hex position raised by its elevation, and draws
    /// them in path order as an arrow line of three-quarter width.
    /// </summary>
    void DisplayPath(List<HexagonLogic> hexPath)
    {
        List<Vector3> borderPositionsList = new List<Vector3>();


        for (int i = 0; i < hexPath.Count; i++)
        {
            GameObject hextoDrawFrom = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(hexPath[i].m_gridCoordinates);
            // The elevation level is multiplied by the map's step height, e.g.
            // level 2 raises the point by two steps.
            float elevation = hexPath[i].m_elevation * MapManager.MAP_ELEVATION_HEIGHT;

            borderPositionsList.Add(new Vector3(hextoDrawFrom.transform.position.x, hextoDrawFrom.transform.position.y + elevation, hextoDrawFrom.transform.position.z));
        }
            m_movementPathRenderer.CreateBorder(borderPositionsList, MapChangeBorderMaterial.Type.ArrowLine, BorderRenderer.BorderWidth.threeQuarter);
    }

    void Deletepath()
    {
        m_movementPathRenderer.HideBorder();
    }

    /// <summary>
    /// Builds a new movement helper on each entry from the paths and orientation stored by
    /// MovementPathDisplay. Animation is sped up when m_speedUp is set or the 2D camera is on. The
    /// last argument is true while the AI has not ended.
    /// </summary>
    void OnEnter_MovementState()
    {
        Debug.Log("OnEnter_MovementState");

        m_currentEffectManager.SetState(ActionStates.SelectionState);

        bool is2DCamera = WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera();
        m_stackMovementHelper = new StackMovementHelper();
        m_stackMovementHelper.Initialize(m_currentSelectedStack.GetComponent<UnitStack>(),
                                        hexMovementPath,
                                        hexDisplayPath,
                                        m_previousUnitStackOrientation,
                                        m_movementHeightAnimationData,
                                        (m_speedUp || is2DCamera),
                                        0,
                                        !m_artificialIntelligenceEnded);

        // When the helper has a unit stack, its logic stack and effect manager replace the current
        // ones, so later states work on the moved stack.
        if(m_stackMovementHelper.m_unitStack != null)
        {
            m_stackLogic = m_stackMovementHelper.m_unitStack.LogicStack;
            m_currentEffectManager = m_stackMovementHelper.m_currentEffectManager;
        }
    }

    /// <summary>
    /// Advances the movement each frame. Once it ends, every unit of each stack the helper reports
    /// is selected, rotation actions are built from the helper's origin and target orientations,
    /// and rotation is queued to return to selection.
    /// </summary>
    void Update_MovementState()
    {
        m_stackMovementHelper.UpdateMovement(true);

        if (m_stackMovementHelper.HasMovementEnded())
        {
            Dictionary<UnitStack, MapOrientation> previousUnitStackDict = m_stackMovementHelper.GetUnitOriginToRotate();
            Dictionary<UnitStack, MapOrientation> unitStackDict = m_stackMovementHelper.GetUnitToRotate();

            SelectAllUnitsForRotation(unitStackDict);
            CreateRotationActions(previousUnitStackDict, unitStackDict);

            m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.RotationState, (int)ActionStates.SelectionState);
            m_actionManagerStateMachine.SetState((int)ActionStates.RotationState);
        }
    }

    void OnExit_MovementState()
    {
        // Force save after a movement, to ensure end to end turn sync

        m_saveAfterMovement = true;
        // The shared path and helper are cleared on exit, so the next move starts from a new path
        // and a new helper.
        hexMovementPath.Clear();

        m_stackMovementHelper = null;
    }

    /// <summary>
    /// Only the dictionary keys are used. Every unit of each stack is selected, so the following
    /// rotation actions apply to whole stacks, and the orientations are ignored.
    /// </summary>
    public void SelectAllUnitsForRotation(Dictionary<UnitStack, MapOrientation> dictionary)
    {
        // Select all units of units stacks to ...
        foreach (KeyValuePair<UnitStack, MapOrientation> entry in dictionary)
        {
            entry.Key.LogicStack.SelectAllUnits();
        } 
    }

    /// <summary>
    /// Prepares the UI for the opponent's turn. The menu bar switches to the opponent state, the
    /// pass button is hidden, any pending AI skip request is cleared, the camera is restricted, and
    /// the border and spinner animations start.
    /// </summary>
    void OnEnter_MultiplayerOpponentInitTurn()
    {
        Debug.Log("OnEnter_MultiplayerOpponentInitTurn");

        IngameMenuBar menuBar = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
        menuBar.ChangeIngameMenuBarState(IngameMenuBar.IngameMenuBarState.OpponentTurnState);
        menuBar.HidePassButton();

        PersistantSceneObjectHandler.Instance.IaRequestSkip = false;

        IngameCameraController cameraController = WBGameSceneManager.GetSceneManager().m_cameraController;
        cameraController.RestrictCameraOpponentTurn(true);
        IngameIaTurnPanel iaTurn = (IngameIaTurnPanel)GUIManager.Instance.GetPage(UniSWFPageId.IngameIaTurnPanel);
        iaTurn.ShowBorderAnimation();
        iaTurn.PlaySpinnerAnimation();
    }

    /// <summary>
    /// Shows the playing text and leaves for MultiplayerOpponentEndImpulsion on its first update.
    /// </summary>
    void Update_MultiplayerOpponentInitTurn()
    {
        IngameIaTurnPanel iaTurn = (IngameIaTurnPanel)GUIManager.Instance.GetPage(UniSWFPageId.IngameIaTurnPanel);
        iaTurn.ShowIaPlayingText();

        m_actionManagerStateMachine.SetState((int)ActionStates.MultiplayerOpponentEndImpulsion);
    }

    void OnExit_MultiplayerOpponentInitTurn()
    {
        // A new list receives the received actions one by one, so later changes to
        // m_artificialIntelligenceActions do not alter previousActionList itself.
        m_artificialIntelligenceActions = new List<WBAction>();
        foreach (WBAction action in PersistantSceneObjectHandler.Instance.previousActionList)
        {
            m_artificialIntelligenceActions.Add(action);
        }

        // Cleared so the replay of the opponent's actions counts as still running.
        m_artificialIntelligenceEnded = false;

        m_actionManagerStateMachine.SetState((int)ActionStates.MultiplayerOpponentEndImpulsion);
    }

    /// <summary>
    /// Shows the active faction's title band and flag on a background built from the faction
    /// colour's four components. The timer is reset here and measured in
    /// Update_MultiplayerOpponentStartImpulsion.
    /// </summary>
    void OnEnter_MultiplayerOpponentStartImpulsion()
    {
        Debug.Log("ActionManager - MultiplayerOpponentStartImpulsion");
        m_startImpulsionTime = 0f;
        float[] c = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().GetFactionLightColor(m_scenarioLogic.ScenarioDatas.ActiveFaction);
        Color backGroundColor = new Color(c[0], c[1], c[2], c[3]);

        if (m_scenarioLogic.ScenarioDatas.ActiveFaction == ScenarioConstants.Faction.Axis)
        {
            // Only Axis uses the TRAGEN002 suffix on the battle name. Any other faction uses
            // TRAGEN003.
            this.GetPage<IngameTitleBand>(UniSWFPageId.IngameTitleBand).DisplayCampTitleBand("WB000TRAIBP002", m_scenarioLogic.BattleName + "TRAGEN002", backGroundColor);
            WBGameSceneManager.GetSceneManager().m_flagContainer.DisplayFlag(ScenarioConstants.Faction.Axis);
        }
        else
        {
            this.GetPage<IngameTitleBand>(UniSWFPageId.IngameTitleBand).DisplayCampTitleBand("WB000TRAIBP002", m_scenarioLogic.BattleName + "TRAGEN003", backGroundColor);
            WBGameSceneManager.GetSceneManager().m_flagContainer.DisplayFlag(ScenarioConstants.Faction.Allied);
        }

        // In 2D all units are hidden. In 3D they are shown, and force points are switched off
        // until OnExit_MultiplayerOpponentStartImpulsion turns them back on.
        if (WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
        {
            WBGameSceneManager.GetSceneManager().m_meshBakerManager.HideAllUnits();
        }
        else
        {
            WBGameSceneManager.GetSceneManager().m_meshBakerManager.ShowAllUnits();
            WBGameSceneManager.GetSceneManager().m_cameraController.SetAllForcePointActive(false);
        }
    }

    void Update_MultiplayerOpponentStartImpulsion()
    {
        // Ends when the elapsed time passes m_impulsionDisplayTimeFlagForIA or on any click. The
        // time is added after this check, so it reads 0 on the first update.
        if (m_startImpulsionTime > m_impulsionDisplayTimeFlagForIA || InputManagerUnity.Instance.InputManager.HasClicked)
        {
            this.GetPage<IngameTitleBand>(UniSWFPageId.IngameTitleBand).HideTitleBand();
            WBGameSceneManager.GetSceneManager().m_flagContainer.HideFlag();

            // In impulsions 1 and 2 only, the saved objective display is reapplied, and the menu
            // frame is set to full display.
            if (m_scenarioLogic.ScenarioDatas.CurrentImpulsion == 1 || m_scenarioLogic.ScenarioDatas.CurrentImpulsion == 2)
            {
                WBGameSceneManager.GetSceneManager().m_actionManager.SetStateObjectives(m_savedObjectivesDisplayState, false, false);

                IngameMenuBar menu = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
                menu.SetFrameObjective(ObjectiveDisplayStates.FullDisplay);
            }

            StartImpulsionSoloGraphic();
            // Goes to whatever state was planned, not to a fixed one.
            m_actionManagerStateMachine.SetNextStatePlanned();
        }

        m_startImpulsionTime += Time.deltaTime;
    }

    void OnExit_MultiplayerOpponentStartImpulsion()
    {
        // Mirrors OnEnter, which only turned force points off in 3D.
        if (!WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
        {
            WBGameSceneManager.GetSceneManager().m_cameraController.SetAllForcePointActive(true);
        }
    }

    ScenarioConstants.Faction GetOpponentFactionToDisplay()
    {
        // Returns the side opposite the active one. Axis gives Allied, and any other value gives
        // Axis.
        if (m_scenarioLogic.ScenarioDatas.ActiveFaction == ScenarioConstants.Faction.Axis)
        {
            return ScenarioConstants.Faction.Allied;
        }

        return ScenarioConstants.Faction.Axis;
    }

    /// <summary>
    /// Reapplies the display only when the requested state differs or forceUpdate is true. With
    /// saveObjectivePreference, the new state also becomes the saved one, which
    /// MultiplayerOpponentStartImpulsion restores in impulsions 1 and 2.
    /// </summary>
    public void SetStateObjectives(ObjectiveDisplayStates requestedState, bool forceUpdate = false, bool saveObjectivePreference = false)
    {
        if (m_currentObjectivesDisplayState != requestedState || forceUpdate)
        {
            m_currentObjectivesDisplayState = requestedState;
            if (saveObjectivePreference)
            {
                m_savedObjectivesDisplayState = m_currentObjectivesDisplayState;
            }
            SetStateObjectives();
        }
    }

    public void ChangeStateObjectives()
    {
        // Cycles through the values 0, 1 and 2 by adding one modulo three. For example, 2 becomes
        // 3 % 3 = 0.
        m_currentObjectivesDisplayState = (ObjectiveDisplayStates)(((byte)(m_currentObjectivesDisplayState) + 1) % 3);
        m_savedObjectivesDisplayState = m_currentObjectivesDisplayState;
        SetStateObjectives();
        GetPage<IngameMenuBar>(UniSWFPageId.IngameMenuBar).SetFrameObjective(m_currentObjectivesDisplayState);
        // The cycled state is stored in the profile as an int, and the profile is saved at once,
        // so the choice persists.
        WBProfileManager.Instance.CurrentProfile.Objectives = (int)m_savedObjectivesDisplayState;
        WBProfileManager.Instance.SaveCurrentProfile();
    }
}
