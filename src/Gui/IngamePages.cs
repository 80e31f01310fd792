using System;
using System.Collections.Generic;
using UnityEngine;
using GameRules;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

// In-game pages; their behaviour belongs to the battle.

/// <summary>
/// An air unit's values: its attack, range and missions; "close" closes it.
/// </summary>
public class AirUnitDetailsPanel : GuiUniSWF
{
    public override void Load()
    {
        base.Load();
        Control("close", delegate { HideAirUnitDetails(); });
    }

    public void DisplayAirUnitDetails(AirUnitLogic air)
    {
        ParametersData parameters = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ParametersData;
        string id = air.AirUnitData.ExcelId;
        SetText("name", id);
        SetText("attack", parameters.GetParameterInt(id, (int)UnitDataParameterId.ATTACK).ToString());
        SetText("range", parameters.GetParameterInt(id, (int)UnitDataParameterId.RANGE).ToString());
        SetText("mission", ((AirUnitMissionFlags)parameters.GetParameterInt(id, (int)UnitDataParameterId.MISSION)).ToString());
        Root.visible = true;
    }

    public void HideAirUnitDetails()
    {
        Root.visible = false;
    }
}

/// <summary>
/// The combats the AI played on one hex: a row per combat under "results" ("result0"...) with its
/// summary; clicking a row opens its CombatResultPanel, "close" closes the list. Hidden, its alpha is 0.
/// </summary>
public class CombatResultChoicePanel : GuiUniSWF
{
    private List<CombatResult> m_results = new List<CombatResult>();

    public bool Closed { get; set; }

    public override void Load()
    {
        base.Load();
        Control("close", delegate { Closed = true; });
        Control("results", OnResultClick);
    }

    public void DisplayCombatResultChoicePanel(List<CombatResult> combatResults)
    {
        m_results = combatResults;
        MovieClip rows = Root.getChildByName<MovieClip>("results");
        rows.removeAllChildren();
        for (int i = 0; i < combatResults.Count; i++)
        {
            rows.getChildByName<MovieClip>("result" + i).getChildByName<TextField>("label").text = CombatResultPanel.Summary(combatResults[i]);
        }
        ReDisplayCombatResultChoicePanel();
    }

    public void ReDisplayCombatResultChoicePanel()
    {
        Root.visible = true;
        Root.alpha = 1f;
    }

    // Alpha 0 is the panel's hidden state.
    public void HideCombatResultPanel()
    {
        Root.visible = false;
        Root.alpha = 0f;
    }

    private void OnResultClick(CEvent e)
    {
        DisplayObject row = (DisplayObject)e.target;
        for (int i = 0; i < m_results.Count; i++)
        {
            if (row.name == "result" + i || (row.parent != null && row.parent.name == "result" + i))
            {
                HideCombatResultPanel();
                GUIManager.Instance.GetPage<CombatResultPanel>(UniSWFPageId.CombatResultPanel).DisplayCombatResultPanel(m_results[i], true);
            }
        }
    }
}

/// <summary>
/// A combat's result: the attack and the defence, the die, the hits on each side, the target's fate
/// and whether anti-air fire met the aircraft; "close" closes it. Hidden, its alpha is 0.
/// </summary>
public class CombatResultPanel : GuiUniSWF
{
    public bool Closed { get; set; }

    public bool ReopenCombatChoicePanel { get; private set; }

    public override void Load()
    {
        base.Load();
        Control("close", delegate { Closed = true; });
    }

    public static string Summary(CombatResult result)
    {
        return result.Coordinate.PrintString() + " " + result.Attack + "/" + result.Defence + " die " + result.Die;
    }

    public void DisplayCombatResultPanel(CombatResult combatResult, bool fromChoicePanel)
    {
        ReopenCombatChoicePanel = fromChoicePanel;
        SetText("summary", Summary(combatResult));
        SetText("attackerHits", combatResult.AttackerHits.ToString());
        SetText("defenderHits", combatResult.DefenderHits.ToString());
        SetText("retreat", combatResult.Retreat == null ? "-" : combatResult.Retreat.m_retreatAction.ToString());
        SetText("antiAir", combatResult.DCA.ToString());
        Root.visible = true;
        Root.alpha = 1f;
    }

    public void HideCombatResultPanel()
    {
        Root.visible = false;
        Root.alpha = 0f;
    }
}

