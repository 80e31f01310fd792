using System.IO;
using GameRules;
using UnityEngine;
using Xunit;
using static Flow;

public class SaveTests : FlowTests
{
    [Fact]
    public void PauseWritesAutosave_ContinuingRestoresTurnPointsPositionsAndActivations_UnknownSlotRefused()
    {
        Fresh();
        var save = FileManager.Instance.m_singleplayerSavePath;
        // Removing the whole save folder leaves no earlier slot to list or load.
        if (Directory.Exists(save)) Directory.Delete(save, true);
        var handler = PersistantSceneObjectHandler.Instance;
        handler.SetScenario("WB002S01");
        handler.PlayerFaction = ScenarioConstants.Faction.AXIS;
        Battle();
        Click(1, 4);
        Click(5, 4);
        Click(5, 4);
        Until(() => State == ActionManager.ActionStates.SelectionState && StackAt(5, 4) != null);
        // Deleting the autosave first means the later check proves the pause itself wrote it.
        File.Delete(save + "autosave.sav");
        Host.SendApplicationPause(true);
        Assert.True(File.Exists(save + "autosave.sav"));

        // An unknown slot name returns false and leaves LoadingFromSave unset.
        Assert.False(SaveManager.Instance.LoadGame("nosuchslot"));
        Assert.False(handler.LoadingFromSave);

        // The portal lists the slot; pressing it starts the battle on ContinueTurn.
        Fresh();
        Portal();
        Assert.StartsWith("WB002S01 1/6 ", Text(UniSWFPageId.PortalLoadPanel, "autosave", "label"));
        Press(UniSWFPageId.PortalLoadPanel, "autosave");
        Until(() => Scene && Scene.m_actionManager && State == ActionManager.ActionStates.SelectionState);
        // Turn, impulsion and activation points all come back as 1.
        Assert.Equal(new[] { 1, 1, 1 }, new[] { Logic.ScenarioDatas.CurrentTurn, Logic.ScenarioDatas.CurrentImpulsion, Logic.ActivationPoints });
        Assert.Equal(new[] { "WB002U01", "WB002U02" }, StackAt(5, 4).Units.ConvertAll(u => u.ExcelId));
        Assert.True(StackAt(5, 4).Units.TrueForAll(u => u.m_unitImpulsionData.Activated));
        // Only the units that acted come back activated; this stack stays unactivated.
        Assert.False(StackAt(2, 3).Units[0].m_unitImpulsionData.Activated);
        Assert.Empty(Host.Errors);
    }
}
