/*
 * Drives four groups of action-manager states: objective highlighting, reinforcement placement,
 * replenishment and unit rotation. Each group has OnEnter_, Update_ and OnExit_ handlers run by
 * m_actionManagerStateMachine, and public Set… methods that switch into them. The states share
 * fields on this partial class: the objective hexagon lists, m_selectedHex, m_stackLogic, the
 * pending replenishment and rotation action lists, and the per-stack animation dictionaries. Work
 * must be queued before a state is entered. SetReplenishmentState stores its list before changing
 * state, and rotation needs m_rotationActionToPlay and m_unitsRotationLinkedStacks filled before
 * OnEnter_RotationState runs.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using GameRules;

public partial class ActionManager : MonoBehaviour
{
	#region ActionManagerRegion

    #region Objectives

    /// <summary>
    /// Applies m_currentObjectivesDisplayState. Hidden restores the hex materials and hides the 3D
    /// panels. FullDisplay rebuilds the objective lists, paints the hexes and shows the panels.
    /// OnlyHexDisplay paints the hexes but keeps the panels hidden.
    /// </summary>
    public void SetStateObjectives()
    {
        switch(m_currentObjectivesDisplayState)
        {
            case ObjectiveDisplayStates.Hidden:
                // Must run before anything clears the lists, because it restores only the hexes
                // still held in m_ImmediateObjectivesHex and m_NormalObjectivesHex, and it then
                // empties them itself.
                ResetObjectivesHexagonsTexture();
                HideObjectivesPanels();
                break;
            case ObjectiveDisplayStates.FullDisplay:
                Debug.Log("ObjectiveDisplayStates.FullDisplay");
                InitializeObjectives();
                DisplayObjectives();
                DisplayObjectivesPanels();
                break;
            case ObjectiveDisplayStates.OnlyHexDisplay:
                InitializeObjectives();
                DisplayObjectives();
                HideObjectivesPanels();
                break;
        }
    }
    /// <summary>
    /// Only the 3D panels are shown on entry; hex highlighting depends on SetStateObjectives and
    /// the current display state.
    /// </summary>
    private void OnEnter_Objectives()
    {
        Debug.Log("[OnEnter_Objectives]");

        DisplayObjectivesPanels();
    }

    /// <summary>
    /// Both lists are cleared first, so repeated calls rebuild them rather than add duplicate
    /// hexes. Objectives are taken for ScenarioDatas.ActiveFaction, not PlayerFaction. Any faction
    /// other than blue or red makes the helpers throw.
    /// </summary>
    public void InitializeObjectives()
    {
        m_ImmediateObjectivesHex.Clear();
        m_NormalObjectivesHex.Clear();
        GetImmediateObjectives(m_scenarioLogic.ScenarioDatas.ActiveFaction);
        GetNormalObjectives(m_scenarioLogic.ScenarioDatas.ActiveFaction);
    }

    /// <summary>
    /// Does nothing unless the display state shows hexes. The immediate texture is set before the
    /// normal one, so a hex in both lists ends up with the normal objective texture.
    /// </summary>
    public void DisplayObjectives()
    {
        if (m_currentObjectivesDisplayState == ObjectiveDisplayStates.FullDisplay || m_currentObjectivesDisplayState == ObjectiveDisplayStates.OnlyHexDisplay)
        {
            InitializeObjectives();
            SetImmediateObjectiveHexagonsTexture();
            SetNormalObjectiveHexagonsTexture();
        }
    }

    /// <summary>
    /// A normal objective is any occupation objective that gives this faction points either at the
    /// end or per turn. For example, VPBlueEndPoints 0 with VPBluePerTurn 1 still counts for blue.
    /// Coordinates without a graphic hexagon are skipped with a warning, so the list may be shorter
    /// than the filtered objectives.
    /// </summary>
    private void GetNormalObjectives(ScenarioConstants.Faction faction)
    {
        List<MapCoordinate> normalObjectives = null;

        if (faction == ScenarioConstants.Faction.FACTION_BLUE)
        {
            IEnumerable<MapCoordinate> normalObjectivesFiltered = m_scenarioLogic.OccupationObjectifs
                .Where(obj => obj.VPBlueEndPoints > 0 || obj.VPBluePerTurn > 0)
                .Select(obj => obj.coordinate);

            normalObjectives = normalObjectivesFiltered.ToList();
        }
        else if (faction == ScenarioConstants.Faction.FACTION_RED)
        {
            IEnumerable<MapCoordinate> normalObjectivesFiltered = m_scenarioLogic.OccupationObjectifs
                .Where(obj => obj.VPRedEndPoints > 0 || obj.VPRedPerTurn > 0)
                .Select(obj => obj.coordinate);

            normalObjectives = normalObjectivesFiltered.ToList();
        }
        else
        {
            throw new Exception("[GetNormalObjectives] Can't get normal objectives of faction: " + faction);
        }

        foreach (MapCoordinate mc in normalObjectives)
        {
            MapManager mapManager = WBGameSceneManager.GetSceneManager().m_mapManager;
            GameObject objHex = mapManager.GetGraphicHexagonByCoord(mc);

            if (objHex == null)
            {
                Debug.LogWarning("Objectives maybe outside game limit: " + mc.m_x + " " + mc.m_y);
                continue;
            }

            // The Hexagon component sits on the parent of the graphic hexagon object, not on the
            // object GetGraphicHexagonByCoord returns.
            GameObject hexagonObject = objHex.transform.parent.gameObject;
            Hexagon unityHex = hexagonObject.GetComponent<Hexagon>();
            m_NormalObjectivesHex.Add(unityHex);
        }
    }

    /// <summary>
    /// Immediate objectives come straight from the scenario's per-faction lists with no filtering.
    /// A coordinate without a graphic hexagon is logged as an error and skipped.
    /// </summary>
    private void GetImmediateObjectives(ScenarioConstants.Faction faction)
    {
        List<MapCoordinate> immediateObjectives = null;

        if (faction == ScenarioConstants.Faction.FACTION_BLUE)
        {
            immediateObjectives = m_scenarioLogic.ImmediateObjectifBlue;
        }
        else if (faction == ScenarioConstants.Faction.FACTION_RED)
        {
            immediateObjectives = m_scenarioLogic.ImmediateObjectifRed;
        }
        else
        {
            throw new Exception("[GetImmediateObjectives] Can't get immediate objectives of faction: " + faction);
        }

        foreach(MapCoordinate coordinate in immediateObjectives)
        {
            GameObject objHex = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(coordinate);
            if(objHex != null)
            {
                Hexagon unityHex = objHex.transform.parent.gameObject.GetComponent<Hexagon>();
                m_ImmediateObjectivesHex.Add(unityHex);
            }
            else
            {
                Debug.LogError("Invalid coordinate for objective : " + coordinate.PrintString());
            }
        }
    }

    /// <summary>
    /// While the current state is Supply, the materials are left as they are, but both lists are
    /// still emptied. After a call made in Supply, the old objective hexes can no longer be
    /// restored through these lists.
    /// </summary>
    public void ResetObjectivesHexagonsTexture()
    {
        bool bSupplyState = (GetCurrentState() == ActionStates.Supply);

        foreach (Hexagon hex in m_ImmediateObjectivesHex)
        {
            if (!bSupplyState)
            {
                hex.SetMaterial(Hexagon.HexagonTexture.StandardTexture);
            }
        }

        foreach (Hexagon hex in m_NormalObjectivesHex)
        {
            if (!bSupplyState)
            {
                hex.SetMaterial(Hexagon.HexagonTexture.StandardTexture);
            }
        }

        m_ImmediateObjectivesHex.Clear();
        m_NormalObjectivesHex.Clear();
    }

    /// <summary>
    /// Uses the same Supply guard as the reset: no material is changed while in Supply.
    /// </summary>
    private void SetImmediateObjectiveHexagonsTexture()
    {
        bool bSupplyState = (GetCurrentState() == ActionStates.Supply);

        foreach (Hexagon hex in m_ImmediateObjectivesHex)
        {
            if (!bSupplyState)
            {
                hex.SetMaterial(Hexagon.HexagonTexture.ImmediateObjectiveTexture);
            }
        }
    }

    /// <summary>
    /// Uses the same Supply guard; this runs after the immediate pass, so its texture wins on
    /// shared hexes.
    /// </summary>
    private void SetNormalObjectiveHexagonsTexture()
    {
        bool bSupplyState = (GetCurrentState() == ActionStates.Supply);

        foreach (Hexagon hex in m_NormalObjectivesHex)
        {
            if (!bSupplyState)
            {
                hex.SetMaterial(Hexagon.HexagonTexture.NormalObjectiveTexture);
            }
        }
    }

    /// <summary>
    /// A click on a hex updates the menu bar's terrain display and changes no state. The debug flag
    /// is cleared before the state change, so one request triggers exactly one jump to Impulsion.
    /// </summary>
    private void Update_Objectives()
    {
        if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            RaycastHit hit;
            bool hitOcurred = GetPickingInfo(out hit);

            if (hitOcurred)
            {
                Hexagon selectedHex = GetHexPicked(hit);

                if (selectedHex != null)
                    this.GetPage<IngameMenuBar>(UniSWFPageId.IngameMenuBar).UpdateTerrain(selectedHex.m_logicHexagon);
            }
        }

        if (PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick)
        {
            PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick = false;
            m_actionManagerStateMachine.SetState((int)ActionManager.ActionStates.Impulsion);
        }
    }

    /// <summary>
    /// Every pooled panel is hidden first, then one is reactivated per objective. For example, with
    /// 5 pooled panels and 3 objectives, panels 0–2 are shown and 3–4 stay hidden.
    /// </summary>
    public void DisplayObjectivesPanels()
    {
        HideObjectivesPanels();

        List<ObjectiveDisplay> objs = m_scenarioLogic.GetObjectivesDisplay3D();

        for (int i = 0; i < objs.Count; i++)
        {
            CreateObjectivePanel(i, objs[i]);
        }
    }

    /// <summary>
    /// Panels are only deactivated, never destroyed, so CreateObjectivePanel can reuse them.
    /// </summary>
    public void HideObjectivesPanels()
    {
        for (int i = 0; i < m_objectivesDetailPanelList.Count; i++)
        {
            m_objectivesDetailPanelList[i].SetActive(false);
        }
    }

    /// <summary>
    /// The pool grows by one only when index equals its current size. Callers must therefore pass
    /// indices in order from 0, as DisplayObjectivesPanels does, or the lookup by index would fail.
    /// </summary>
    private void CreateObjectivePanel(int index, ObjectiveDisplay linkedObj)
    {
        // need a new panel ...
        if (index == m_objectivesDetailPanelList.Count)
        {
            GameObject newObjectivePanel = MonoBehaviour.Instantiate(m_objectivesDetailPanelPrefab) as GameObject;
            newObjectivePanel.name = "ObjPanel_" + index;

            // Each panel is parented under the camera's objectives root and given that root's
            // rotation.
            newObjectivePanel.transform.parent = WBGameSceneManager.GetSceneManager().m_cameraController.m_objectivesDetailRoot.transform;
            newObjectivePanel.transform.rotation = WBGameSceneManager.GetSceneManager().m_cameraController.m_objectivesDetailRoot.transform.rotation;

            m_objectivesDetailPanelList.Add(newObjectivePanel);
        }
        GameObject objectivePanel = m_objectivesDetailPanelList[index];

        objectivePanel.SetActive(true);

        Objectives3DGUI objGui = objectivePanel.GetComponent<Objectives3DGUI>();

        if (objGui != null)
        {
            // The flag is true when the objective's coordinate matches a hex now in
            // m_ImmediateObjectivesHex. Its result therefore depends on the lists having been
            // filled by InitializeObjectives beforehand.
            objGui.Initialize(linkedObj, m_ImmediateObjectivesHex.Find(hex => hex.m_logicHexagon.m_gridCoordinates == linkedObj.m_objective.coordinate)!=null);
        }

    }
    

    /// <summary>
    /// Only the panels are hidden on exit; hex materials stay as they are.
    /// </summary>
    private void OnExit_Objectives()
    {
        HideObjectivesPanels();
        Debug.Log("[OnExit_Objectives]");
    }

    #endregion

    #region Reinforcement

    /// <summary>
    /// Offers only reinforcement-box units whose StartingTurn is at or before the current turn. For
    /// example, on turn 3, units starting on turns 1 to 3 are listed and a turn-4 unit is not.
    /// </summary>
    private void OnEnter_ReinforcementState()
    {
        Debug.Log("OnEnter_ReinforcementState");

        ReinforcementPanel reinforcementPanel = (ReinforcementPanel)GUIManager.Instance.GetPage(UniSWFPageId.ReinforcementPanel);
        UnitStackPanel usPanel = (UnitStackPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitStackPanel);
        usPanel.HideUnitStack();

        //Find Units
        GameRules.ScenarioLogic scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        reinforcementPanel.DisplayReinforcementPanel(scenarioLogic.ScenarioDatas.UnitsInReinforcementBox.FindAll(x => x.StartingTurn <= scenarioLogic.ScenarioDatas.CurrentTurn), scenarioLogic.ScenarioDatas.PlayerFaction);
    }

    /// <summary>
    /// The picked hex is kept in m_selectedHex because ValidateReinforcement, called later from the
    /// popup, places units there. Zones are chosen by PlayerFaction, and any faction other than red
    /// uses the blue zones.
    /// </summary>
    private void Update_ReinforcementState()
    {
        if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            RaycastHit hit;
            GetPickingInfo(out hit);
            m_selectedHex = GetHexPicked(hit);

            if (m_selectedHex != null)
            {
                GameRules.ScenarioLogic scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
                List<ReinforcementZone> reinforcementZones = new List<ReinforcementZone>();


                if (scenarioLogic.ScenarioDatas.PlayerFaction == ScenarioConstants.Faction.FACTION_RED)
                {
                    reinforcementZones = scenarioLogic.RedReinforcementZones;
                }
                else
                {
                    reinforcementZones = scenarioLogic.BlueReinforcementZones;
                }

                foreach (ReinforcementZone zone in reinforcementZones)
                {
                    //Display PopUpPanel
                    if (GUIManager.Instance.GetPage<ReinforcementPanel>(UniSWFPageId.ReinforcementPanel).SelectedUnits.Count != 0 && zone.CoordinatesList.Keys.Contains(m_selectedHex.m_logicHexagon.m_gridCoordinates) && isValideForSelection(m_selectedHex.m_logicHexagon.m_gridCoordinates, zone.Name))
                    {
                        GUIManager.Instance.GetPage<PopUpPanel>(UniSWFPageId.PopUpPanel).DisplayPopUpMessage(LocalstringManager.Instance.GetLocalstring("WB000TRAIQP002"), "Validation", false, false, true, ValidateReinforcement, null);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hides the panel and clears every zone hex texture, whatever the selection was.
    /// </summary>
    private void OnExit_ReinforcementState()
    {
        ((ReinforcementPanel)GUIManager.Instance.GetPage(UniSWFPageId.ReinforcementPanel)).HideReinforcementPanel();
        HideReinforcementZone();
    }

    public void SetReinforcementState()
    {
        m_actionManagerStateMachine.SetState((int)ActionStates.SelectReinforcementPlacement);
    }

    /// <summary>
    /// First, each selected unit must list the zone name's first character among its
    /// PossibleReinforcementZones, so the name must not be empty. An empty selection passes this
    /// check. A missing logic hex gives false, and an empty hex gives true. An occupied hex needs
    /// the same faction, and the summed weight and special-unit count must be within the faction's
    /// limits. For example, weight 4 plus 6 against a limit of 10 passes, but against 9 it fails.
    /// </summary>
    bool isValideForSelection(MapCoordinate coord, string name)
    {
        //UI Check stack weight
        ReinforcementPanel reinforcementPanel = GUIManager.Instance.GetPage<ReinforcementPanel>(UniSWFPageId.ReinforcementPanel);
        GameRules.ScenarioLogic scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        GameRules.HexagonLogic hexLogic = scenarioLogic.LogicMap.GetHexagonByGridCoord(coord);

        foreach (UnitData data in reinforcementPanel.SelectedUnits)
        {
            if (!data.PossibleReinforcementZones.Contains(name[0]))
            {
                return false;
            }
        }

        if (hexLogic != null)
        {
            if (hexLogic.StackLogic != null)
            {
                //UniStack, CheckWeight
                if (reinforcementPanel.Faction == hexLogic.StackLogic.GetStackFaction()
                    && reinforcementPanel.SelectedUnitsWeight + hexLogic.StackLogic.GetStackWeight() <= scenarioLogic.GetMaxStackLimitForFaction(hexLogic.StackLogic.GetStackFaction())
                    && reinforcementPanel.SelectedSpecialUnitsCount + hexLogic.StackLogic.GetSpecialUnitsCount() <= scenarioLogic.GetMaxStackSpecialUnitsLimitForFaction(hexLogic.StackLogic.GetStackFaction()))
                {
                    return true;
                }

                return false;
            }
        }
        else
        {
            Debug.LogError("Could not find hex : " + coord.PrintString());
            return false;
        }

        return true;
    }

    /// <summary>
    /// Every hex of the player's zones is marked with the ReinforcementPoint texture if the current
    /// selection may land there, and is hidden otherwise. Calling it again after the selection
    /// changes therefore refreshes the whole display.
    /// </summary>
    public void DisplayReinforcementZone()
    {
        GameRules.ScenarioLogic scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        List<ReinforcementZone> reinforcementZones = new List<ReinforcementZone>();

        if (scenarioLogic.ScenarioDatas.PlayerFaction == ScenarioConstants.Faction.FACTION_RED)
        {
            reinforcementZones = scenarioLogic.RedReinforcementZones;
        }
        else
        {
            reinforcementZones = scenarioLogic.BlueReinforcementZones;
        }

        foreach (ReinforcementZone zone in reinforcementZones)
        {
            foreach (MapCoordinate coord in zone.CoordinatesList.Keys)
            {
                GameObject objHex = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_mapManager.GetGraphicHexagonByCoord(coord);
                if (objHex != null)
                {
                    GameObject hexagonObject = objHex.transform.parent.gameObject;

                    Hexagon unityHex = hexagonObject.GetComponent<Hexagon>();

                    if (unityHex != null)
                    {
                        if (isValideForSelection(coord, zone.Name))
                        {
                            //Display Texture
                            WBGameSceneManager.GetSceneManager().m_hexagonTextureManager.DisplayTexture(HexagonTextureManager.HexagonTextureType.ReinforcementPoint, unityHex, false);
                        }
                        else
                        {
                            WBGameSceneManager.GetSceneManager().m_hexagonTextureManager.HideTexture(unityHex);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the texture on every hex of the player's zones, without checking validity.
    /// </summary>
    public void HideReinforcementZone()
    {
        GameRules.ScenarioLogic scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        List<ReinforcementZone> reinforcementZones = new List<ReinforcementZone>();

        if (scenarioLogic.ScenarioDatas.PlayerFaction == ScenarioConstants.Faction.FACTION_RED)
        {
            reinforcementZones = scenarioLogic.RedReinforcementZones;
        }
        else
        {
            reinforcementZones = scenarioLogic.BlueReinforcementZones;
        }

        foreach (ReinforcementZone zone in reinforcementZones)
        {
            foreach (MapCoordinate coord in zone.CoordinatesList.Keys)
            {
                GameObject objHex = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_mapManager.GetGraphicHexagonByCoord(coord);
                if (objHex != null)
                {
                    GameObject hexagonObject = objHex.transform.parent.gameObject;

                    Hexagon unityHex = hexagonObject.GetComponent<Hexagon>();
                    if (unityHex != null)
                    {
                        WBGameSceneManager.GetSceneManager().m_hexagonTextureManager.HideTexture(unityHex);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Places the selected units by ExcelId at m_selectedHex, which must still be the hex clicked
    /// when the popup opened. It then asks the scenario for the remaining reinforcement units. If
    /// any remain, the panel is shown again with them; otherwise control returns to the selection
    /// state.
    /// </summary>
    void ValidateReinforcement(pumpkin.events.CEvent mouseEvent)
    {
        GUIManager.Instance.GetPage<PopUpPanel>(UniSWFPageId.PopUpPanel).ClosePopUpPanel();
            
        ReinforcementPanel reinforcementPanel = GUIManager.Instance.GetPage<ReinforcementPanel>(UniSWFPageId.ReinforcementPanel);

        List<string> unitIds = new List<string>();

        foreach(UnitData unit in reinforcementPanel.SelectedUnits)
        {
            unitIds.Add(unit.ExcelId);
        }

        WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.PlayerReinforceLogicUnits(m_selectedHex.m_logicHexagon.m_gridCoordinates, unitIds);


        GameRules.ScenarioLogic scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        List<UnitData> unitList = scenarioLogic.GetReinforcementUnits(scenarioLogic.ScenarioDatas.PlayerFaction);
        if (unitList.Count != 0)
        {
            reinforcementPanel.DisplayReinforcementPanel(unitList, scenarioLogic.ScenarioDatas.PlayerFaction);
        }
        else
        {
            WBGameSceneManager.GetSceneManager().m_actionManager.SetSelectionState();
        }
    }
    
    #endregion

    #region Replenishment
	
    /// <summary>
    /// Requires m_currentSelectedStack to be set. Its logic stack is stored in m_stackLogic for the
    /// later replenishment states. The camera moves to the stack only when its graphic hexagon
    /// exists, but the camera restriction and menu bar change happen in either case.
    /// </summary>
    private void OnEnter_ReplenishmentPreparationState()
    {
        Debug.Log("Entering Replenishment Preparation State");
        ReplenishmentPanel replenishmentPanel = (ReplenishmentPanel)GUIManager.Instance.GetPage(UniSWFPageId.ReplenishmentPanel);
        UnitStackPanel usPanel = (UnitStackPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitStackPanel);
        usPanel.HideUnitStack();

        m_stackLogic = m_currentSelectedStack.GetComponent<UnitStack>().LogicStack;
        replenishmentPanel.DisplayReplenishmentStack(m_stackLogic);

        IngameCameraController cameraController = WBGameSceneManager.GetSceneManager().m_cameraController;

        GameObject hexagon = WBGameSceneManager.GetSceneManager().m_mapManager.GetGraphicHexagonByCoord(m_stackLogic.GetCoordinates());

        if (hexagon != null)
        {
            Vector3 hexagonPos = hexagon.transform.position;

            cameraController.SetTranslationTargetPos(hexagonPos, new Vector2(0.5f, 0.4f), 0.33f);
        }

        cameraController.RestrictCameraCombat(true);

        IngameMenuBar ingameMenuBar = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
        ingameMenuBar.ChangeIngameMenuBarState(IngameMenuBar.IngameMenuBarState.ReplenishmentState);
    }

    /// <summary>
    /// Cancel or any click is checked first, so a validate request is only handled in a frame with
    /// neither. Cancelling restores the stack display and returns to SelectionState. Validating
    /// builds one ReplenishmentAction per unit, with that unit's points and a default
    /// MapCoordinate, and hands them to SetReplenishmentState.
    /// </summary>
    private void Update_ReplenishmentPreparationState()
    {
        ReplenishmentPanel replenishmentPanel = (ReplenishmentPanel)GUIManager.Instance.GetPage(UniSWFPageId.ReplenishmentPanel);


        if (replenishmentPanel.CancelRequested || InputManagerUnity.Instance.InputManager.HasClicked)
        {
            replenishmentPanel.HideReplenishmentPanel();
            m_currentEffectManager.SetState(ActionStates.SelectedStateMine);
            m_stackLogic = m_currentSelectedStack.GetComponent<UnitStack>().LogicStack;

            UnitStackPanel usPanel = (UnitStackPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitStackPanel);
            usPanel.NewDisplayUnitStack(m_stackLogic);
            GUIManager.Instance.GetPage<IngameMenuBar>(UniSWFPageId.IngameMenuBar).UpdateActivationPointText(true);

            IngameMenuBar ingameMenuBar = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
            ingameMenuBar.ChangeIngameMenuBarState(IngameMenuBar.IngameMenuBarState.DefaultState);

            m_actionManagerStateMachine.SetState((int)ActionStates.SelectionState);
        }
        else if (replenishmentPanel.ValidateRequested)
        {
            List<ReplenishmentAction> replenishmentActions = new List<ReplenishmentAction>();

            foreach (KeyValuePair<UnitData, int> kvp in replenishmentPanel.UnitReplenishmentValues)
            {
                List<string> keys = new List<string>();
                keys.Add(kvp.Key.ExcelId);
                ReplenishmentAction replen = new ReplenishmentAction(new MapCoordinate(), keys, kvp.Value);
                replenishmentActions.Add(replen);
            }

            WBGameSceneManager.GetSceneManager().m_actionManager.SetReplenishmentState(replenishmentActions);
        }
    }

    /// <summary>
    /// Undoes the camera restriction set on entry and drops the tutorial step with that identifier.
    /// </summary>
    private void OnExit_ReplenishmentPreparationState()
    {
        ((ReplenishmentPanel)GUIManager.Instance.GetPage(UniSWFPageId.ReplenishmentPanel)).HideReplenishmentPanel();
        WBGameSceneManager.GetSceneManager().m_cameraController.RestrictCameraCombat(false);
        WBGameSceneManager.GetSceneManager().m_tutorialManager.DropTutorial("WB000TUTTUT040");
    }

    /// <summary>
    /// SelectionState is planned as the state to follow Replenishment before switching.
    /// Update_ReplenishmentState then moves there through SetNextStatePlanned.
    /// </summary>
    public void SetReplenishmentPreparationState()
    {
        m_actionManagerStateMachine.SetNextPlannedStateFor((int)ActionStates.Replenishment, (int)ActionStates.SelectionState);
        m_actionManagerStateMachine.SetState((int)ActionStates.ReplenishmentPreparation);
    }

    /// <summary>
    /// Each action is recorded through AddMultiAction and then executed on the scenario logic.
    /// Option1 points are summed per stack, found from each action's first actor. For example,
    /// actions of 2 and 3 on the same stack produce one "+ 5" message. Stacks under fog of war show
    /// "+ ?" instead of the amount. The list is cleared at the end, so each queued batch is played
    /// only once.
    /// </summary>
    private void OnEnter_ReplenishmentState()
    {
        Debug.Log("OnEnter_ReplenishmentState (Replenishments to play : " + m_replenishementActionsToPlay.Count + ")");


        int nbReplenishPoints = 0;
        Dictionary<StackLogic, int> replenishmentsByStack = new Dictionary<StackLogic, int>();

        foreach (ReplenishmentAction replenish in m_replenishementActionsToPlay)
        {
            WBGameSceneManager.GetSceneManager().m_scenarioManager.AddMultiAction(replenish);

            replenish.ExecuteAction(WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic());
            
            nbReplenishPoints += replenish.Option1;

            StackLogic sl = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().GetStackFromUnitsList(replenish.ActorsList[0]);

            if (replenishmentsByStack.ContainsKey(sl))
            {
                replenishmentsByStack[sl] += replenish.Option1;
            }
            else
            {
                replenishmentsByStack.Add(sl, replenish.Option1);
            }
        }

        foreach (KeyValuePair<StackLogic, int> kvp in replenishmentsByStack)
        {
            if (kvp.Key.Visibility == StackVisibility.FOG_OF_WAR)
            {
                WBGameSceneManager.GetSceneManager().m_floatingText.DisplayMessageOnUnit(LocalstringManager.Instance.GetLocalstring("WB000TRACRT013"), "+ " + "?", kvp.Key, Color.white);
            }
            else
            {
                WBGameSceneManager.GetSceneManager().m_floatingText.DisplayMessageOnUnit(LocalstringManager.Instance.GetLocalstring("WB000TRACRT013"), "+ " + kvp.Value, kvp.Key, Color.white);
            }
        }

        m_replenishementActionsToPlay.Clear();
    }

    /// <summary>
    /// When the previous state was ReplenishmentPreparation, the stack panel is refreshed from
    /// m_stackLogic. The state then moves straight to the planned next state, so it lasts a single
    /// update.
    /// </summary>
    private void Update_ReplenishmentState()
    {
        if (m_actionManagerStateMachine.GetLastState() == (int)ActionStates.ReplenishmentPreparation)
        {
            UnitStackPanel usPanel = (UnitStackPanel)GUIManager.Instance.GetPage(UniSWFPageId.UnitStackPanel);
            usPanel.NewDisplayUnitStack(m_stackLogic);
        }

        m_actionManagerStateMachine.SetNextStatePlanned();
    } 

    /// <summary>
    /// The menu bar returns to its default state unless GetLastState reports RetreatState. When it
    /// reports MineMove, the impulsion stack update and tutorial are started.
    /// </summary>
    private void OnExit_ReplenishmentState()
    {
        GUIManager.Instance.GetPage<IngameMenuBar>(UniSWFPageId.IngameMenuBar).UpdateActivationPointText(true);

        if (m_actionManagerStateMachine.GetLastState() != (int)ActionStates.RetreatState)
        {
            IngameMenuBar ingameMenuBar = (IngameMenuBar)GUIManager.Instance.GetPage(UniSWFPageId.IngameMenuBar);
            ingameMenuBar.ChangeIngameMenuBarState(IngameMenuBar.IngameMenuBarState.DefaultState);
        }

        if (m_actionManagerStateMachine.GetLastState() == (int)ActionStates.MineMove)
        {
            StartImpulsionUpdateUnitStack();
            StartImpulsionTut();
        }
	}
	
    /// <summary>
    /// The list is stored by reference and emptied by OnEnter_ReplenishmentState, so the caller's
    /// list is cleared as well.
    /// </summary>
    public void SetReplenishmentState(List<ReplenishmentAction> replenishmentActions)
    {
        m_replenishementActionsToPlay = replenishmentActions;
        m_actionManagerStateMachine.SetState((int)ActionStates.Replenishment);
    }

    /// <summary>
    /// Wraps one action in a new list, so the caller's objects are not affected by the clearing.
    /// </summary>
    public void SetReplenishmentState(ReplenishmentAction replenish)
    {
        List<ReplenishmentAction> replenishmentActions = new List<ReplenishmentAction>();
        replenishmentActions.Add(replenish);
        SetReplenishmentState(replenishmentActions);
    }
    #endregion

    #region RotationState

    /// <summary>
    /// Flags and the timeout are reset before any action runs. Every action is executed even after
    /// an earlier one fails, because &amp;= always evaluates its right side. If any action fails or
    /// none are queued, the state moves on at once. On the 2D camera no animations are queued, so
    /// the update ends the state on its next call. Otherwise each linked stack plays an animation
    /// at speed 2, or 20 while the AI skip is requested.
    /// </summary>
    private void OnEnter_RotationState()
    {
        Debug.Log("OnEnter_RotationState (Rotations to play : " + m_rotationActionToPlay.Count + ")");

        ResetHexagonsTexture();
        DeactivateSelectionCursor();
        m_rotationEnded = false;
        m_speedUp = false;
        timeout = 0f;

        bool rotateOk = true;
        foreach (RotationAction rotationAction in m_rotationActionToPlay)
        {
            // Actor ids are only assembled and logged when FINAL_VERSION is false.
            if (!ApplicationStaticParameters.FINAL_VERSION)
            {
                string actorsIds = string.Empty;
                foreach (string actorUid in rotationAction.ActorsList)
                {
                    actorsIds += actorUid + ", ";
                }
                Debug.Log("Rotation Action actors: " + actorsIds + " target orientation : " + rotationAction.ActorsTargetOrientation);
            }
            rotateOk &= rotationAction.ExecuteAction(WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic());
        }
       
        if (!rotateOk || m_rotationActionToPlay.Count == 0)
        {
            m_actionManagerStateMachine.SetNextStatePlanned();
        }
        else
        {
            if (!WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
            {
                foreach (RotationAction rotationAction in m_rotationActionToPlay)
                {
                    StackLogic sl = m_unitsRotationLinkedStacks[rotationAction];

                    if (sl != null)
                    {
                        UnitStack us = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.UnitStacks[sl].GetComponent<UnitStack>();

                        string animationName = PlayRotationByAngle(us, rotationAction.ActorsOriginOrientation, rotationAction.ActorsTargetOrientation);

                        float animationSpeed = 2.0f;
                        if (PersistantSceneObjectHandler.Instance.IaRequestSkip)
                        {
                            animationSpeed = 20.0f;
                        }

                        us.m_graphicStack.GetComponent<StackGraphic>().m_effect.GetComponent<EffectManager>().SetCurrentAnimationSpeed(animationName, animationSpeed);

                        m_unitsAnimationName.Add(us, animationName);
                        m_unitsAnimationTargetOrientation.Add(us, rotationAction.ActorsTargetOrientation);
                    }
                    else
                    {
                        Debug.LogError("RotationState> Invalid rotation Action! Problem with stack linked stack!");
                    }
                }
            }
        }
    }

    /// <summary>
    /// A click speeds every running animation to 10. After UnitTileDamaging, the click also sets
    /// m_speedUp. Entries are visited from the end by index, so removing a finished one does not
    /// shift those not yet visited. A finished stack is snapped to its target orientation angle,
    /// reset and removed. The state advances once no entries remain animating; on the 2D camera it
    /// advances immediately.
    /// </summary>
    private void Update_RotationState()
    {
        bool rotationEnded = true;

        if (InputManagerUnity.Instance.InputManager.HasClicked)
        {
            foreach (KeyValuePair<UnitStack, string> unitStackAndAnim in m_unitsAnimationName)
            {
                unitStackAndAnim.Key.m_graphicStack.GetComponent<StackGraphic>().m_effect.GetComponent<EffectManager>().SetCurrentAnimationSpeed(unitStackAndAnim.Value, 10.0f);
            }
            if (m_actionManagerStateMachine.GetLastState() == (int)ActionStates.UnitTileDamaging)
            {
                m_speedUp = true;
            }
        }

        m_rotationEnded = true;
        if(!WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera())
        {
            for (int i = m_unitsAnimationName.Count - 1; i >= 0; --i)
            {
                KeyValuePair<UnitStack, string> kvp = m_unitsAnimationName.ElementAt(i);
                if (!kvp.Key.m_graphicStack.GetComponent<StackGraphic>().m_effect.GetComponent<EffectManager>().IsAnimate())
                {
                    kvp.Key.m_graphicStack.transform.eulerAngles = new Vector3(0.0f, (MapConstants.GetAngleFromOrientation(m_unitsAnimationTargetOrientation[kvp.Key])), 0.0f);
                    kvp.Key.m_graphicStack.GetComponent<StackGraphic>().m_effect.GetComponent<EffectManager>().ResetToStartingPos(m_unitsAnimationName[kvp.Key]);

                    m_unitsAnimationName.Remove(kvp.Key);

                    m_rotationEnded = m_rotationEnded && rotationEnded;
                }
                else
                {
                    m_rotationEnded = false;
                    // The timeout is added once per still-animating stack each frame. With two
                    // stacks at 60 frames per second, it reaches 3.5 after about 1.75 seconds.
                    timeout += Time.deltaTime;
                    if (timeout >= 3.5f)
                    {
                        kvp.Key.m_graphicStack.GetComponent<StackGraphic>().m_effect.GetComponent<EffectManager>().StopAnim();
                        m_rotationEnded = m_rotationEnded && rotationEnded;
                        Debug.LogWarning("Rotate animation time out. Stop animation to force move");
                    }
                }
            }
        }

        if (m_rotationEnded)
        {
            m_actionManagerStateMachine.SetNextStatePlanned();
        }
    }

    /// <summary>
    /// Only when GetLastState reports StackMovingState are the rotated stacks' effects, and the
    /// current effect, set back to selection. In that case m_selectedHex is cleared, fog of war and
    /// control-zone borders are recomputed, and the stack is deselected. The linked stacks, target
    /// orientations and action list are cleared on every exit. Animation names are removed one by
    /// one in the update instead.
    /// </summary>
    private void OnExit_RotationState()
    {
        if (m_actionManagerStateMachine.GetLastState() == (int)ActionStates.StackMovingState)
        {
            foreach (RotationAction rotationAction in m_rotationActionToPlay)
            {
                if (m_unitsRotationLinkedStacks.ContainsKey(rotationAction))
                {
                    StackLogic sl = m_unitsRotationLinkedStacks[rotationAction];
                    if (sl != null)
                    {
                        UnitStack us = WBGameSceneManager.GetSceneManager().m_scenarioManager.m_unitManager.UnitStacks[sl].GetComponent<UnitStack>();
                        EffectManager effect = us.m_graphicStack.GetComponent<StackGraphic>().m_effect.GetComponent<EffectManager>();

                        if (effect != null)
                        {
                            effect.SetState(ActionStates.SelectionState);
                        }
                    }
                }
            }
            m_currentEffectManager.SetState(ActionStates.SelectionState);

            m_selectedHex = null;

            // Recalculate FogOfWar
            WBGameSceneManager.GetSceneManager().m_fogOfWar.ComputeAllHexagonsVisibility();

            // Recalculate Control Zone Border
            WBGameSceneManager.GetSceneManager().m_controledZoneBorder.UpdateZoneBorder();

            // Display nothing
            DeselectStack();
        }

        m_unitsRotationLinkedStacks.Clear();
        m_unitsAnimationTargetOrientation.Clear();
        m_rotationActionToPlay.Clear();
    }
    #endregion

    #endregion
}