/// <summary>
/// The opponent's turn (the AI's or, in multiplayer, the other side's replayed): a border and a spinner
/// while it thinks, then its playing text with the "skip" control, which asks to skip the animations
/// of its turn; then the observation phase in their place, whose attacked hexes can be looked at until
/// the menu bar's pass ends the turn. Each part is a clip with a "label"; the panel is shown while any
/// of its parts is.
/// </summary>
public class IngameIaTurnPanel : GuiUniSWF
{
    private static readonly string[] Parts = { "border", "spinner", "playing", "skip", "observation" };

    public override void Load()
    {
        base.Load();
        Control("skip", OnSkip);
        foreach (string part in Parts)
        {
            Root.getChildByName<MovieClip>(part).visible = false;
        }
    }

    private void OnSkip(CEvent e)
    {
        PersistantSceneObjectHandler.Instance.IaRequestSkip = true;
    }

    private void Show(string part, bool visible, string localstringId)
    {
        MovieClip clip = Root.getChildByName<MovieClip>(part);
        clip.visible = visible;
        if (localstringId != null)
        {
            clip.getChildByName<TextField>("label").text = LocalstringManager.Instance.GetLocalstring(localstringId);
        }
        Root.visible = Array.Exists(Parts, delegate(string name) { return Root.getChildByName<MovieClip>(name).visible; });
    }

    public void DisplayObservationPhase()
    {
        Show("spinner", false, null);
        Show("playing", false, null);
        Show("skip", false, null);
        Show("observation", true, "WB000TRAIAT002");
    }

    // The end of the observation phase ends the opponent's turn: the panel goes.
    public void HideObservationPhase()
    {
        foreach (string part in Parts)
        {
            Show(part, false, null);
        }
    }

    public void ShowBorderAnimation()
    {
        Show("border", true, null);
    }

    public void HideBorderAnimation()
    {
        Show("border", false, null);
    }

    public void PlaySpinnerAnimation()
    {
        Show("spinner", true, "WB000TRAIAT001");
    }

    public void HideAnimation()
    {
        Show("spinner", false, null);
    }

    public void ShowIaPlayingText()
    {
        HideAnimation();
        Show("playing", true, "WB000TUTTUT010");
        Show("skip", true, null);
    }

    public void HideText()
    {
        Show("playing", false, null);
    }

    public void HideSkipButton()
    {
        Show("skip", false, null);
    }
}

/// <summary>
/// The menu bar: the end-of-impulsion and pass controls (both raise the flag the states read), the
/// objectives and supply views, the bombing and the reinforcement, the grid, the 2D/3D switch, the activation points and the terrain of
/// the last hex clicked. Outside its default state only the grid and camera controls are shown.
/// </summary>
public class IngameMenuBar : GuiUniSWF
{
    public enum IngameMenuBarState
    {
        DefaultState,
        OpponentTurnState,
        CombatState,
        ReplenishmentState,
        Invisible
    }

    public enum GridState
    {
        Off,
        On
    }

    // The controls pressed and released; the objectives, grid and camera ones show their state.
    private static readonly string[] Controls = { "endImpulsion", "supply", "pass", "bombing", "reinforcement" };

    public IngameMenuBarState State { get; private set; }
    public GridState Grid { get; private set; }

    public override void Load()
    {
        base.Load();
        Control("endImpulsion", OnNextImpulsion);
        Control("pass", OnNextImpulsion);
        Control("objectives", OnObjectives);
        Control("supply", OnSupply);
        Control("grid", OnGrid);
        Control("camera", OnCamera);
        Control("bombing", OnBombing);
        Control("reinforcement", OnReinforcement);
        HidePassButton();
    }

    // From the selection: the hex to bomb, or the placement of the reinforcements that have come.
    private void OnBombing(CEvent e)
    {
        ActionManager actionManager = WBGameSceneManager.GetSceneManager().m_actionManager;
        if (actionManager.GetCurrentState() == ActionManager.ActionStates.SelectionState)
        {
            actionManager.SetBombingSelectionState();
        }
    }

    private void OnReinforcement(CEvent e)
    {
        ActionManager actionManager = WBGameSceneManager.GetSceneManager().m_actionManager;
        ScenarioLogic logic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        if (actionManager.GetCurrentState() == ActionManager.ActionStates.SelectionState && logic.GetReinforcementUnits(logic.ScenarioDatas.PlayerFaction).Count > 0)
        {
            actionManager.SetReinforcementState();
        }
    }

    private void OnNextImpulsion(CEvent e)
    {
        PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick = true;
    }

