/*
 * Runs one player's side of the game map as a Unity component whose Update advances a state
 * machine every frame; each state is written as an enter, per-frame update and exit handler. Debug
 * states form a loop: DebugSelection picks a stack, DebugSelected checks a clicked hex,
 * DebugPathFinding computes and draws the path, and DebugMovement animates it before returning to
 * DebugSelection. These states share the selected stack, the selected hex, the movement path and
 * the graphic-hexagon lists, so each state relies on the one before it having filled them. The
 * start of a turn waits for the camera and then the journal panel before moving on to the planned
 * state. A supply view paints every hex by supply level and removes the paint when it is left.
 * Initialize or DebugInitialize must run before the first Update, since both prepare the state
 * machine and choose its first state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using GameRules;
using GameRules.IA;


/// <summary>
/// ActionManager class.
/// </summary>
public partial class ActionManager : MonoBehaviour
{
    private const string pathPrefab = "Prefabs/hexagon_path";

    /// <summary>
    /// First stack picked in the line-of-sight debug state; the destination field holds the second.
    /// </summary>
    private GameObject m_lineTestOrigin;
    private GameObject m_lineTestDestination;
    /// <summary>
    /// Hexes painted by the last debug line, kept so their standard texture can be restored before
    /// the next line is drawn.
    /// </summary>
    private List<Hexagon> m_oldLine = new List<Hexagon>();
    private StackMovementHelper m_stackMovementHelperSound;
    private ScenarioLogic m_scenarioLogic;
    /// <summary>
    /// The nine ArtificialIntelligence states, leaving out the ambush phase and the reinforcement
    /// state. Because enum aliases share values, RetreatState and MultiplayerOpponentEndImpulsion
    /// equal ArtificialIntelligenceMainState and StartImpulsionWaitingIA equals
    /// ArtificialIntelligenceStartState, so a membership test matches those names too.
    /// </summary>
    private List<ActionManager.ActionStates> IATurnStates = new List<ActionManager.ActionStates>
    {
        ActionManager.ActionStates.ArtificialIntelligenceStartState,
        ActionManager.ActionStates.ArtificialIntelligenceMainState,
        ActionManager.ActionStates.ArtificialIntelligenceMovementState,
        ActionManager.ActionStates.ArtificialIntelligenceAttackState,
        ActionManager.ActionStates.ArtificialIntelligenceCombatAction,
        ActionManager.ActionStates.ArtificialIntelligenceCombatAirUnitsPhase,
        ActionManager.ActionStates.ArtificialIntelligenceRetreatEndPhase,
        ActionManager.ActionStates.ArtificialIntelligenceAnalyzeTurnState,
        ActionManager.ActionStates.ArtificialIntelligenceEndCombatSkip
    };
    public EffectManager m_currentEffectManager;
    public MovementHeightAnimationData m_movementHeightAnimationData;
    /// <summary>
    /// Takes states as ints, so every SetState call casts an ActionStates value.
    /// </summary>
    private StateMachine m_actionManagerStateMachine = new StateMachine();
    private MeshRenderer m_selectionCursorRendererScript;
    public List<CombatResult> m_combatResultList = new List<CombatResult>();
    private List<Hexagon> m_hexList = new List<Hexagon>();
    private WBAction m_artificialIntelligenceCurrentAction;
    public float m_cameraAutomaticMovementDuration = 0.4f;
    public float m_cameraAutomaticMovementZoom = 0.085f;
    private MapCoordinate m_enterTerritoryFirstHex = new MapCoordinate();
    private bool m_enterTerritory;
    private StackVisibility m_enterTerritoryVisibility = StackVisibility.Visible;
    private Dictionary<MapCoordinate, StackVisibility> m_movementVisibilityCache = new Dictionary<MapCoordinate, StackVisibility>();
    private bool m_followStarted;
    public List<WBAction> m_artificialIntelligenceActions;
    private bool m_artificialIntelligenceEnded;
    private bool m_artificialIntelligenceThinking;
    private ArtificialIntelligenceMasterMind m_masterMind;
    private bool m_artificialIntelligenceException;
    private Exception m_exception;
    private List<Renderer> m_movementTransientRenderers = new List<Renderer>();
    private bool m_exit;
    private GroundAttackCombatHelper m_groundAttackCombatHelper;
    private StackLogic m_stackLogicTarget;
    private List<MapCoordinate> m_attackerCoords;
    private MapOrientation m_stackTargetOriginalOrientation;
    private MapCoordinate m_stackTargetOriginalPosition;
    private List<KeyValuePair<StackLogic, RetreatResultAnimation>> m_retreatDisplayResult = new List<KeyValuePair<StackLogic, RetreatResultAnimation>>();
    private List<UnitData> m_pursuitDisplayList;
    private int m_attackerShootTypeForRetreat;
    public AirUnitSplineParameters m_airUnitSplineParameters;
    public AirUnitSplineParameters m_airUnitSplineParameters_bombing;
    private AirUnitCombatHelper m_airUnitCombatHelper;
    private AmbushCombatHelper m_ambushCombatHelper;
    private Hexagon m_hexagonAttacked;
    private List<StackLogic> m_possibleAttackingStacks = new List<StackLogic>();
    private List<AirUnitLogic> m_possibleAirUnits = new List<AirUnitLogic>();
    private bool m_comeFromSelectionState;
    private bool m_bombing;
    private bool m_ambush;
    public CombatResult m_combatResult;
    private Hexagon m_hexResult;
    private bool m_haveToDiplayResult;
    private List<StackLogic> m_retreatToUpdateStacks;
    private EffectManager m_retreatStackEffectManager;
    private float m_2DAnimationCurrentRetreatTime;
    private float m_2DAnimationRetreatTotalTime;
    private Vector3 m_2DAnimationStartPosition;
    public float m_retreatDisplayFlagDuration = 1f;
    private float m_retreatDisplayTimer;
    public float m_retreatFlagOffsetY = 4.5f;
    private bool m_pursuitDone;
    private StackLogic m_currentRetreatStack;
    private RetreatResultAnimation m_currentRetreatResult;
    private float m_currentTimeInState;
    private float m_finalXP;
    private bool m_playXPAnimation;
    private bool m_endImpulsionOk;
    private bool m_endImpulsionCancel;
    private bool endImpulsionImmediate;
    private bool m_endImpulsionMultiDone;
    private bool m_errorCancel;
    private bool m_backToPortalDone;
    private int frameCounter;
    private int NB_FRAME_TO_WAIT = 1;
    private List<HexagonLogic> hexDisplayPath;
    private List<HexagonLogic> hexMovementPath;
    public BorderRenderer m_movementPathRenderer;
    private MapOrientation m_previousUnitStackOrientation;
    private StackMovementHelper m_stackMovementHelper;
    private List<Hexagon> m_ImmediateObjectivesHex = new List<Hexagon>();
    private List<Hexagon> m_NormalObjectivesHex = new List<Hexagon>();
    public GameObject m_objectivesDetailPanelPrefab;
    private List<GameObject> m_objectivesDetailPanelList = new List<GameObject>();
    private ActionManager.ObjectiveDisplayStates m_currentObjectivesDisplayState = ActionManager.ObjectiveDisplayStates.Hidden;
    private ActionManager.ObjectiveDisplayStates m_savedObjectivesDisplayState;
    private List<ReplenishmentAction> m_replenishementActionsToPlay = new List<ReplenishmentAction>();
    private Dictionary<UnitStack, string> m_unitsAnimationName = new Dictionary<UnitStack, string>();
    private Dictionary<UnitStack, MapOrientation> m_unitsAnimationTargetOrientation = new Dictionary<UnitStack, MapOrientation>();
    private Dictionary<RotationAction, StackLogic> m_unitsRotationLinkedStacks = new Dictionary<RotationAction, StackLogic>();
    private bool m_rotationEnded;
    private bool m_speedUp;
    private List<RotationAction> m_rotationActionToPlay = new List<RotationAction>();
    private float timeout;
    private GameObject m_SelectedStackEnemy;
    private Hexagon m_selectedHex;
    private Hexagon m_currentTargetHexagon;
    private GameObject m_currentTargetStack;
    private List<Hexagon> m_currentAvailableGraphicHexagons = new List<Hexagon>();
    private List<Hexagon> m_currentStratAvailableGraphicHexagons = new List<Hexagon>();
    private List<Hexagon> m_currentVisibleZocGraphicHexagons = new List<Hexagon>();
    private List<Hexagon> m_currentTargetableGraphicHexagons = new List<Hexagon>();
    private StackLogic m_stackLogic;
    private GameObject m_currentSelectedStack;
    public GameObject m_selectionCursor;
    public float m_selectionCursorHeight;
    private bool m_ownStackSelected;
    public Hexagon selectedHex;
    private SelectedUnitCursor m_selectedUnitCursor;
    private bool m_saveAfterCombat;
    private bool m_saveAfterMovement;
    public bool m_displayStartTurnIntro;
    private float m_startImpulsionTime;
    public float m_impulsionDisplayTimeFlag = 1f;
    public float m_impulsionDisplayTimeFlagForIA = 1.5f;
    private ActionManager.JournalTransitionState m_currentJournalTransitionState;
    private JournalPanel m_journalPanel;
    private bool m_mode2D;
    private List<Hexagon> m_currentSupplyPointHexagon = new List<Hexagon>();
    private List<Hexagon> m_currentSupplyAttackLevelHexagon = new List<Hexagon>();
    private List<Hexagon> m_currentSupplyOkLevelHexagon = new List<Hexagon>();
    private List<Hexagon> m_currentSupplyMediumLevelHexagon = new List<Hexagon>();
    private List<Hexagon> m_currentSupplyLowLevelHexagon = new List<Hexagon>();
    private List<Hexagon> m_currentSupplyVeryLowLevelHexagon = new List<Hexagon>();
    private List<Hexagon> m_currentNoSupplyHexagon = new List<Hexagon>();

    #region StateMachine method DebugLineOfSight
    private void OnEnter_DebugLineOfSight()
    {
    }
    //------------------------------------------------------------------------
    private void Update_DebugLineOfSight()
    {
        // The first stack clicked while no origin is set becomes the origin. Every later stack
        // replaces the destination, so in this handler the origin stays the first stack picked.
        if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            RaycastHit hitInfo;
            if (GetPickingInfo(out hitInfo))
            {
                // retrieve a stack
                GameObject go = GetStackPicked(hitInfo);

                if (go != null)
                {
                    if (m_lineTestOrigin == null)
                    {
                        m_lineTestOrigin = go;
                    }
                    else
                    {
                        m_lineTestDestination = go;
                    }
                }

                // A line is drawn only for two different stacks. Example: clicking A sets the
                // origin, clicking A again sets the destination to A and draws nothing, and then
                // clicking B draws A to B.
                if (m_lineTestDestination != null && m_lineTestOrigin != null && m_lineTestOrigin != m_lineTestDestination)
                {
                    // The previous line is put back to the standard texture before the new one is
                    // painted, so only one line is visible at a time.
                    foreach (Hexagon hex in m_oldLine)
                    {
                        hex.GraphicHexagon.renderer.material.mainTexture = Resources.Load("Textures/Hexagons/hexagon_standard") as Texture;
                    }

                    m_oldLine.Clear();
                    StackLogic source = m_lineTestOrigin.GetComponent<UnitStack>().LogicStack;
                    StackLogic target = m_lineTestDestination.GetComponent<UnitStack>().LogicStack;

                    MapCubeCoordinate cubeSource = new MapCubeCoordinate(source.GetCoordinates());
                    MapCubeCoordinate cubeTarget = new MapCubeCoordinate(target.GetCoordinates());

                    // The result is a list of steps, each holding one or more coordinates. Steps
                    // with more than one coordinate are painted with the move texture, and
                    // single-coordinate steps with the target texture.
                    List<List<MapCoordinate>> list = cubeSource.LineDrawing(cubeTarget, false);

                    foreach (List<MapCoordinate> coords in list)
                    {
                        Debug.Log("coords.Count " + coords.Count);
                        foreach (MapCoordinate coord in coords)
                        {
                            GameObject graphicHexagon = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(coord);
                            // The Hexagon component sits on the parent of the graphic hexagon
                            // object, not on the object itself.
                            Hexagon hex = graphicHexagon.transform.parent.GetComponent<Hexagon>();

                            m_oldLine.Add(hex);

                            if (coords.Count > 1)
                            {
                                hex.GraphicHexagon.renderer.material.mainTexture = Resources.Load("Textures/Hexagons/hexagon_move") as Texture;
                            }
                            else
                            {
                                hex.GraphicHexagon.renderer.material.mainTexture = Resources.Load("Textures/Hexagons/hexagon_target") as Texture;
                            }
                        }
                    }
                }

            }
        }
    }
    //------------------------------------------------------------------------
    private void OnExit_DebugLineOfSight()
    {
    }
    #endregion DebugLineOfSight

    #region StateMachine method Movment
    #region Actions
    #endregion Actions
    #region StateMachine methods

    private void OnEnter_DebugMovement()
    {
        // A new helper is built on each entry from the selected stack and the path that
        // OnEnter_DebugPathFinding stored in hexMovementPath, so that state must run first.
        m_stackMovementHelper = new StackMovementHelper();

        m_stackMovementHelper.Initialize(m_currentSelectedStack.GetComponent<UnitStack>(), hexMovementPath, hexDisplayPath, m_previousUnitStackOrientation, m_movementHeightAnimationData, false);
        m_currentEffectManager.AccelerationTurn = true;
    }
    //------------------------------------------------------------------------
    private void Update_DebugMovement()
    {
        // A click lowers the effect volume and tells the helper to skip ahead, so the move
        // finishes faster.
        if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            m_currentEffectManager.DecreasingVolume = 0.05f;
            m_stackMovementHelper.SkipAnimation(10);
        }

        // The movement advances once per frame.
        m_stackMovementHelper.UpdateMovement(true);

        // used to update fog of war and quad line of sight
        if (m_stackMovementHelper.HasSwitchedCoordinate())
        {
            MapCoordinate coord = m_stackMovementHelper.GetCurrentCoordinate();
            StackLogic stackLogic = m_stackMovementHelper.StackLogic;

            // For the coordinate just entered, territory visibility is computed first and unit
            // impulsion visibility second. The unit manager refresh comes after both.
            WBGameSceneManager.GetSceneManager().m_fogOfWar.ComputeMovementTerritoryHexagonsVisibility(stackLogic, coord);

            WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ComputeUnitImpulsionVisibility(stackLogic, coord);
            WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.RefreshVisibilityInformation(false);

        }

        // When the movement ends, the state returns to DebugSelection; OnExit_DebugMovement
        // deselects the stack on the way out.
        if (m_stackMovementHelper.HasMovementEnded())
        {
            m_actionManagerStateMachine.SetState((int)ActionStates.DebugSelection);
        }
    }
    //------------------------------------------------------------------------
    private void OnExit_DebugMovement()
    {
        DeselectStack();
    }
    #endregion StateMachine methods
    #endregion DebugMovement

    #region StateMachine method DebugPathFinding
    //------------------------------------------------------------------------
    private void OnEnter_DebugPathFinding()
    {
        // m_selectedHex holds the hex clicked in DebugSelected or in an earlier pass of this
        // state.
        HexagonLogic selectedHexLogic = m_selectedHex.GetComponent<Hexagon>().m_logicHexagon;

        // Define the target of the units
        SetHexagonTargetTexture(selectedHexLogic.m_gridCoordinates);

        // The path is kept in hexMovementPath for OnEnter_DebugMovement and drawn now;
        // OnExit_DebugPathFinding deletes the drawing.
        hexMovementPath = m_stackLogic.ComputeShortestPathList(m_currentTargetHexagon.m_logicHexagon, true);
        DisplayPath(hexMovementPath);
    }
    //------------------------------------------------------------------------
    private void Update_DebugPathFinding()
    {
        UpdateDisplaySelectedUnits();

        // Clicking the hex that already has a path confirms the move. Clicking another reachable
        // hex retargets the path. Any other click, or a click that picks nothing, deselects the
        // stack and returns to DebugSelection.
        if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            RaycastHit hitInfo;
            if (GetPickingInfo(out hitInfo))
            {
                Hexagon hex = GetHexPicked(hitInfo);

                if (hex == null)
                {
                    m_currentEffectManager.SetState(ActionManager.ActionStates.SelectionState);
                    DeselectStack();
                    m_actionManagerStateMachine.SetState((int)ActionStates.DebugSelection);
                }
                else
                {
                    if (hex != null)
                    {
                        // A hex counts as reachable when it is in any of the stack's available,
                        // strategic-available or visible zone-of-control sets.
                        if (m_stackLogic.AvailablesHexagons.Contains(hex.m_logicHexagon) || m_stackLogic.StratAvailablesHexagons.Contains(hex.m_logicHexagon) || m_stackLogic.VisibleZocHexagons.Contains(hex.m_logicHexagon))
                        {
                            if (hex == m_selectedHex)
                            {
                                m_currentEffectManager.SetState(ActionManager.ActionStates.MovementState);
                                m_actionManagerStateMachine.SetState((int)ActionStates.DebugMovement);
                            }
                            else
                            {
                                // The selection is replaced before the refresh, so the path
                                // computed on re-entry goes to the new hex.
                                m_selectedHex = hex;
                                m_actionManagerStateMachine.SetState((int)ActionStates.DebugPathFinding, true); // refresh
                            }
                            // Returning here skips the cancel branch below, so a valid click never
                            // deselects the stack.
                            return;
                        }
                    }

                    m_currentEffectManager.SetState(ActionManager.ActionStates.SelectionState);
                    DeselectStack();
                    m_actionManagerStateMachine.SetState((int)ActionStates.DebugSelection);
                }
            }
            else
            {
                m_currentEffectManager.SetState(ActionManager.ActionStates.SelectionState);
                DeselectStack();
                m_actionManagerStateMachine.SetState((int)ActionStates.DebugSelection);
            }
        }
    }
    //------------------------------------------------------------------------
    private void OnExit_DebugPathFinding()
    {
        // Runs on every way out, whether the move is confirmed or cancelled, so the drawn path
        // never outlives this state.
        Deletepath();
    }
    #endregion StateMachine method

    #region StateMachine method DebugSelected
    private void OnEnter_DebugSelected()
    {
        // The four graphic lists are emptied before UpdateDisplaySelectedUnits repaints them for
        // the current stack.
        m_currentAvailableGraphicHexagons.Clear();
        m_currentStratAvailableGraphicHexagons.Clear();
        m_currentVisibleZocGraphicHexagons.Clear();
        m_currentTargetableGraphicHexagons.Clear();

        UpdateDisplaySelectedUnits();
    }
    //------------------------------------------------------------------------
    private void Update_DebugSelected()
    {
        // Read every frame from the selected GameObject, before any click is handled.
        StackLogic stackLogic = m_currentSelectedStack.GetComponent<UnitStack>().LogicStack;

        UpdateDisplaySelectedUnits();

        // The Z key logs each profiler entry as its name and its total time value.
        if (Input.GetKeyDown("z"))
        {
            foreach (KeyValuePair<string, long> chrono in GameRules.WBProfilerManager.Instance.CpuProfilerResultTotalTimeList)
            {
                Debug.Log(chrono.Key + " -> " + chrono.Value.ToString());
            }
        }
        

        if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            RaycastHit hitInfo;
            GetPickingInfo(out hitInfo);

            if (m_currentSelectedStack != null)
            {
                m_selectedHex = GetHexPicked(hitInfo);
                m_currentTargetStack = GetStackPicked(hitInfo);

                // the current unit stack is selectable
                if (m_selectedHex != null)
                {
                    // Example: with 2 activation points and 3 unactivated units in the selection,
                    // the first condition fails and nothing happens. The click is still consumed
                    // by the return below, so the stack stays selected.
                    if (stackLogic.AvailablesHexagons.Contains(m_selectedHex.m_logicHexagon) || stackLogic.StratAvailablesHexagons.Contains(m_selectedHex.m_logicHexagon) || stackLogic.VisibleZocHexagons.Contains(m_selectedHex.m_logicHexagon))
                    {
                        // Path finding starts only when all three conditions hold: enough
                        // activation points for the unactivated units in the selection, at least
                        // one selected unit, and an available stack.
                        if (stackLogic.ScenarioLogic.ActivationPoints >= stackLogic.GetUnactivatedUnitsCountInSelection()
                            &&
                            stackLogic.SelectedUnits.Count != 0
                            &&
                            stackLogic.IsStackAvailable()
                            )
                        {
                            m_actionManagerStateMachine.SetState((int)ActionStates.DebugPathFinding, true);
                        }

                        return;
                    }
                }

                // A targetable hex goes to EffectAttackSelectedState, which is an alias of
                // CombatPreparation.
                if (m_selectedHex != null && stackLogic.ScenarioLogic.GetTargetableHexagons(stackLogic).Contains(m_selectedHex.m_logicHexagon))
                {
                    m_actionManagerStateMachine.SetState((int)ActionStates.EffectAttackSelectedState);
                    return;
                }

                // Any click that is neither a move nor a target cancels the selection.
                m_currentEffectManager.SetState(ActionManager.ActionStates.SelectionState);
                DeselectStack();
                m_actionManagerStateMachine.SetState((int)ActionStates.DebugSelection);
            }
        }
    }

    //------------------------------------------------------------------------
    private void OnExit_DebugSelected()
    {
    }
    #endregion StateMachine method

    #region StateMachine method DebugSelection
    //------------------------------------------------------------------------
    private void OnEnter_DebugSelection()
    {
        // The scenario logic reference is refreshed on each entry; this is also the only place
        // DebugInitialize's path sets it.
        m_scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();

        m_currentSelectedStack = null;

        m_selectionCursor.SetActive(false);
    }
    //------------------------------------------------------------------------
    private void Update_DebugSelection()
    {
        if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            RaycastHit hitInfo;
            if (GetPickingInfo(out hitInfo))
            {
                GameObject go = GetStackPicked(hitInfo);
                // Only picked objects that carry a UnitStack component can be selected.
                if (go != null && go.GetComponent<UnitStack>() != null)
                {
                    SelectStack(go); // we load the GameObject
                    m_currentEffectManager.SetState(ActionStates.SelectedStateMine); // display selector

                    // The old target is cleared so a new selection cannot reuse the previous
                    // stack's target hex.
                    m_currentTargetHexagon = null;
                    
                    UnitStackPanel unitStackPanel = (UnitStackPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitStackPanel);
                    // The panel is given m_stackLogic after SelectStack has run for the picked
                    // object.
                    unitStackPanel.NewDisplayUnitStack(m_stackLogic);
                    // we need to display the selected action panel
                    m_actionManagerStateMachine.SetState((int)ActionStates.DebugSelected);
                }
            }
        }
    }
    //------------------------------------------------------------------------
    private void OnExit_DebugSelection()
    {
    }
    #endregion StateMachine method DebugSelection

    #region DebugMethods

    private void DeselectDebug()
    {
        // Tears down the debug selection: the path drawing, the hex highlights, the cursor, the
        // selected stack and hex, and the unit panel.
        Deletepath();
        // we remove the highlight effect of the old hexagon
        ResetHexagonsTexture();

        // we disable the cursor
        m_selectionCursor.SetActive(false);
        m_currentSelectedStack = null;
        m_selectedHex = null;

        UnitStackPanel unitStackPanel = (UnitStackPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitStackPanel);
        unitStackPanel.HideUnitStack();
    }

    #endregion DebugMethods

    #region Initialization
    public void Initialize()
    {
        // The camera 2D and 3D events get a handler added on each call, so each added handler runs
        // once per event.
        WBGameSceneManager.GetSceneManager().m_cameraController.OnCamera2D += OnCamera2D;
        WBGameSceneManager.GetSceneManager().m_cameraController.OnCamera3D += OnCamera3D;

        m_movementPathRenderer.gameObject.SetActive(false);

        // The state machine is prepared before any SetState call in this method.
        InitStateMachine();

        m_scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();

        m_selectedUnitCursor = m_selectionCursor.GetComponent<SelectedUnitCursor>();
        m_selectedUnitCursor.SetActionManagerRef(this);

        // StartTurnState is an alias of StartGameScenario, so the same state value is entered.
        m_actionManagerStateMachine.SetState((int)ActionStates.StartTurnState);
    }
    //------------------------------------------------------------------------
    public void DebugInitialize()
    {
        // Unlike Initialize, this path subscribes to no camera events and does not fetch the
        // scenario logic; OnEnter_DebugSelection fetches it.
        InitStateMachine();
        m_selectedUnitCursor = m_selectionCursor.GetComponent<SelectedUnitCursor>();
        m_selectedUnitCursor.SetActionManagerRef(this);
        m_actionManagerStateMachine.SetState((int)ActionStates.DebugSelection);
    }
    //------------------------------------------------------------------------
    public void DebugResetState()
    {
        // The effect manager may not be set yet, so it is reset only when present.
        if (m_currentEffectManager != null)
        {
            m_currentEffectManager.SetState(ActionManager.ActionStates.SelectionState);
        }

        // The debug selection is cleared before the state goes back to DebugSelection.
        DeselectDebug();
        m_actionManagerStateMachine.SetState((int)ActionStates.DebugSelection);
    }
    #endregion Initialization

    #region Unity methods
    private void Update()
    {
        // The current state's per-frame handler is reached only through this call.
        m_actionManagerStateMachine.Update();
    }
    //------------------------------------------------------------------------
    private void LateUpdate()
    {
        // The cursor's MeshRenderer is looked up once, as soon as a cursor exists, and then
        // cached.
        if (m_selectionCursorRendererScript == null && m_selectionCursor != null)
        {
            m_selectionCursorRendererScript = m_selectionCursor.GetComponent<MeshRenderer>();
        }

        if (m_selectionCursorRendererScript != null && m_selectionCursorRendererScript.sharedMaterial != null)
        {
            // Set on the shared material, so every renderer using that material is affected. The
            // value is reapplied every frame, which overrides any change made elsewhere in
            // between.
            m_selectionCursorRendererScript.sharedMaterial.renderQueue = 2985;
        }
    }
    #endregion Unity methods

    /// <summary>
    /// The states registered in InitStateMachine, then the other names the files give some of them.
    /// </summary>
    public enum ActionStates
    {
        SelectionState, SelectedStateMine, SelectedStackEnemy, MovementPathDisplay, MovementState, RotationState,
        ReplenishmentPreparationState, ReplenishmentState, AutoReplenishmentState, ReinforcementState, DebugLineOfSight,
        CombatPreparation, CombatAction, CombatActionLogic, CombatAirUnitsPhase, CombatAmbushPhase, CombatResult,
        DisplayCombatResult, ArtificialIntelligenceStartState, ArtificialIntelligenceMainState,
        ArtificialIntelligenceMovementState, ArtificialIntelligenceAttackState, ArtificialIntelligenceCombatAction,
        ArtificialIntelligenceCombatAirUnitsPhase, ArtificialIntelligenceCombatAmbushPhase,
        ArtificialIntelligenceRetreatEndPhase, ArtificialIntelligenceAnalyzeTurnState,
        ArtificialIntelligenceEndCombatSkip, ArtificialIntelligenceReinforcementState, MultiplayerOpponentInitTurn,
        StartGameScenario, StartTurn, StartImpulsion, MultiplayerOpponentStartImpulsion, EndImpulsion, EndTurn, EndGame,
        ContinueTurn, Objectives, DebugSelection, DebugSelected, DebugPathFinding, DebugMovement, Supply,
        IntermediateState, BombingSelectionState, CombatStartRetreat, CombatRetreatMovement, CombatRetreatHitOrDeath,
        CombatRetreatSurrender, CombatStartPursuit, CombatPursuitChoice, CombatPursuitMovement, EndImpulsionMulti,

        /// <summary>
        /// Each alias below has the same numeric value as the state it names. Casting to int and
        /// comparing with == cannot tell them apart; for example, Impulsion, EndImpulsionSolo and
        /// EndImpulsion are one state.
        /// </summary>
        StartTurnState = StartGameScenario, StartGameScenarioSmooth = ContinueTurn,
        FinishImpulsion = MultiplayerOpponentStartImpulsion, ChangeImpulsion = MultiplayerOpponentInitTurn,
        EndTurnMultiplayer = StartTurn, StartImpulsionWaitingIA = ArtificialIntelligenceStartState,
        MultiplayerYouInitTurn = EndImpulsionMulti, MultiplayerOpponentEndImpulsion = ArtificialIntelligenceMainState,
        EndGameCaller = EndGame, EndImpulsionSolo = EndImpulsion, Impulsion = EndImpulsion,
        ComputePath = IntermediateState, IntermediateStateTwo = IntermediateState, StackSelection = SelectedStateMine,
        WaitingState = MovementPathDisplay, UnitTileDamaging = MovementPathDisplay, StackMovingState = MovementState,
        EnnemyStackSelection = SelectedStackEnemy, EnemyStackSelectedState = SelectedStackEnemy,
        SelectedStateEnemy = SelectedStackEnemy, ResultState = DisplayCombatResult,
        SelectReinforcementPlacement = ReinforcementState, Replenishment = ReplenishmentState,
        ReplenishmentPreparation = ReplenishmentPreparationState, RetreatState = ArtificialIntelligenceMainState,
        MineMove = AutoReplenishmentState, EffectAttackSelectedState = CombatPreparation
    }

    public enum ObjectiveDisplayStates
    {
        /// <summary>
        /// Objective display modes: nothing, full detail panels, or only the marked hexes.
        /// </summary>
        Hidden,
        FullDisplay,
        OnlyHexDisplay
    }

    public enum JournalTransitionState
    {
        /// <summary>
        /// The two phases of Update_StartTurn: waiting for the camera, then waiting for the journal
        /// to close.
        /// </summary>
        CameraTransition,
        Journal
    }

    /// <summary>
    /// A new turn: after the intro's camera transition when there is one, the turn's journal is shown
    /// until closed; then the game camera is placed (end of the intro), the stacks are refreshed and
    /// the planned state follows.
    /// </summary>
    private void OnEnter_StartTurn()
    {
        // Each entry restarts in the camera phase and loads the journal data for the player
        // faction, not the active faction.
        m_journalPanel = GetPage<JournalPanel>(UniSWFPageId.JournalPanel);
        m_currentJournalTransitionState = JournalTransitionState.CameraTransition;
        m_scenarioLogic.LoadTurnBeginningPanelInfos(m_scenarioLogic.ScenarioDatas.PlayerFaction);
    }

    private void Update_StartTurn()
    {
        if (m_currentJournalTransitionState == JournalTransitionState.CameraTransition)
        {
            // With no intro, the journal opens on the first frame; with an intro, it waits for the
            // camera transition to finish.
            if (!m_displayStartTurnIntro || WBGameSceneManager.GetSceneManager().m_cameraController.IsTransitionOver)
            {
                m_journalPanel.DisplayTurnBeginningPanel(m_scenarioLogic);
                m_currentJournalTransitionState = JournalTransitionState.Journal;
            }
        }
        else if (m_journalPanel.Closed)
        {
            // The closed flag is reset before hiding the panel, so the next turn's journal is not
            // treated as already closed.
            m_journalPanel.Closed = false;
            m_journalPanel.HideJournalPanel();
            // The intro runs once: its flag is cleared, the scene is told the intro ended, and the
            // in-game camera is placed at once.
            if (m_displayStartTurnIntro)
            {
                m_displayStartTurnIntro = false;
                WBGameSceneManager.GetSceneManager().IntroEnded();
                WBGameSceneManager.GetSceneManager().m_cameraController.SetIngameCameraPositionInstant();
            }
            StartImpulsionSoloGraphic();
            // The next state is whichever one was planned before this state was entered.
            m_actionManagerStateMachine.SetNextStatePlanned();
        }
    }

    private void OnExit_StartTurn()
    {
    }

    /// <summary>
    /// The menu bar's supply control, from a selection state: the Supply view paints each hex's
    /// supply level; pressed again, it is left.
    /// </summary>
    public void SetSupplyState()
    {
        // Pressing the control while in Supply returns to selection. Otherwise, Supply is entered
        // only from the states IsMapViewAllowed accepts; from MovementState, for example, nothing
        // happens.
        if (GetCurrentState() == ActionStates.Supply)
        {
            SetSelectionState();
        }
        else if (IsMapViewAllowed())
        {
            // The selected stack is dropped before the supply paint covers the map.
            DeselectStack();
            m_actionManagerStateMachine.SetState((int)ActionStates.Supply);
        }
    }

    private bool IsMapViewAllowed()
    {
        ActionStates state = GetCurrentState();
        // Aliases also pass this test, for example StackSelection, which equals SelectedStateMine.
        return state == ActionStates.SelectionState || state == ActionStates.SelectedStateMine || state == ActionStates.SelectedStackEnemy || state == ActionStates.Objectives || state == ActionStates.Supply;
    }

    /// <summary>
    /// Each hex painted with the active faction's supply level there.
    /// </summary>
    private void OnEnter_Supply()
    {
        // The array is indexed by (int)SupplyLevel, so its order must match that enum. Example: a
        // level whose int value is 2 goes into the low-level list. A value above 6 falls outside
        // the seven slots.
        List<Hexagon>[] levels = { m_currentNoSupplyHexagon, m_currentSupplyVeryLowLevelHexagon, m_currentSupplyLowLevelHexagon, m_currentSupplyMediumLevelHexagon, m_currentSupplyOkLevelHexagon, m_currentSupplyAttackLevelHexagon, m_currentSupplyPointHexagon };
        foreach (Hexagon hex in WBGameSceneManager.GetSceneManager().m_mapManager.Hexagons)
        {
            // Levels are computed for the active faction at the moment of entry; they are not
            // recomputed while the view stays open.
            SupplyLevel level = m_scenarioLogic.GetSupplyLevel(hex.m_logicHexagon, m_scenarioLogic.ScenarioDatas.ActiveFaction);
            levels[(int)level].Add(hex);
            // The texture name is built from the level's enum name, so a matching texture must
            // exist for each level.
            hex.SetTexture("hexagon_supply_" + level);
        }
    }

    private void Update_Supply()
    {
        if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            RaycastHit hit;
            if (GetPickingInfo(out hit) && GetHexPicked(hit) != null)
            {
                // A click on a hex shows that hex's terrain in the menu bar; a click that picks no
                // hex does nothing.
                GetPage<IngameMenuBar>(UniSWFPageId.IngameMenuBar).UpdateTerrain(GetHexPicked(hit).m_logicHexagon);
            }
        }

        if (PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick)
        {
            // The debug flag is consumed before jumping to EndImpulsion, which leaves the view
            // through OnExit_Supply.
            PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick = false;
            m_actionManagerStateMachine.SetState((int)ActionStates.EndImpulsion);
        }
    }

    private void OnExit_Supply()
    {
        // All seven lists are walked, in a different order than on entry. Each hex gets its
        // standard material back and its overlay hidden, and each list is emptied so the next
        // entry starts fresh.
        foreach (List<Hexagon> level in new List<Hexagon>[] { m_currentSupplyPointHexagon, m_currentSupplyAttackLevelHexagon, m_currentSupplyOkLevelHexagon, m_currentSupplyMediumLevelHexagon, m_currentSupplyLowLevelHexagon, m_currentSupplyVeryLowLevelHexagon, m_currentNoSupplyHexagon })
        {
            foreach (Hexagon hex in level)
            {
                hex.SetMaterial(Hexagon.HexagonTexture.StandardTexture);
                WBGameSceneManager.GetSceneManager().m_hexagonTextureManager.HideTexture(hex);
            }
            level.Clear();
        }
    }

    /// <summary>
    /// The impulsion's first hint.
    /// </summary>
    private void StartImpulsionTut()
    {
        // Starts a tutorial with this fixed identifier through the scene's tutorial manager.
        WBGameSceneManager.GetSceneManager().m_tutorialManager.StartTutorial("WB000TUTTUT001");
    }
}
