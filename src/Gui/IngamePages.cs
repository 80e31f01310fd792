using System;
using System.Collections.Generic;
using UnityEngine;
using GameRules;
using pumpkin.display;
using pumpkin.events;

// In-game pages; their behaviour belongs to the battle.

public class AirUnitDetailsPanel : GuiUniSWF
{
    public void HideAirUnitDetails()
    {
        throw new NotImplementedException("gap");
    }
}

public class CombatResultChoicePanel : GuiUniSWF
{
    public void DisplayCombatResultChoicePanel(List<CombatResult> combatResults)
    {
        throw new NotImplementedException("gap");
    }

    public void ReDisplayCombatResultChoicePanel()
    {
        throw new NotImplementedException("gap");
    }

    // Alpha 0 is the panel's hidden state.
    public void HideCombatResultPanel()
    {
        Root.alpha = 0f;
    }

    public bool Closed { get; set; }
}

public class CombatResultPanel : GuiUniSWF
{
    public void DisplayCombatResultPanel(CombatResult combatResult, bool fromChoicePanel)
    {
        throw new NotImplementedException("gap");
    }

    // Alpha 0 is the panel's hidden state.
    public void HideCombatResultPanel()
    {
        Root.alpha = 0f;
    }

    public bool Closed { get; set; }

    public bool ReopenCombatChoicePanel { get; private set; }
}

/// <summary>
/// The opponent's turn (the AI's or, in multiplayer, the other side's replayed): a border, a spinner and its
/// playing text while it plays, then the observation phase in their place; the skip control asks to skip it.
/// The panel is shown while any of its parts is.
/// </summary>
public class IngameIaTurnPanel : GuiUniSWF
{
    private static readonly string[] Parts = { "border", "spinner", "playing", "observation" };

    public override void Load()
    {
        base.Load();
        Control("skip", OnSkip);
    }

    private void OnSkip(CEvent e)
    {
        PersistantSceneObjectHandler.Instance.IaRequestSkip = true;
    }

    public void DisplayObservationPhase()
    {
        Show("spinner", false);
        Show("playing", false);
        Show("observation", true);
    }

    // The end of the observation phase ends the opponent's turn: the panel goes.
    public void HideObservationPhase()
    {
        foreach (string part in Parts)
        {
            Show(part, false);
        }
    }

    public void ShowBorderAnimation()
    {
        Show("border", true);
    }

    public void HideBorderAnimation()
    {
        Show("border", false);
    }

    public void PlaySpinnerAnimation()
    {
        Show("spinner", true);
    }

    public void HideAnimation()
    {
        Show("spinner", false);
    }

    public void ShowIaPlayingText()
    {
        Show("playing", true);
    }

    public void HideText()
    {
        Show("playing", false);
    }

    public void HideSkipButton()
    {
        Root.getChildByName<MovieClip>("skip").visible = false;
    }

    private void Show(string part, bool visible)
    {
        Root.getChildByName<MovieClip>(part).visible = visible;
        Root.visible = Array.Exists(Parts, delegate(string p) { DisplayObject shown = Root.getChildByName(p); return shown != null && shown.visible; });
    }
}

/// <summary>
/// The menu bar: the end-of-impulsion and pass controls (both raise the flag the states read), the
/// objectives and supply views, the grid, the 2D/3D switch, the activation points and the terrain of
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

    private static readonly string[] Controls = { "endImpulsion", "objectives", "supply", "grid", "camera", "pass" };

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
        HidePassButton();
    }

    private void OnNextImpulsion(CEvent e)
    {
        PersistantSceneObjectHandler.Instance.DebugNextImpulsionClick = true;
    }

    private void OnObjectives(CEvent e)
    {
        WBGameSceneManager.GetSceneManager().m_actionManager.SetObjectivesState();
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
        foreach (string control in new[] { "endImpulsion", "objectives", "supply" })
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
/// The band across the screen: a title (its "%d" is the current turn) and, for an impulsion, the
/// faction's name on the faction's colour.
/// </summary>
public class IngameTitleBand : GuiUniSWF
{
    public Color Background { get; private set; }

    public void DisplayTitleBand(string localstringId, bool autoHide)
    {
        DisplayCampTitleBand(localstringId, null, Color.white);
    }

    public void DisplayCampTitleBand(string titleId, string campId, Color background)
    {
        string turn = WBGameSceneManager.GetSceneManager().m_scenarioManager.GetScenarioLogic().GetCurrentTurnDisplayed().ToString();
        SetText("title", LocalstringManager.Instance.GetLocalstring(titleId).Replace("%d", turn));
        SetText("camp", campId == null ? string.Empty : LocalstringManager.Instance.GetLocalstring(campId));
        Background = background;
        Root.visible = true;
    }

    public void HideTitleBand()
    {
        Root.visible = false;
    }
}

public class IngameXPPanel : GuiUniSWF
{
    public void DisplayXPPanel(int xp)
    {
        throw new NotImplementedException("gap");
    }
}

/// <summary>
/// The journal. At the start of a turn it shows the turn, the victory points of each side and the
/// player's reinforcements arriving; its "closeJournal" control closes it.
/// </summary>
public class JournalPanel : GuiUniSWF
{
    public bool Closed { get; set; }

    public bool IsPlaying { get; private set; }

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
        SetText("title", LocalstringManager.Instance.GetLocalstring("WB000TRAIBP002").Replace("%d", scenarioLogic.GetCurrentTurnDisplayed().ToString()));
        SetText("score", "VP " + scenarioLogic.ScenarioDatas.Scores[ScenarioConstants.Faction.Axis].TotalVictoryPoint + " / " + scenarioLogic.ScenarioDatas.Scores[ScenarioConstants.Faction.Allied].TotalVictoryPoint);
        SetText("reinforcements", string.Join(" ", scenarioLogic.TBPinfos.Reinforcements.ConvertAll(unit => unit.ExcelId).ToArray()));
        Root.visible = true;
    }

    public void DisplayScenarioEndingPanel()
    {
        throw new NotImplementedException("gap");
    }

    public void HideJournalPanel()
    {
        Root.visible = false;
    }
}