    private void OnObjectives(CEvent e)
    {
        WBGameSceneManager.GetSceneManager().m_actionManager.ChangeStateObjectives();
    }

    private void OnSupply(CEvent e)
    {
        WBGameSceneManager.GetSceneManager().m_actionManager.SetSupplyState();
    }

    private void OnGrid(CEvent e)
    {
        SetGridState(Grid == GridState.On ? GridState.Off : GridState.On);
        WBProfileManager.Instance.CurrentProfile.Grid = (int)Grid;
        WBProfileManager.Instance.SaveCurrentProfile();
    }

    private void OnCamera(CEvent e)
    {
        WBGameSceneManager.GetSceneManager().m_cameraController.SwitchCamera();
        Root.getChildByName<MovieClip>("camera").gotoAndStop(WBGameSceneManager.GetSceneManager().m_cameraController.IsOn2DCamera() ? "2D" : "3D");
    }

    public void ChangeIngameMenuBarState(IngameMenuBarState state)
    {
        State = state;
        Root.visible = state != IngameMenuBarState.Invisible;
        foreach (string control in new[] { "endImpulsion", "objectives", "supply", "bombing", "reinforcement" })
        {
            Root.getChildByName<MovieClip>(control).visible = state == IngameMenuBarState.DefaultState;
        }
        UpdateActivationPointText(true);
    }

    public void ShowPassButton()
    {
        Root.getChildByName<MovieClip>("pass").visible = true;
    }

    public void HidePassButton()
    {
        Root.getChildByName<MovieClip>("pass").visible = false;
    }

    public void ResetButtons()
    {
        foreach (string control in Controls)
        {
            Root.getChildByName<MovieClip>(control).gotoAndStop("up");
        }
    }

    public void SetFrameObjective(int frame)
    {
        Root.getChildByName<MovieClip>("objectives").gotoAndStop(((ActionManager.ObjectiveDisplayStates)frame).ToString());
    }

    public void SetFrameObjective(ActionManager.ObjectiveDisplayStates state)
    {
        SetFrameObjective((int)state);
    }

    public void UpdateTerrain(HexagonLogic hexagon)
    {
        SetText("terrain", hexagon.Terrain.Name + (hexagon.Road ? " road" : string.Empty) + ", elevation " + hexagon.m_elevation + ", defence " + hexagon.Terrain.Defence);
    }

    public void UpdateActivationPointText(bool show)
    {
        TextField text = Root.getChildByName<TextField>("activationPoints");
        text.visible = show;
        text.text = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ActivationPoints.ToString();
    }

    public void SetGridState(GridState state)
    {
        Grid = state;
        Root.getChildByName<MovieClip>("grid").gotoAndStop(state.ToString());
    }
}

/// <summary>
/// The band across the screen: a title; for an impulsion, the title with the faction's name for
/// its "%d".
/// </summary>
public class IngameTitleBand : GuiUniSWF
{
    public void DisplayTitleBand(string localstringId, bool autoHide)
    {
        SetText("title", LocalstringManager.Instance.GetLocalstring(localstringId));
        Root.visible = true;
    }

    public void DisplayCampTitleBand(string titleId, string campId, Color background)
    {
        SetText("title", LocalstringManager.Instance.GetLocalstring(titleId, campId));
        Root.visible = true;
    }

    public void HideTitleBand()
    {
        Root.visible = false;
    }
}

/// <summary>
/// The XP won at the end of a scenario, added to the profile; "close" closes it.
/// </summary>
public class IngameXPPanel : GuiUniSWF
{
    public override void Load()
    {
        base.Load();
        Control("close", delegate { Root.visible = false; });
    }

    public void DisplayXPPanel(int xp)
    {
        WBProfile profile = WBProfileManager.Instance.CurrentProfile;
        profile.Xp += xp;
        SetText("xp", LocalstringManager.Instance.GetLocalstring("WB000TRAXPP001").Replace("%d", xp.ToString()));
        SetText("total", profile.Xp.ToString());
        Root.visible = true;
    }
}

/// <summary>
/// The journal. At the start of a turn it shows the turn, the victory points of each side and the
/// player's reinforcements arriving; at the end of a scenario its result and the victory points,
/// playing for ENDING_DURATION seconds. Its "closeJournal" control closes it.
/// </summary>
public class JournalPanel : GuiUniSWF
{
    private const float ENDING_DURATION = 2f;

