// Stands in for the Photon client library (PhotonPeer, its listener, the codes) and for the game server it
// talks to. The server's address is a folder of this machine (an absolute path): it keeps its games in the
// file Games.txt there, so two runs on this machine share them:
//   GAME;id;scenario;first side's faction;second side's faction;whose turn;Open|Closed
//   TURN;id;grade;actions          (each turn sent to the game, in order; actions is the client's text)
// It answers each operation with an OperationResponse, Ok or Error, from what it holds only; an unknown or
// closed game is an Error:
//   CreateGame (Scenario, Faction, OtherFaction, Turn)  -> GameId
//   GetGames                                            -> Games: the GAME lines without their tag
//   GetGameInfo (GameId)                                -> the game's Scenario, Faction, OtherFaction, Turn, Turns, Grades
//   NextTurn (GameId, Actions, Grade, Turn: whose turn next, EndGame) -> answered (Ok or Error) as GetGameInfo,
//                                                          or as EndGame when the turn ends the game, which closes it
//   EndGame (GameId)                                    -> closes the game
//   SaveProfile (Profile)                               -> kept in Profile.txt
// Answers and status changes reach the listener in Service, as the library's do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ExitGames.Client.Photon
{
    [Flags]
    public enum OperationCode : byte { EndGame = 1, GetGameInfo = 2, CreateGame = 4, GetGames = 8, NextTurn = 16, SaveProfile = 32 }

    public enum ReturnCode : short { Ok, Error }

    public static class ParameterCode
    {
        public const byte GameId = 1, Scenario = 2, Faction = 3, OtherFaction = 4, Turn = 5, Turns = 6, Grades = 7,
            Actions = 8, Grade = 9, EndGame = 10, Games = 11, Profile = 12;
    }

    public enum StatusCode { Connect, ExceptionOnConnect }

    public interface IPhotonPeerListener
    {
        void OnOperationResponse(OperationResponse operationResponse);
        void OnStatusChanged(StatusCode statusCode);
    }

    public class PhotonPeer
    {
        readonly IPhotonPeerListener m_listener;
        readonly Queue<Action> m_incoming = new Queue<Action>();
        string m_folder;

        public PhotonPeer(IPhotonPeerListener listener) => m_listener = listener;

        public bool Connect(string serverAddress, string applicationName)
        {
            var status = StatusCode.ExceptionOnConnect;
            try
            {
                if (Path.IsPathRooted(serverAddress)) { Directory.CreateDirectory(serverAddress); m_folder = serverAddress; status = StatusCode.Connect; }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            m_incoming.Enqueue(() => m_listener.OnStatusChanged(status));
            return true;
        }

        public bool OpCustom(byte operationCode, Dictionary<byte, object> parameters, bool sendReliable)
        {
            if (m_folder == null) return false;
            var response = Answer((OperationCode)operationCode, parameters);
            m_incoming.Enqueue(() => m_listener.OnOperationResponse(response));
            return true;
        }

        public void Service()
        {
            while (m_incoming.Count > 0) m_incoming.Dequeue()();
        }

        // The server's side: the file is read and written whole, locked while the operation runs.
        OperationResponse Answer(OperationCode op, Dictionary<byte, object> p)
        {
            var answer = op != OperationCode.NextTurn ? op : (bool)p[ParameterCode.EndGame] ? OperationCode.EndGame : OperationCode.GetGameInfo;
            var r = new OperationResponse { OperationCode = (byte)answer, ReturnCode = (short)ReturnCode.Error };
            if (op == OperationCode.SaveProfile)
            {
                File.WriteAllText(Path.Combine(m_folder, "Profile.txt"), (string)p[ParameterCode.Profile]);
                r.ReturnCode = (short)ReturnCode.Ok;
                return r;
            }
            using var stream = Open(Path.Combine(m_folder, "Games.txt"));
            var lines = new StreamReader(stream).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(';', 4)).ToList();
            var games = lines.Where(l => l[0] == "GAME").Select(l => string.Join(";", l).Split(';')).ToList();
            var game = p.TryGetValue(ParameterCode.GameId, out var id) ? games.FirstOrDefault(g => g[1] == id.ToString() && g[6] == "Open") : null;
            switch (op)
            {
                case OperationCode.CreateGame:
                    game = new[] { "GAME", (games.Count + 1).ToString(), (string)p[ParameterCode.Scenario], (string)p[ParameterCode.Faction], (string)p[ParameterCode.OtherFaction], (string)p[ParameterCode.Turn], "Open" };
                    games.Add(game);
                    r.Parameters[ParameterCode.GameId] = games.Count;
                    break;
                case OperationCode.GetGames:
                    r.Parameters[ParameterCode.Games] = games.Select(g => string.Join(";", g.Skip(1))).ToArray();
                    break;
                case OperationCode.GetGameInfo when game != null:
                    break;
                case OperationCode.NextTurn when game != null:
                    lines.Add(new[] { "TURN", game[1], p[ParameterCode.Grade].ToString(), (string)p[ParameterCode.Actions] });
                    game[5] = (string)p[ParameterCode.Turn];
                    if (answer == OperationCode.EndGame) game[6] = "Closed";
                    break;
                case OperationCode.EndGame when game != null:
                    game[6] = "Closed";
                    break;
                default:
                    return r;
            }
            if (game != null)
            {
                var turns = lines.Where(l => l[0] == "TURN" && l[1] == game[1]).ToList();
                r.Parameters[ParameterCode.GameId] = int.Parse(game[1]);
                r.Parameters[ParameterCode.Scenario] = game[2];
                r.Parameters[ParameterCode.Faction] = game[3];
                r.Parameters[ParameterCode.OtherFaction] = game[4];
                r.Parameters[ParameterCode.Turn] = game[5];
                r.Parameters[ParameterCode.Turns] = turns.Select(t => t[3]).ToArray();
                r.Parameters[ParameterCode.Grades] = turns.Select(t => int.Parse(t[2])).ToArray();
            }
            stream.SetLength(0);
            using (var writer = new StreamWriter(stream))
                foreach (var line in games.Concat(lines.Where(l => l[0] == "TURN"))) writer.Write(string.Join(";", line) + "\n");
            r.ReturnCode = (short)ReturnCode.Ok;
            return r;
        }

        // The other run of the start may hold the file for a moment.
        static FileStream Open(string file)
        {
            for (int i = 0; ; i++)
            {
                try { return new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) when (i < 100) { Thread.Sleep(10); }
            }
        }
    }
}
