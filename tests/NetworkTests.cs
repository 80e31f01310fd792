using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ExitGames.Client.Photon;
using GameRules;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    // The client and handler singletons outlive Host.Reset: each test starts them afresh, on an emptied server folder.
    public static WBPhotonClient Fresh(string address = null)
    {
        Host.Reset();
        foreach (var t in new[] { typeof(WBPhotonClient), typeof(WBClientListener), typeof(PersistantSceneObjectHandler) })
            t.GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        var dir = Path.Combine(Path.GetTempPath(), "network-test");
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        WBPhotonClient.Instance.m_serverAddress = address ?? dir;
        Host.Step(1f / 30f);
        return WBPhotonClient.Instance;
    }

    static List<OperationResponse> Answers(OperationCode codes, ReturnCode code)
    {
        var answers = new List<OperationResponse>();
        WBClientListener.Instance.SubscribeToPhotonClient(answers.Add, codes, code);
        return answers;
    }

    static void Send(OperationCode op, params object[] keysAndValues)
    {
        var p = new Dictionary<byte, object>();
        for (int i = 0; i < keysAndValues.Length; i += 2) p[(byte)keysAndValues[i]] = keysAndValues[i + 1];
        Assert.True(WBPhotonClient.Instance.Send(op, p));
        Host.Step(1f / 30f);
    }

    [Fact]
    public void Server_AnswersErrorForUnknownAndClosedGames()
    {
        var client = Fresh();
        Assert.True(client.IsLogged);
        var errors = Answers(OperationCode.GetGameInfo | OperationCode.EndGame, ReturnCode.Error);
        var ok = Answers(OperationCode.CreateGame | OperationCode.EndGame, ReturnCode.Ok);
        Send(OperationCode.CreateGame, ParameterCode.Scenario, "WB002S01", ParameterCode.Faction, "FACTION_BLUE", ParameterCode.OtherFaction, "FACTION_RED", ParameterCode.Turn, "FACTION_BLUE");
        WBClientListener.Instance.CloseGame(1);
        Host.Step(1f / 30f);
        Assert.Equal(new[] { OperationCode.CreateGame, OperationCode.EndGame }, ok.ConvertAll(r => (OperationCode)r.OperationCode));

        // The closed game and an unknown one: opening, closing, and a turn sent through the client.
        Assert.True(client.OpenGame(1));
        Host.Step(1f / 30f);
        WBClientListener.Instance.CloseGame(2);
        Host.Step(1f / 30f);
        PersistantSceneObjectHandler.Instance.m_scenarioData = ScenarioData.Load("WB002S01");
        client.SendNextTurn(1, new List<WBAction>(), 0, false);
        Host.Step(1f / 30f);
        Assert.Equal(new[] { OperationCode.GetGameInfo, OperationCode.EndGame, OperationCode.GetGameInfo }, errors.ConvertAll(r => (OperationCode)r.OperationCode));
        Assert.False(PersistantSceneObjectHandler.Instance.MultiplayerGame);
        Assert.Equal(2, ok.Count);
    }

    [Fact]
    public void Client_AddressNotOnThisMachine_NeverLogsAndSendsNothing()
    {
        var client = Fresh("otherhost:5055");
        for (int i = 0; i < 5; i++) Host.Step(1f / 30f);
        Assert.False(client.IsLogged);
        Assert.False(client.OpenGame(1));
        Assert.False(Directory.Exists("otherhost:5055"));
    }
}