    private float m_playingTime;

    public bool Closed { get; set; }

    public bool IsPlaying { get; private set; }

    private void Update()
    {
        m_playingTime += Time.deltaTime;
        IsPlaying &= m_playingTime < ENDING_DURATION;
    }

    public override void Load()
    {
        base.Load();
        Control("closeJournal", OnClose);
    }

    private void OnClose(CEvent e)
    {
        Closed = true;
    }

    public void DisplayTurnBeginningPanel(ScenarioLogic scenarioLogic)
    {
        Closed = false;
        SetText("title", LocalstringManager.Instance.GetLocalstring("WB000TRAJOU001").Replace("%d", scenarioLogic.GetCurrentTurnDisplayed().ToString()));
        SetText("score", "VP " + scenarioLogic.ScenarioDatas.Scores[ScenarioConstants.Faction.Axis].TotalVictoryPoint + " / " + scenarioLogic.ScenarioDatas.Scores[ScenarioConstants.Faction.Allied].TotalVictoryPoint);
        SetText("reinforcements", string.Join(" ", scenarioLogic.TBPinfos.Reinforcements.ConvertAll(unit => unit.ExcelId).ToArray()));
        Root.visible = true;
    }

    public void DisplayScenarioEndingPanel()
    {
        ScenarioLogic scenarioLogic = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
        Closed = false;
        SetText("title", LocalstringManager.Instance.GetLocalstring("WB000TRAEND00" + ((int)scenarioLogic.GetVictoryType() + 1)));
        SetText("score", "VP " + scenarioLogic.ScenarioDatas.Scores[ScenarioConstants.Faction.Axis].TotalVictoryPoint + " / " + scenarioLogic.ScenarioDatas.Scores[ScenarioConstants.Faction.Allied].TotalVictoryPoint);
        SetText("reinforcements", string.Empty);
        m_playingTime = 0f;
        IsPlaying = true;
        Root.visible = true;
    }

    public void HideJournalPanel()
    {
        Root.visible = false;
    }
}

/// <summary>
/// Confirmations and errors: a title, a message, and "ok" and "cancel" controls calling back; a
/// choice (cancelButton) shows both, and a cancel with no callback just closes it.
/// </summary>
public class PopUpPanel : GuiUniSWF
{
    private Action<CEvent> m_onOk;
    private Action<CEvent> m_onCancel;

    public override void Load()
    {
        base.Load();
        Control("ok", OnOk);
        Control("cancel", OnCancel);
    }

    private void OnOk(CEvent e)
    {
        if (m_onOk != null)
        {
            m_onOk(e);
        }
    }

    private void OnCancel(CEvent e)
    {
        if (m_onCancel != null)
        {
            m_onCancel(e);
        }
        else
        {
            ClosePopUpPanel();
        }
    }

    public void DisplayPopUpMessage(string message, string title, bool spinner, bool okButton, bool cancelButton, Action<CEvent> onOk, Action<CEvent> onCancel)
    {
        SetText("message", message);
        SetText("title", title);
        Root.getChildByName<MovieClip>("spinner").visible = spinner;
        // A retry or a validation is its OK control.
        Root.getChildByName<MovieClip>("ok").visible = okButton || onOk != null;
        Root.getChildByName<MovieClip>("cancel").visible = cancelButton;
        m_onOk = onOk;
        m_onCancel = onCancel;
        Root.visible = true;
    }

    public void ClosePopUpPanel()
    {
        m_onOk = m_onCancel = null;
        Root.visible = false;
    }

    public void DisplaySpinner(string message, float timeout)
    {
        DisplayPopUpMessage(message, string.Empty, true, false, false, null, null);
    }

    public void DisplayErrorMessage(string message, bool quitButton, Action<CEvent> onOk)
    {
        DisplayPopUpMessage(message, LocalstringManager.Instance.GetLocalstring("WB000TRASYS005"), false, true, false, onOk ?? (Action<CEvent>)delegate { ClosePopUpPanel(); }, null);
    }
}

/// <summary>
/// The reinforcements whose turn has come, the faction's own: a clip per unit under "units",
/// "selected" or "unselected". Clicking a unit picks it while the pick stays within the faction's
/// stack limits (weight, special units); the zones' hexes that can take the pick are marked.
/// "close" leaves the placement.
/// </summary>
public class ReinforcementPanel : GuiUniSWF
{
    private List<UnitData> m_units = new List<UnitData>();