/// <summary>
/// Confirmations and errors: a title, a message, and "ok" and "cancel" controls calling back.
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

public class ReinforcementPanel : GuiUniSWF
{
    public void DisplayReinforcementPanel(List<UnitData> units, ScenarioConstants.Faction faction)
    {
        throw new NotImplementedException("gap");
    }

    public List<UnitData> SelectedUnits { get; private set; }

    public void HideReinforcementPanel()
    {
        throw new NotImplementedException("gap");
    }

    public ScenarioConstants.Faction Faction { get; private set; }

    public int SelectedUnitsWeight { get; private set; }

    public int SelectedSpecialUnitsCount { get; private set; }
}

public class ReplenishmentPanel : GuiUniSWF
{
    public void DisplayReplenishmentStack(StackLogic stack)
    {
        throw new NotImplementedException("gap");
    }

    public bool CancelRequested { get; private set; }

    public bool ValidateRequested { get; private set; }

    public void HideReplenishmentPanel()
    {
        throw new NotImplementedException("gap");
    }

    public Dictionary<UnitData, int> UnitReplenishmentValues { get; private set; }
}

public class UnitCombatPanel : GuiUniSWF
{
    public bool IsHidden()
    {
        throw new NotImplementedException("gap");
    }

    public void NewDisplayUnitStack(StackLogic attacker, StackLogic target, List<StackLogic> attackers, List<AirUnitLogic> airUnits, bool bombing)
    {
        throw new NotImplementedException("gap");
    }

    public void ResetArrowDictionnary()
    {
        throw new NotImplementedException("gap");
    }

    public bool AttackValidated { get; private set; }

    public bool CancelRequested { get; private set; }

    public List<string> GetTmpList()
    {
        throw new NotImplementedException("gap");
    }

    public void ConfirmUnitsActivated()
    {
        throw new NotImplementedException("gap");
    }

    public void ResetAttackingUnits()
    {
        throw new NotImplementedException("gap");
    }

    public void HideUnitStack()
    {
        throw new NotImplementedException("gap");
    }
}

/// <summary>
/// A unit's values; its "material" control opens the unit's material.
/// </summary>
public class UnitDetailsPanel : GuiUniSWF
{
    private StackLogic m_stack;
    private UnitData m_unit;

    public override void Load()
    {
        base.Load();
        Control("close", delegate { HidePanel(); });
        Control("material", delegate { GUIManager.Instance.GetPage<UnitMaterialPanel>(UniSWFPageId.UnitMaterialPanel).DisplayUnit(m_stack, m_unit); });
    }

    public void DisplayUnit(StackLogic stack, UnitData unit)
    {
        m_stack = stack;
        m_unit = unit;
        SetText("name", unit.ExcelId);
        SetText("attack", stack.GetUnitNormalAttack(unit).ToString());
        SetText("range", stack.GetUnitAttackRange(unit).ToString());
        SetText("movement", stack.GetUnitCurrentMovement(unit) + "/" + stack.GetUnitBaseMovement(unit));
        Root.visible = true;
    }

    public void HidePanel()
    {
        Root.visible = false;
    }
}

/// <summary>
/// A unit's material: its type and whether it is naval or a commander.
/// </summary>
public class UnitMaterialPanel : GuiUniSWF
{
    public override void Load()
    {
        base.Load();
        Control("close", delegate { HidePanel(); });
    }

    public void DisplayUnit(StackLogic stack, UnitData unit)
    {
        SetText("name", unit.ExcelId);
        SetText("type", stack.GetUnitType(unit).ToString());
        SetText("naval", stack.IsUnitNaval(unit).ToString());
        SetText("commander", stack.IsUnitCommander(unit).ToString());
        Root.visible = true;
    }

    public void HidePanel()
    {
        Root.visible = false;
    }
}

public class UnitPursuitPanel : GuiUniSWF
{
    public void DisplayPursuitUnitStack(StackLogic stack, List<UnitData> units)
    {
        throw new NotImplementedException("gap");
    }

    public bool PursuitValidated { get; private set; }

    public bool CancelRequested { get; private set; }

    public void HidePursuitUnitStack()
    {
        throw new NotImplementedException("gap");
    }
}

/// <summary>
/// The selected stack's units, one clip each (named by the unit) under "units", showing whether it
/// is selected. For a stack of the active faction, clicking a unit selects or deselects it; its
/// "details" control opens UnitDetailsPanel.
/// </summary>
public class UnitStackPanel : GuiUniSWF
{
    public StackLogic Stack { get; private set; }

    public override void Load()
    {
        base.Load();
        Control("units", OnUnitClick);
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
            clip.getChildByName<MovieClip>("details");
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
        if (unit == null)
        {
            return;
        }
        if (target.name == "details")
        {
            GUIManager.Instance.GetPage<UnitDetailsPanel>(UniSWFPageId.UnitDetailsPanel).DisplayUnit(Stack, unit);
        }
        else if (IsActive())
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
