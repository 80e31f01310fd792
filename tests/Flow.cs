using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using GameRules;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using UnityEngine;
using Xunit;
using Faction = GameRules.ScenarioConstants.Faction;
using States = ActionManager.ActionStates;

// The start's frames, clicks and controls, the battle as the start makes it, and the game server's client
// afresh: the helpers of the scene tests.
public static class Flow
{
    public static WBGameSceneManager Scene { get { return WBGameSceneManager.GetSceneManager(); } }
    public static ScenarioLogic Logic { get { return Scene.m_scenarioManager.GetScenarioLogic(); } }
    public static States State { get { return Scene.m_actionManager.GetCurrentState(); } }
    public static StackLogic StackAt(int x, int y) { return Logic.LogicMap.GetHexagonByGridCoord(new MapCoordinate(x, y)).StackLogic; }

    // A new start: the client and handler singletons (they outlive Host.Reset) afresh, on the server given
    // else on an emptied one.
    public static void Fresh(string server = null)
    {
        Host.Reset();
        LocalstringManager.Instance.SetLanguage(LocalstringManager.SupportedLanguage.US);
        foreach (var t in new[] { typeof(WBPhotonClient), typeof(WBClientListener), typeof(PersistantSceneObjectHandler) })
            t.GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        var dir = Path.Combine(Path.GetTempPath(), "network-test");
        if (server == null && Directory.Exists(dir)) Directory.Delete(dir, true);
        WBPhotonClient.Instance.m_serverAddress = server ?? dir;
        FileManager.Instance.m_singleplayerSavePath = Path.Combine(Path.GetTempPath(), "save-test") + Path.DirectorySeparatorChar;
        Steps(1);
    }

    public static void Steps(int n) { for (int i = 0; i < n; i++) Host.Step(1f / 30f); }
    public static GuiUniSWF Page(UniSWFPageId page) { return GUIManager.Instance.GetPage(page); }
    public static T Page<T>(UniSWFPageId id) where T : GuiUniSWF { return GUIManager.Instance.GetPage<T>(id); }

    public static void Until(Func<bool> condition)
    {
        for (int i = 0; i < 600 && !condition(); i++) Steps(1);
        Assert.True(condition());
    }

    // A tap on the hex's screen point, held two frames, then the input's validation time.
    public static void Click(int x, int y)
    {
        Input.mousePosition = Camera.main.WorldToScreenPoint(Scene.m_mapManager.GetGraphicHexagonByCoord(new MapCoordinate(x, y)).transform.position);
        Input.SetMouseButton(0, true);
        Steps(2);
        Input.SetMouseButton(0, false);
        Steps(15);
    }

    public static void Press(UniSWFPageId page, string control)
    {
        GUIManager.Instance.GetPage(page).Root.getChildByName<MovieClip>(control).dispatchEvent(new MouseEvent(MouseEvent.CLICK));
        Steps(3);
    }

    public static string Text(UniSWFPageId page, string clip, string text)
    {
        var root = GUIManager.Instance.GetPage(page).Root;
        return (clip == null ? root : root.getChildByName<MovieClip>(clip)).getChildByName<TextField>(text).text;
    }

    public static string[] Painted(string texture)
    {
        return Scene.m_mapManager.Hexagons.Where(h => h.GraphicHexagon.renderer.sharedMaterial.mainTexture?.name == "Textures/Hexagons/" + texture)
            .Select(h => h.m_logicHexagon.m_gridCoordinates.PrintString()).OrderBy(s => s).ToArray();
    }