    public List<UnitData> SelectedUnits { get; private set; }

    public ScenarioConstants.Faction Faction { get; private set; }

    public int SelectedUnitsWeight { get; private set; }

    public int SelectedSpecialUnitsCount { get; private set; }

    public override void Load()
    {
        base.Load();
        SelectedUnits = new List<UnitData>();
        Control("units", OnUnitClick);
        Control("close", delegate { WBGameSceneManager.GetSceneManager().m_actionManager.SetSelectionState(); });
    }

    private static ScenarioLogic Logic()
    {
        return WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic();
    }

    public void DisplayReinforcementPanel(List<UnitData> units, ScenarioConstants.Faction faction)
    {
        Faction = faction;
        m_units = Logic().GetReinforcementUnits(faction).FindAll(units.Contains);
        SelectedUnits = new List<UnitData>();
        Root.getChildByName<MovieClip>("units").removeAllChildren();
        Redisplay();
        Root.visible = true;
    }

    private void Redisplay()
    {
        SelectedUnitsWeight = Logic().GetStackWeight(SelectedUnits);
        SelectedSpecialUnitsCount = Logic().GetSpecialUnitsCount(SelectedUnits);
        foreach (UnitData unit in m_units)
        {
            MovieClip clip = Root.getChildByName<MovieClip>("units").getChildByName<MovieClip>(unit.ExcelId);
            clip.getChildByName<TextField>("name").text = unit.ExcelId;
            clip.gotoAndStop(SelectedUnits.Contains(unit) ? "selected" : "unselected");
        }
        WBGameSceneManager.GetSceneManager().m_actionManager.DisplayReinforcementZone();
    }

    private void OnUnitClick(CEvent e)
    {
        DisplayObject target = (DisplayObject)e.target;
        UnitData unit = m_units.Find(delegate(UnitData u) { return u.ExcelId == target.name || (target.parent != null && u.ExcelId == target.parent.name); });
        if (unit != null && !SelectedUnits.Remove(unit))
        {
            SelectedUnits.Add(unit);
            if (!Logic().IsWithinStackLimits(SelectedUnits, Faction))
            {
                SelectedUnits.Remove(unit);
            }
        }
        Redisplay();
    }

    public void HideReinforcementPanel()
    {
        Root.visible = false;
    }
}

/// <summary>
/// The selected stack's hurt units, a clip per unit under "units" showing its value (the strength it
/// gets back, from 0 up to its hits) over its hits; the unit's "plus" and "minus" change it, a unit
/// not yet activated taking one of the activation points left (ReplenishmentAction spends them).
/// "validate" asks for the replenishment; "cancel" changes nothing.
/// </summary>
public class ReplenishmentPanel : GuiUniSWF
{
    public bool CancelRequested { get; private set; }

    public bool ValidateRequested { get; private set; }

    public Dictionary<UnitData, int> UnitReplenishmentValues { get; private set; }

    public override void Load()
    {
        base.Load();
        Control("units", OnUnitClick);
        Control("validate", delegate { ValidateRequested = true; });
        Control("cancel", delegate { CancelRequested = true; });
    }

    public void DisplayReplenishmentStack(StackLogic stack)
    {
        CancelRequested = ValidateRequested = false;
        UnitReplenishmentValues = new Dictionary<UnitData, int>();
        Root.getChildByName<MovieClip>("units").removeAllChildren();
        foreach (UnitData unit in stack.Units.FindAll(delegate(UnitData u) { return u.Hits > 0; }))
        {
            UnitReplenishmentValues.Add(unit, 0);
            // The unit's clip with its controls, whose clicks "units" takes.
            MovieClip clip = Root.getChildByName<MovieClip>("units").getChildByName<MovieClip>(unit.ExcelId);
            clip.getChildByName<MovieClip>("plus");
            clip.getChildByName<MovieClip>("minus");
        }
        Redisplay();
        Root.visible = true;
    }

    private void Redisplay()
    {
        foreach (KeyValuePair<UnitData, int> value in UnitReplenishmentValues)
        {
            MovieClip clip = Root.getChildByName<MovieClip>("units").getChildByName<MovieClip>(value.Key.ExcelId);
            clip.getChildByName<TextField>("name").text = value.Key.ExcelId;
            clip.getChildByName<TextField>("value").text = value.Value + "/" + value.Key.Hits;
        }
    }

