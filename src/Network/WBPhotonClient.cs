using System;
using System.Collections.Generic;
using System.IO;
using ExitGames.Client.Photon;
using GameRules;
using UnityEngine;

/// <summary>
/// The game server's client. It connects through the Photon peer to the server at m_serverAddress: the
/// setting WB_GAME_SERVER (a folder of this machine), else the WBGameServer folder of this machine's temp
/// directory. Each frame it tries again while not logged, at most MAX_CONNECTION_TRIES times from each
/// ResetTryConnect, and hands the answers to WBClientListener. A turn goes to the server as the text of its
/// actions: one action a '|', its fields by ',' (type, Option1, target x and y, the actors by ' ', and a
/// rotation's two facings).
/// </summary>
public class WBPhotonClient : IPhotonPeerListener
{
    public const int MAX_CONNECTION_TRIES = 3;

    private static WBPhotonClient m_instance = null;

    public static WBPhotonClient Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new WBPhotonClient();
            }
            return m_instance;
        }
    }

    public bool IsLogged;
    public string m_serverAddress = Environment.GetEnvironmentVariable("WB_GAME_SERVER") ?? Path.Combine(Path.GetTempPath(), "WBGameServer");

    // Connection attempts made since the last reset.
    private int m_connectionTries;
    private PhotonPeer m_peer;
    private GameObject m_service;
    private int m_openingGameId;

    private WBPhotonClient()
    {
        m_peer = new PhotonPeer(this);
        m_service = new GameObject("WBPhotonClient");
        m_service.AddComponent<WBPhotonService>();
        m_service.AddComponent<ParametersDataLoader>();
        UnityEngine.Object.DontDestroyOnLoad(m_service);
    }

    /// <summary>
    /// The connection retries start from zero.
    /// </summary>
    public void ResetTryConnect()
    {
        m_connectionTries = 0;
    }

    public void Service()
    {
        if (!IsLogged && m_connectionTries < MAX_CONNECTION_TRIES)
        {
            m_connectionTries++;
            m_peer.Connect(m_serverAddress, "WarsAndBattles");
        }
        m_peer.Service();
    }

    public void OnStatusChanged(StatusCode statusCode)
    {
        IsLogged = statusCode == StatusCode.Connect;
    }

    public void OnOperationResponse(OperationResponse response)
    {
        // The game being opened is put into the scene handler before the subscribers hear of it.
        if (m_openingGameId != 0 && response.OperationCode == (byte)OperationCode.GetGameInfo)
        {
            if (response.ReturnCode == (short)ReturnCode.Ok)
            {
                FillSceneHandler(response);
            }
            m_openingGameId = 0;
        }
        WBClientListener.Instance.OnOperationResponse(response);
    }

    /// <summary>
    /// False when not connected: nothing is sent.
    /// </summary>
    public bool Send(OperationCode operation, Dictionary<byte, object> parameters)
    {
        return m_peer.OpCustom((byte)operation, parameters, true);
    }

    public void SendNextTurn(int gameId, List<WBAction> actionList, int grade, bool isEndGame)
    {
        // Whose turn comes next is the rules' end of this impulsion, played on a copy of the game.
        ScenarioData next = new ScenarioData(PersistantSceneObjectHandler.Instance.m_scenarioData);
        new ScenarioLogic(next, Parameters()).EndImpulsion();

        Dictionary<byte, object> parameters = new Dictionary<byte, object>();
        parameters[ParameterCode.GameId] = gameId;
        parameters[ParameterCode.Actions] = WriteActions(actionList);
        parameters[ParameterCode.Grade] = grade;
        parameters[ParameterCode.Turn] = next.ActiveFaction.ToString();
        parameters[ParameterCode.EndGame] = isEndGame;
        Send(OperationCode.NextTurn, parameters);
    }

    /// <summary>
    /// Asks the server for the game; its answer, when Ok, fills PersistantSceneObjectHandler for the
    /// battle (FillSceneHandler).
    /// </summary>
    public bool OpenGame(int gameId)
    {
        Dictionary<byte, object> parameters = new Dictionary<byte, object>();
        parameters[ParameterCode.GameId] = gameId;
        m_openingGameId = gameId;
        return Send(OperationCode.GetGameInfo, parameters);
    }

    /// <summary>
    /// The game is played by the side whose turn it is. The scenario is replayed from its start over the
    /// turns sent, with the rules' impulsion changes between them; the scene gets the state at the start of
    /// the last turn sent and that turn's actions but its rotations, which it replays, and the turn and
    /// impulsion to play.
    /// </summary>
    private void FillSceneHandler(OperationResponse game)
    {
        PersistantSceneObjectHandler handler = PersistantSceneObjectHandler.Instance;
        string[] turns = (string[])game.Parameters[ParameterCode.Turns];
        int[] grades = (int[])game.Parameters[ParameterCode.Grades];
        ScenarioData data = ScenarioData.Load((string)game.Parameters[ParameterCode.Scenario]);
        ScenarioLogic logic = new ScenarioLogic(data, Parameters());
        ScenarioData start = new ScenarioData(data);
        for (int i = 0; i < turns.Length; i++)
        {
            if (i > 0)
            {
                logic.EndImpulsion();
                logic.CreateImpulsionRandom();
                logic.StartNewImpulsion();
            }
            start = new ScenarioData(data);
            foreach (WBAction action in ReadActions(turns[i]))
            {
                action.ExecuteAction(logic);
            }
        }
        if (turns.Length > 0)
        {
            logic.EndImpulsion();
        }

        handler.MultiplayerGame = true;
        handler.IaActive = false;
        handler.m_gameIdOnServer = (int)game.Parameters[ParameterCode.GameId];
        handler.SetScenario(data.ExcelId);
        handler.PlayerFaction = (ScenarioConstants.Faction)Enum.Parse(typeof(ScenarioConstants.Faction), (string)game.Parameters[ParameterCode.Turn]);
        start.PlayerFaction = handler.PlayerFaction;
        handler.m_scenarioData = start;
        // The scene's replay of a move or a combat makes its rotations again.
        handler.previousActionList = turns.Length > 0 ? ReadActions(turns[turns.Length - 1]).FindAll(delegate(WBAction action) { return action.ActionType != WBActionType.WB_ACTION_TYPE_ROTATION; }) : new List<WBAction>();
        handler.MultiOpponentGrade = grades.Length > 0 ? grades[grades.Length - 1] : 0;
        handler.MultiCurrentTurn = data.CurrentTurn;
        handler.MultiCurrentImpulsion = data.CurrentImpulsion;
    }

    private ParametersData Parameters()
    {
        return m_service.GetComponent<ParametersDataLoader>().ParametersData;
    }

    public static string WriteActions(List<WBAction> actions)
    {
        List<string> texts = new List<string>();
        foreach (WBAction action in actions)
        {
            RotationAction rotation = action as RotationAction;
            texts.Add(action.ActionType + "," + action.Option1 + "," + action.TargetCoordinates.m_x + "," + action.TargetCoordinates.m_y + "," + string.Join(" ", action.ActorsList.ToArray())
                + (rotation == null ? string.Empty : "," + rotation.ActorsOriginOrientation + "," + rotation.ActorsTargetOrientation));
        }
        return string.Join("|", texts.ToArray());
    }

    public static List<WBAction> ReadActions(string text)
    {
        List<WBAction> actions = new List<WBAction>();
        foreach (string line in text.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] field = line.Split(',');
            int option1 = int.Parse(field[1]);
            MapCoordinate target = new MapCoordinate(int.Parse(field[2]), int.Parse(field[3]));
            List<string> actors = new List<string>(field[4].Split(' '));
            WBActionType type = (WBActionType)Enum.Parse(typeof(WBActionType), field[0]);
            switch (type)
            {
                case WBActionType.WB_ACTION_TYPE_MOVE:
                    actions.Add(new MoveAction(actors, target, option1));
                    break;
                case WBActionType.WB_ACTION_TYPE_REINFORCEMENT:
                    actions.Add(new ReinforcementAction(target, actors));
                    break;
                case WBActionType.WB_ACTION_TYPE_REPLENISHMENT:
                    actions.Add(new ReplenishmentAction(target, actors, option1));
                    break;
                case WBActionType.WB_ACTION_TYPE_ROTATION:
                    actions.Add(new RotationAction(target, actors, (MapOrientation)Enum.Parse(typeof(MapOrientation), field[5]), (MapOrientation)Enum.Parse(typeof(MapOrientation), field[6])));
                    break;
                default:
                    actions.Add(new WBAction(type, target, actors, option1));
                    break;
            }
        }
        return actions;
    }
}

// Runs the client's connection and answers each frame, from scene to scene.
public class WBPhotonService : MonoBehaviour
{
    private void Update()
    {
        WBPhotonClient.Instance.Service();
    }
}