    // A clean engine and profile folder, the handler set for the scenario as the portal would.
    static PersistantSceneObjectHandler Set(string scenario, Faction player)
    {
        Fresh();
        FileManager.Instance.m_singleplayerSavePath = Path.Combine(Path.GetTempPath(), "WBGameTests", Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
        WBProfileManager.Instance.CurrentProfile = null;
        var handler = PersistantSceneObjectHandler.Instance;
        handler.SetScenario(scenario);
        handler.PlayerFaction = player;
        return handler;
    }

    // A hot-seat battle up to its first selection.
    public static void Start(string scenario, Faction player)
    {
        Set(scenario, player);
        Battle();
    }

    // A game against the AI up to the first journal, left open.
    public static void Begin(string scenario, Faction player)
    {
        var handler = Set(scenario, player);
        handler.IaActive = true;
        handler.DebugArtificialIntelligenceFaction = ScenarioLogic.Other(player);
        Application.LoadLevel("Battle");
        Until(() => Scene.m_actionManager && State == States.StartTurn && Page<JournalPanel>(UniSWFPageId.JournalPanel).Root.visible);
    }

    // A stack set on another hex by the rules before the job, its units not activated.
    public static void Put(int x, int y, int toX, int toY)
    {
        StackLogic stack = StackAt(x, y);
        int points = Logic.ActivationPoints;
        Logic.MoveUnits(stack, stack.Units, Logic.LogicMap.GetHexagonByGridCoord(new MapCoordinate(toX, toY)), 0f);
        stack.Units.ForEach(u => u.m_unitImpulsionData.Activated = false);
        Logic.ActivationPoints = points;
        Logic.ComputeEnemyUnitsVisibility();
        foreach (GameObject graphic in Scene.m_scenarioManager.m_unitManager.UnitStacks.Values) graphic.GetComponent<UnitStack>().UpdateUnitStack(false);
        Scene.m_scenarioManager.m_unitManager.RefreshVisibilityInformation(false);
    }

    public static MovieClip Row(UniSWFPageId page, string id) { return GUIManager.Instance.GetPage(page).Root.getChildByName<MovieClip>("units").getChildByName<MovieClip>(id); }

    public static void Tap(DisplayObject control) { control.dispatchEvent(new MouseEvent(MouseEvent.CLICK)); Steps(1); }

    public static HashSet<string> Texts = new HashSet<string>();

    // The states passed through until the condition holds; the floating texts shown go to Texts.
    public static List<States> Through(Func<bool> condition, int frames = 900)
    {
        var seen = new List<States>();
        Texts.Clear();
        for (int i = 0; i < frames && !condition(); i++)
        {
            Steps(1);
            if (!seen.Contains(State)) seen.Add(State);
            Texts.UnionWith(UnityEngine.Object.FindObjectsOfType(typeof(FloatingText)).Cast<FloatingText>().Where(t => !t.IsOver).Select(t => t.Message.messageFirst));
        }
        Assert.True(condition(), State.ToString());
        return seen;
    }

    // The portal with its pages, the common ones (loaded last) too.
    public static void Portal()
    {
        new GameObject("Portal").AddComponent<Portal>();
        Until(() => Page(UniSWFPageId.PopUpPanel) != null && Page(UniSWFPageId.PopUpPanel).Root != null);
    }

    // The battle as the start makes it, a new game through its intro and journal up to the first selection.
    public static void Battle()
    {
        new GameObject("WBGameSceneManager").AddComponent<WBGameSceneManager>();
        Until(() => Scene.m_actionManager && State == States.StartTurn && Page(UniSWFPageId.JournalPanel).Root.visible);
        Press(UniSWFPageId.JournalPanel, "closeJournal");
        Until(() => State == States.SelectionState);
    }

    // A new start on the same server opens the game, as the start's game= option does.
    public static void Open(int id)
    {
        Fresh(WBPhotonClient.Instance.m_serverAddress);
        WBPhotonClient.Instance.OpenGame(id);
        Steps(1);
    }

    public static string[] Game(int id)
    {
        return File.ReadAllLines(Path.Combine(WBPhotonClient.Instance.m_serverAddress, "Games.txt")).Where(l => l.Split(';')[1] == id.ToString()).ToArray();
    }

    public static void Send(OperationCode op, params object[] kv)
    {
        var p = new Dictionary<byte, object>();
        for (int i = 0; i < kv.Length; i += 2) p[(byte)kv[i]] = kv[i + 1];
        Assert.True(WBPhotonClient.Instance.Send(op, p));
        Steps(1);
    }

    public static void NewGame()
    {
        Send(OperationCode.CreateGame, ParameterCode.Scenario, "WB002S01", ParameterCode.Faction, "FACTION_BLUE", ParameterCode.OtherFaction, "FACTION_RED", ParameterCode.Turn, "FACTION_BLUE");
    }
}

// Each test leaves the client and the handler afresh (their singletons outlive Host.Reset) for the other tests.
public class FlowTests : IDisposable
{
    public void Dispose() { Flow.Fresh(); }
}