    // The units given some strength that are not activated yet.
    private List<UnitData> ToActivate()
    {
        return new List<UnitData>(UnitReplenishmentValues.Keys).FindAll(delegate(UnitData unit) { return UnitReplenishmentValues[unit] > 0 && !unit.m_unitImpulsionData.Activated; });
    }

    private void OnUnitClick(CEvent e)
    {
        DisplayObject target = (DisplayObject)e.target;
        UnitData unit = target.parent == null ? null : new List<UnitData>(UnitReplenishmentValues.Keys).Find(delegate(UnitData u) { return u.ExcelId == target.parent.name; });
        if (unit == null)
        {
            return;
        }
        int value = UnitReplenishmentValues[unit];
        if (target.name == "plus" && value < unit.Hits && (value > 0 || unit.m_unitImpulsionData.Activated || ToActivate().Count < WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ActivationPoints))
        {
            value++;
        }
        else if (target.name == "minus" && value > 0)
        {
            value--;
        }
        UnitReplenishmentValues[unit] = value;
        Redisplay();
    }

    public void HideReplenishmentPanel()
    {
        Root.visible = false;
    }
}

/// <summary>
/// The combat being prepared (a bombing may have no attacker): under "units" a clip per unit, named
/// by its id, for the attacker's units, the supporting stacks' units and the air units that may
/// join, "selected" or "unselected", and the "odds". Supports and air units start unpicked; clicking
/// a support unit that can fire at the target or an air unit picks or unpicks it, a unit not yet
/// activated only within the activation points left; an air unit's "details" opens
/// AirUnitDetailsPanel. "attack" validates, "cancel" cancels; a combat not confirmed leaves nothing
/// picked. The arrows (VisualCombatObject) go from the attacker and the supports taking part.
/// </summary>
public class UnitCombatPanel : GuiUniSWF
{
    private StackLogic m_attacker;
    private StackLogic m_target;
    private List<StackLogic> m_supports = new List<StackLogic>();
    private List<AirUnitLogic> m_airUnits = new List<AirUnitLogic>();
    private bool m_bombing;
    private bool m_confirmed;

    public bool AttackValidated { get; private set; }

    public bool CancelRequested { get; private set; }

    public override void Load()
    {
        base.Load();
        Control("attack", delegate { AttackValidated = true; });
        Control("cancel", delegate { CancelRequested = true; });
        Control("units", OnUnitClick);
    }

    public bool IsHidden()
    {
        return !Root.visible;
    }

    public void NewDisplayUnitStack(StackLogic attacker, StackLogic target, List<StackLogic> attackers, List<AirUnitLogic> airUnits, bool bombing)
    {
        m_attacker = attacker;
        m_target = target;
        m_supports = attackers;
        m_airUnits = airUnits;
        m_bombing = bombing;
        AttackValidated = CancelRequested = m_confirmed = false;
        ResetAttackingUnits();
        Root.getChildByName<MovieClip>("units").removeAllChildren();
        Redisplay();
        Root.visible = true;
    }

    // The attacker first, then the supports.
    private List<StackLogic> Stacks()
    {
        List<StackLogic> stacks = new List<StackLogic>(m_supports);
        if (m_attacker != null && !stacks.Contains(m_attacker))
        {
            stacks.Insert(0, m_attacker);
        }
        return stacks;
    }

    private void Redisplay()
    {
        VisualCombatObject arrows = WBGameSceneManager.GetSceneManager().m_visualCombatObject;
        arrows.HideAllSupportObject();
        arrows.HideAllArrowObject();
        arrows.HideAllDistArrowObject();
        foreach (StackLogic stack in Stacks())
        {
            float force = 0f;
            foreach (UnitData unit in stack.Units)
            {
                Show(unit.ExcelId, stack.SelectedUnits.Contains(unit));
                force += stack.SelectedUnits.Contains(unit) ? stack.GetUnitNormalAttack(unit) : 0;
            }
            bool close = stack.GetCoordinates().DistanceTo(m_target.GetCoordinates()) <= 1;
            if (stack == m_attacker)
            {
                arrows.AttachObjectMainStack(stack, force, close);
            }
            else if (force > 0f)
            {
                arrows.AttachObjectSupportStack(stack, force, close);
            }
        }
        foreach (AirUnitLogic air in m_airUnits)
        {
            Show(air.AirUnitData.ExcelId, air.Selected).getChildByName<MovieClip>("details");
        }
        SetText("odds", CombatResult.GetOdds(m_bombing ? null : m_attacker, m_target, m_supports, m_airUnits.FindAll(delegate(AirUnitLogic air) { return air.Selected; })).ToString("0.00"));
    }

