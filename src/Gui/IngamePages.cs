using System;
using System.Collections.Generic;
using UnityEngine;
using GameRules;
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

    public void HideCombatResultPanel()
    {
        throw new NotImplementedException("gap");
    }

    public bool Closed { get; set; }
}

public class CombatResultPanel : GuiUniSWF
{
    public void DisplayCombatResultPanel(CombatResult combatResult, bool fromChoicePanel)
    {
        throw new NotImplementedException("gap");
    }

    public void HideCombatResultPanel()
    {
        throw new NotImplementedException("gap");
    }

    public bool Closed { get; set; }

    public bool ReopenCombatChoicePanel { get; private set; }
}

public class IngameIaTurnPanel : GuiUniSWF
{
    public void DisplayObservationPhase()
    {
        throw new NotImplementedException("gap");
    }

    public void HideObservationPhase()
    {
        throw new NotImplementedException("gap");
    }

    public void ShowBorderAnimation()
    {
        throw new NotImplementedException("gap");
    }

    public void HideBorderAnimation()
    {
        throw new NotImplementedException("gap");
    }

    public void PlaySpinnerAnimation()
    {
        throw new NotImplementedException("gap");
    }

    public void HideAnimation()
    {
        throw new NotImplementedException("gap");
    }

    public void ShowIaPlayingText()
    {
        throw new NotImplementedException("gap");
    }

    public void HideText()
    {
        throw new NotImplementedException("gap");
    }

    public void HideSkipButton()
    {
        throw new NotImplementedException("gap");
    }
}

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

    public void ChangeIngameMenuBarState(IngameMenuBarState state)
    {
        throw new NotImplementedException("gap");
    }

    public void ShowPassButton()
    {
        throw new NotImplementedException("gap");
    }

    public void HidePassButton()
    {
        throw new NotImplementedException("gap");
    }

    public void ResetButtons()
    {
        throw new NotImplementedException("gap");
    }

    public void SetFrameObjective(int frame)
    {
        throw new NotImplementedException("gap");
    }

    public void SetFrameObjective(ActionManager.ObjectiveDisplayStates state)
    {
        throw new NotImplementedException("gap");
    }

    public void UpdateTerrain(HexagonLogic hexagon)
    {
        throw new NotImplementedException("gap");
    }

    public void UpdateActivationPointText(bool show)
    {
        throw new NotImplementedException("gap");
    }

    public void SetGridState(GridState state)
    {
        throw new NotImplementedException("gap");
    }
}

public class IngameTitleBand : GuiUniSWF
{
    public void DisplayTitleBand(string localstringId, bool autoHide)
    {
        throw new NotImplementedException("gap");
    }

    public void DisplayCampTitleBand(string titleId, string campId, Color background)
    {
        throw new NotImplementedException("gap");
    }

    public void HideTitleBand()
    {
        throw new NotImplementedException("gap");
    }
}

public class IngameXPPanel : GuiUniSWF
{
    public void DisplayXPPanel(int xp)
    {
        throw new NotImplementedException("gap");
    }
}

public class JournalPanel : GuiUniSWF
{
    public bool Closed { get; set; }

    public bool IsPlaying { get; private set; }

    public void DisplayScenarioEndingPanel()
    {
        throw new NotImplementedException("gap");
    }

    public void HideJournalPanel()
    {
        throw new NotImplementedException("gap");
    }
}

public class PopUpPanel : GuiUniSWF
{
    public void DisplayPopUpMessage(string message, string title, bool spinner, bool okButton, bool cancelButton, Action<CEvent> onOk, Action<CEvent> onCancel)
    {
        throw new NotImplementedException("gap");
    }

    public void ClosePopUpPanel()
    {
        throw new NotImplementedException("gap");
    }

    public void DisplaySpinner(string message, float timeout)
    {
        throw new NotImplementedException("gap");
    }

    public void DisplayErrorMessage(string message, bool quitButton, Action<CEvent> onOk)
    {
        throw new NotImplementedException("gap");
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

public class UnitDetailsPanel : GuiUniSWF
{
    public void HidePanel()
    {
        throw new NotImplementedException("gap");
    }
}

public class UnitMaterialPanel : GuiUniSWF
{
    public void HidePanel()
    {
        throw new NotImplementedException("gap");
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

public class UnitStackPanel : GuiUniSWF
{
    public void NewDisplayUnitStack(StackLogic stack)
    {
        throw new NotImplementedException("gap");
    }

    public void HideUnitStack()
    {
        throw new NotImplementedException("gap");
    }

    public void RedisplayUnitStack()
    {
        throw new NotImplementedException("gap");
    }
}

public class Objectives3DGUI : MonoBehaviour
{
    public void Initialize(ObjectiveDisplay objective, bool isImmediate)
    {
        throw new NotImplementedException("gap");
    }
}
