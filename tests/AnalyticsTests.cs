using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AnalyticsTests
{
    [Fact]
    public void Instance_ComesFromPrefab_AndStartsOneSession()
    {
        Host.Reset();
        // The count is read before the first access to Instance, so the +1 shows that this access
        // alone starts exactly one session.
        int sessions = FlurryAndroid.Instance.SessionsStarted;
        var manager = WBFlurryManager.Instance;
        Assert.True(manager.m_initialized);
        Assert.Equal(sessions + 1, FlurryAndroid.Instance.SessionsStarted);
        // The singleton is the manager object in the scene, not a separate instance.
        Assert.Same(manager, Object.FindObjectOfType(typeof(WBFlurryManager)));
    }

    [Fact]
    public void LogEvent_SendsEventWithOrWithoutParameters()
    {
        Host.Reset();
        // The list is read once and its last entry checked after each call, so every log must
        // append to this same list.
        var events = FlurryAndroid.Instance.Events;
        WBFlurryManager.Instance.LogEvent(WBFlurryManager.PortalLaunchEvent);
        Assert.Equal(WBFlurryManager.PortalLaunchEvent, events[^1].Key);
        // An event logged without parameters carries null, not an empty dictionary.
        Assert.Null(events[^1].Value);
        WBFlurryManager.Instance.LogEvent(WBFlurryManager.TutorialEvent, false, new Dictionary<string, string> { { WBFlurryManager.TutorialIdParam, "WB000TUTTUT003" } });
        Assert.Equal(WBFlurryManager.TutorialEvent, events[^1].Key);
        Assert.Equal("WB000TUTTUT003", events[^1].Value[WBFlurryManager.TutorialIdParam]);
        // A timed event lasts until it is ended.
        WBFlurryManager.Instance.LogEvent(WBFlurryManager.ScenarioDurationEvent, true);
        Assert.True(FlurryAndroid.Instance.TimedEvents.ContainsKey(WBFlurryManager.ScenarioDurationEvent));
        WBFlurryManager.Instance.EndTimedEvent(WBFlurryManager.ScenarioDurationEvent);
        Assert.False(FlurryAndroid.Instance.TimedEvents.ContainsKey(WBFlurryManager.ScenarioDurationEvent));
    }

    [Fact]
    public void AddIngameEventDetail_NamesModeBattleAndScenario()
    {
        Host.Reset();
        GameRules.Entity.Battle.Current = new GameRules.Entity.Battle { ExcelId = "WB002" };
        var handler = PersistantSceneObjectHandler.Instance;
        handler.ScenarioId = "S21";
        // The battle, mode and scenario id are shared state, so they are restored even when an
        // assertion fails.
        try
        {
            handler.MultiplayerGame = false;
            // The detail is the event name, then "Level", then the battle id and scenario id
            // joined: "WB002" and "S21" give "WB002S21". Multiplayer puts "Multiplayer " in front.
            Assert.Equal("Scenario Start Level WB002S21", WBFlurryManager.AddIngameEventDetail(WBFlurryManager.ScenarioStartEvent));
            handler.MultiplayerGame = true;
            Assert.Equal("Multiplayer Scenario End Level WB002S21", WBFlurryManager.AddIngameEventDetail(WBFlurryManager.ScenarioEndEvent));
        }
        finally { GameRules.Entity.Battle.Current = null; handler.MultiplayerGame = false; handler.ScenarioId = null; }
    }
}