    private MovieClip Show(string id, bool picked)
    {
        MovieClip clip = Root.getChildByName<MovieClip>("units").getChildByName<MovieClip>(id);
        clip.getChildByName<TextField>("name").text = id;
        clip.gotoAndStop(picked ? "selected" : "unselected");
        return clip;
    }

    private void OnUnitClick(CEvent e)
    {
        DisplayObject target = (DisplayObject)e.target;
        string id = target.name == "details" || target.name == "name" ? target.parent.name : target.name;
        ScenarioLogic logic = m_target.ScenarioLogic;
        AirUnitLogic air = m_airUnits.Find(delegate(AirUnitLogic a) { return a.AirUnitData.ExcelId == id; });
        if (air != null && target.name == "details")
        {
            GUIManager.Instance.GetPage<AirUnitDetailsPanel>(UniSWFPageId.AirUnitDetailsPanel).DisplayAirUnitDetails(air);
        }
        else if (air != null)
        {
            air.Selected = !air.Selected;
        }
        foreach (StackLogic stack in m_supports)
        {
            UnitData unit = stack.Units.Find(delegate(UnitData u) { return u.ExcelId == id; });
            if (unit != null && stack != m_attacker && !stack.SelectedUnits.Remove(unit) && logic.CanAttack(stack, unit, m_target.CurrentOccupiedHexagon))
            {
                stack.SelectedUnits.Add(unit);
                if (!logic.CanActivate(GetTmpList().ConvertAll(logic.FindUnit)))
                {
                    stack.SelectedUnits.Remove(unit);
                    GUIManager.Instance.DisplayIngameMessage("WB000TRAIGM009", "WB000TRAIGM010", 3f);
                }
            }
        }
        Redisplay();
    }

    public void ResetArrowDictionnary()
    {
        WBGameSceneManager.GetSceneManager().m_visualCombatObject.HideAllObject(true);
    }

    // The picked units not activated yet, which the combat activates.
    public List<string> GetTmpList()
    {
        List<string> units = new List<string>();
        foreach (StackLogic stack in Stacks())
        {
            units.AddRange(stack.SelectedUnits.FindAll(delegate(UnitData unit) { return !unit.m_unitImpulsionData.Activated; }).ConvertAll(unit => unit.ExcelId));
        }
        return units;
    }

    // The combat (CombatResult) activates them and spends the points: the picks are kept for it.
    public void ConfirmUnitsActivated()
    {
        m_confirmed = true;
    }

    public void ResetAttackingUnits()
    {
        if (m_confirmed)
        {
            return;
        }
        foreach (AirUnitLogic air in m_airUnits)
        {
            air.Selected = false;
        }
        foreach (StackLogic stack in m_supports)
        {
            if (stack != m_attacker)
            {
                stack.SelectedUnits.Clear();
            }
        }
    }

    public void HideUnitStack()
    {
        AttackValidated = CancelRequested = false;
        Root.visible = false;
    }
}

/// <summary>
/// A unit's values; only hidden by the game.
/// </summary>
public class UnitDetailsPanel : GuiUniSWF
{
    public void HidePanel()
    {
        Root.visible = false;
    }
}

/// <summary>
/// A unit's material; only hidden by the game.
/// </summary>
public class UnitMaterialPanel : GuiUniSWF
{
    public void HidePanel()
    {
        Root.visible = false;
    }
}

/// <summary>
/// The pursuit offered after a combat: the units of the winning stack that may pursue, a clip each
/// under "units"; "pursue" validates (just those units go), "cancel" declines.
/// </summary>
public class UnitPursuitPanel : GuiUniSWF
{
    private StackLogic m_stack;
    private List<UnitData> m_units = new List<UnitData>();

    public bool PursuitValidated { get; private set; }

    public bool CancelRequested { get; private set; }

    public override void Load()
    {
        base.Load();
        Control("pursue", OnPursue);
        Control("cancel", delegate { CancelRequested = true; });
    }

    public void DisplayPursuitUnitStack(StackLogic stack, List<UnitData> units)
    {
        m_stack = stack;
        m_units = units;
        PursuitValidated = CancelRequested = false;
        MovieClip clips = Root.getChildByName<MovieClip>("units");
        clips.removeAllChildren();
        foreach (UnitData unit in units)
        {
            clips.getChildByName<MovieClip>(unit.ExcelId).getChildByName<TextField>("name").text = unit.ExcelId;
        }
        Root.visible = true;
    }

    private void OnPursue(CEvent e)
    {
        m_stack.SelectedUnits.Clear();
        m_stack.SelectedUnits.AddRange(m_units.FindAll(m_stack.Units.Contains));
        PursuitValidated = true;
    }

    public void HidePursuitUnitStack()
    {
        PursuitValidated = CancelRequested = false;
        Root.visible = false;
    }
}

/// <summary>
/// The selected stack's units, one clip each (named by the unit) under "units", showing whether it
/// is selected. For a stack of the active faction, clicking a unit selects or deselects it.
/// "replenish" opens the manual replenishment.
/// </summary>
public class UnitStackPanel : GuiUniSWF
{
    public StackLogic Stack { get; private set; }

    public override void Load()
    {
        base.Load();
        Control("units", OnUnitClick);
        Control("replenish", OnReplenish);
    }

    // The selected own stack's manual replenishment, when its faction's mode is manual.
    private void OnReplenish(CEvent e)
    {
        ActionManager actionManager = WBGameSceneManager.GetSceneManager().m_actionManager;
        if (actionManager.GetCurrentState() == ActionManager.ActionStates.SelectedStateMine && Stack.ScenarioLogic.GetReplenishmentModeForFaction(Stack.GetStackFaction()) == ScenarioConstants.ReplenishmentMode.Manual)
        {
            actionManager.ResetHexagonsTexture();
            actionManager.SetReplenishmentPreparationState();
        }
    }

    /// <summary>
    /// A stack of the active faction comes with all its units selected.
    /// </summary>
    public void NewDisplayUnitStack(StackLogic stack)
    {
        Stack = stack;
        if (IsActive())
        {
            stack.SelectAllUnits();
            stack.selectedUnitsHasChange = true;
        }
        MovieClip units = Root.getChildByName<MovieClip>("units");
        units.removeAllChildren();
        foreach (UnitData unit in stack.Units)
        {
            MovieClip clip = units.getChildByName<MovieClip>(unit.ExcelId);
            clip.getChildByName<TextField>("name").text = unit.ExcelId;
        }
        RedisplayUnitStack();
        Root.visible = true;
    }

    public void HideUnitStack()
    {
        Root.visible = false;
    }

    public void RedisplayUnitStack()
    {
        foreach (UnitData unit in Stack.Units)
        {
            Root.getChildByName<MovieClip>("units").getChildByName<MovieClip>(unit.ExcelId).gotoAndStop(Stack.SelectedUnits.Contains(unit) ? "selected" : "unselected");
        }
    }

    private void OnUnitClick(CEvent e)
    {
        DisplayObject target = (DisplayObject)e.target;
        UnitData unit = target.parent == null ? null : Stack.Units.Find(u => u.ExcelId == target.parent.name || u.ExcelId == target.name);
        if (unit != null && IsActive())
        {
            if (!Stack.SelectedUnits.Remove(unit))
            {
                Stack.SelectedUnits.Add(unit);
            }
            Stack.selectedUnitsHasChange = true;
            RedisplayUnitStack();
        }
    }

    private bool IsActive()
    {
        return Stack.GetStackFaction() == WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().ScenarioDatas.ActiveFaction;
    }
}

/// <summary>
/// The in-game hint's text, with its arrow.
/// </summary>
public class IngameTutorialPanel : GuiUniSWF
{
    public void DisplayTutorial(string text, bool showArrow)
    {
        SetText("text", text);
        Root.getChildByName<MovieClip>("arrow").visible = showArrow;
        Root.visible = true;
    }

    public void HideTutorial()
    {
        Root.visible = false;
    }
}

/// <summary>
/// An objective's panel over its hex: the victory points it gives each side per turn and at the end.
/// </summary>
public class Objectives3DGUI : MonoBehaviour
{
    public string Text { get; private set; }

    public void Initialize(ObjectiveDisplay objective, bool isImmediate)
    {
        OccupationObjective o = objective.m_objective;
        transform.position = WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(o.coordinate) + Vector3.up;
        Text = (isImmediate ? "immediate " : string.Empty) + o.coordinate.PrintString() + " blue " + o.VPBluePerTurn + "/" + o.VPBlueEndPoints + " red " + o.VPRedPerTurn + "/" + o.VPRedEndPoints;
    }
}
