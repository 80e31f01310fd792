// The start: does Unity's part and no more. Creates the scene's root object, runs frames at 30 per second
// and reads typed commands from stdin.
//   dotnet run --project examples/Play -- hub|portal|battle <scenario> [key=value ...]
// key=value sets a public field or property of PersistantSceneObjectHandler.Instance (as the portal would);
// language=<SystemLanguage> sets the device's language (Application.systemLanguage), e.g. language=French.
// In a battle, game=<id> opens that game of the game server and continue=<slot> that saved game, as the portal
// would; debug turns on WBGameSceneManager's debug modes.
// The player preferences are kept in the device's data folder (here WBGame in the temp folder, beside the saves).
// Commands: click <x> <y> | drag <x1> <y1> <x2> <y2> | pinch <x> <y> <from> <to> | hex <col> <row>
//           | press <control name> | key <name> | wait <seconds> | pause | resume | show | quit
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using UnityEngine;
using Object = UnityEngine.Object;

static class Program
{
    const float Dt = 1 / 30f;
    static readonly Assembly Game = Assembly.Load("Game");
    static readonly Queue<Action> s_frames = new Queue<Action>();
    static bool debug;

    static int Main(string[] args)
    {
        var scenes = Host.SceneRoots.Keys.ToDictionary(k => k.ToLower());
        if (args.Length == 0 || !scenes.ContainsKey(args[0]) || (args[0] == "battle" && args.Length < 2))
        {
            Console.WriteLine("usage: Play hub|portal|battle <scenario> [key=value ...]");
            return 2;
        }
        Host.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "WBGame");
        var options = args.Skip(args[0] == "battle" ? 2 : 1).ToList();
        try
        {
            var language = options.FindLast(o => o.StartsWith("language="));
            if (options.Remove(language))
            {
                Application.systemLanguage = Enum.Parse<SystemLanguage>(language.Substring(9), true);
                Console.WriteLine("option language = " + Application.systemLanguage);
            }
            var game = options.FindLast(o => o.StartsWith("game="));
            var save = options.FindLast(o => o.StartsWith("continue="));
            debug = options.Remove("debug");
            options.Remove(game); options.Remove(save);
            var handler = PersistantSceneObjectHandler.Instance;
            if (args[0] == "battle") { handler.SetScenario(args[1]); GameRules.ScenarioData.Load(args[1]); }
            foreach (var o in options)
            {
                int eq = o.IndexOf('=');
                Set(handler, o.Substring(0, Math.Max(eq, 0)), o.Substring(eq + 1));
            }
            if (save != null && !SaveManager.Instance.LoadGame(save.Substring(9)))
                throw new ArgumentException("no saved game " + save.Substring(9));
            if (game != null) OpenGame(int.Parse(game.Substring(5)));
        }
        catch (Exception e)
        {
            Console.WriteLine("bad option: " + (e.InnerException ?? e).Message);
            return 2;
        }
        Application.LoadLevel(scenes[args[0]]);
        var root = Object.FindObjectOfType(T(Host.SceneRoots[scenes[args[0]]]));
        if (debug) root.GetType().GetField("m_debugMode").SetValue(root, true);

        var lines = new ConcurrentQueue<string>();
        bool closed = false;
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Enqueue(l); closed = true; }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        int tail = 60; // frames still run once stdin is closed and every command is done
        for (long frame = 1; ; frame++)
        {
            try
            {
                if (s_frames.Count == 0 && lines.TryDequeue(out var line) && !Run(line.Trim())) return 0;
                if (s_frames.Count > 0) s_frames.Dequeue()();
                else if (closed && lines.IsEmpty && --tail <= 0) return 0;
            }
            catch (Exception e) { Console.WriteLine("command failed: " + (e is TargetInvocationException t ? t.InnerException : e)); }
            Host.Step(Dt);
            long due = frame * 1000 / 30 - clock.ElapsedMilliseconds;
            if (due > 0) Thread.Sleep((int)due);
        }
    }

    static bool Run(string line)
    {
        var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return true;
        string rest = line.Substring(w[0].Length).Trim();
        switch (w[0])
        {
            case "quit": return false;
            case "click": Click(new Vector2(F(w[1]), F(w[2]))); break;
            case "drag": Drag(new Vector2(F(w[1]), F(w[2])), new Vector2(F(w[3]), F(w[4]))); break;
            case "pinch": Pinch(new Vector2(F(w[1]), F(w[2])), F(w[3]), F(w[4])); break;
            case "hex": Hex(int.Parse(w[1]), int.Parse(w[2])); break;
            case "press": Press(rest); break;
            case "key": Input.SetKeyDown(rest); break;
            case "wait": for (int i = (int)Math.Round(F(w[1]) / Dt); i > 0; i--) s_frames.Enqueue(() => { }); break;
            case "pause": Host.SendApplicationFocus(false); Host.SendApplicationPause(true); break;
            case "resume": Host.SendApplicationPause(false); Host.SendApplicationFocus(true); break;
            case "show": Show(); break;
            default: Console.WriteLine("unknown command: " + w[0]); break;
        }
        return true;
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // Mouse down for two frames at the screen point (the first moves InputManager into its click
    // state, the second counts the press), up the next.
    static void Click(Vector2 p)
    {
        s_frames.Enqueue(() => { Input.mousePosition = p; Input.SetMouseButton(0, true); });
        s_frames.Enqueue(() => { });
        s_frames.Enqueue(() => Input.SetMouseButton(0, false));
    }

    // The left button down at a, moved to b over ten frames, released.
    static void Drag(Vector2 a, Vector2 b)
    {
        for (int i = 0; i <= 10; i++) { var p = Vector2.Lerp(a, b, i / 10f); s_frames.Enqueue(() => { Input.mousePosition = p; Input.SetMouseButton(0, true); }); }
        s_frames.Enqueue(() => Input.SetMouseButton(0, false));
    }

    // Two touches either side of c, their distance going from one value to the other over ten frames, lifted.
    static void Pinch(Vector2 c, float from, float to)
    {
        for (int i = 0; i <= 10; i++)
        {
            var d = new Vector2((from + (to - from) * i / 10f) / 2, 0);
            s_frames.Enqueue(() => Input.SetTouches(new Touch { fingerId = 0, position = c - d }, new Touch { fingerId = 1, position = c + d }));
        }
        s_frames.Enqueue(() => Input.SetTouches());
    }

    static void Hex(int col, int row)
    {
        var scene = Object.FindObjectOfType(typeof(WBGameSceneManager)) as WBGameSceneManager;
        var map = scene ? scene.m_mapManager : null;
        if (map == null) { Console.WriteLine("no map"); return; }
        var coord = new GameRules.MapCoordinate(col, row);
        var hex = map.GetGraphicHexagonByCoord(coord);
        if (!hex) { Console.WriteLine("no hex " + col + "," + row); return; }
        Vector2 p = Camera.main.WorldToScreenPoint(hex.transform.position);
        if (p.x < 0 || p.y < 0 || p.x >= Screen.width || p.y >= Screen.height) { Console.WriteLine(hex.name + " is off the screen at " + p); return; }
        Console.WriteLine("click " + hex.name + " at " + p);
        Click(p);
    }

    static List<DisplayObject> Stages()
    {
        var r = new List<DisplayObject>();
        var gui = Object.FindObjectOfType(typeof(GUIManager)) as GUIManager;
        if (!gui) return r;
        var persistent = gui.m_persistentMovieClipOverlayCameraBehaviour;
        if (persistent) r.Add(persistent.stage);
        var volatileCamera = Get(gui, "m_movieClipOverlayCameraBehaviour") as Object;
        if (volatileCamera) r.Add(gui.GetStage());
        return r;
    }

    static IEnumerable<(DisplayObject o, int depth, bool shown)> Walk(DisplayObject o, int depth, bool shown)
    {
        shown &= o.visible;
        yield return (o, depth, shown);
        if (o is DisplayObjectContainer c)
            for (int i = 0; i < c.numChildren; i++)
                foreach (var x in Walk(c.getChildAt(i), depth + 1, shown)) yield return x;
    }

    // A tap as uniSWF hands it on, the mouse button down at the last mouse point meanwhile: MOUSE_DOWN on the
    // control (bubbling up to its stage), MOUSE_UP on the stage, CLICK on the control, then the release.
    static void Press(string name)
    {
        var found = Stages().SelectMany(s => Walk(s, 0, true).Select(x => (x.o, x.shown, stage: s))).Where(x => x.o.name == name).OrderBy(x => x.shown ? 0 : 1).ToList();
        if (found.Count == 0) { Console.WriteLine("no control " + name); return; }
        if (!found[0].shown) { Console.WriteLine("control " + name + " is hidden"); return; }
        var (control, _, stage) = found[0];
        s_frames.Enqueue(() => { Input.SetMouseButton(0, true); control.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_DOWN)); });
        s_frames.Enqueue(() => stage.dispatchEvent(new MouseEvent(MouseEvent.MOUSE_UP)));
        s_frames.Enqueue(() => control.dispatchEvent(new MouseEvent(MouseEvent.CLICK)));
        s_frames.Enqueue(() => Input.SetMouseButton(0, false));
    }

    static void Show()
    {
        var stages = Stages();
        if (stages.Count == 0) Console.WriteLine("no GUI");
        foreach (var s in stages)
            foreach (var (o, depth, shown) in Walk(s, 0, true))
                Console.WriteLine(new string(' ', 2 * depth) + (o.name ?? "<" + o.GetType().Name + ">") + (o.visible ? "" : " (hidden)")
                    + (o is TextField t ? " \"" + t.text + "\"" : "")
                    + (o is MovieClip m && m.currentLabel != null ? " [" + m.currentLabel + "]" : ""));
        var scene = Object.FindObjectOfType(typeof(WBGameSceneManager)) as WBGameSceneManager;
        if (scene && scene.m_actionManager && Enum.IsDefined(scene.m_actionManager.GetCurrentState())) ShowBattle(scene);
    }

    // The battle, once its states run: state, turn, factions, activation points, the visible stacks,
    // the selection, the hexes by texture and by marker, the camera, the floating texts and the objective panels.
    static void ShowBattle(WBGameSceneManager scene)
    {
        var logic = scene.m_scenarioManager.GetScenarioLogic();
        var data = logic.ScenarioDatas;
        // The state's registered name: the first of the names the files give its value.
        var state = typeof(ActionManager.ActionStates).GetFields(BindingFlags.Public | BindingFlags.Static).First(f => f.GetValue(null).Equals(scene.m_actionManager.GetCurrentState())).Name;
        Console.WriteLine("state: " + state + ", turn " + logic.GetCurrentTurnDisplayed() + "/" + logic.GetScenarioEndTurnDisplayed()
            + ", impulsion " + data.CurrentImpulsion + "/" + logic.GetMaxImpulsion() + ", active " + data.ActiveFaction + ", player " + data.PlayerFaction
            + ", activation points " + logic.ActivationPoints + ", VP " + data.Scores[GameRules.ScenarioConstants.Faction.FACTION_BLUE].TotalVictoryPoint
            + "/" + data.Scores[GameRules.ScenarioConstants.Faction.FACTION_RED].TotalVictoryPoint);
        foreach (var pair in scene.m_scenarioManager.m_unitManager.UnitStacks)
            if (pair.Value.GetComponent<UnitStack>().m_graphicStack.GetComponent<StackGraphic>().m_graphicStackVisible)
                Console.WriteLine("stack " + pair.Key.GetCoordinates().PrintString() + " " + pair.Key.GetStackFaction() + " " + pair.Key.Visibility + ": "
                    + string.Join(" ", pair.Key.Units.Select(u => u.ExcelId + (u.Hits > 0 && pair.Key.Visibility == GameRules.StackVisibility.Visible ? "-" + u.Hits : "") + (u.m_unitImpulsionData.Activated ? "*" : ""))));
        var selected = Get(scene.m_actionManager, "m_currentSelectedStack") as GameObject;
        if (selected)
        {
            var stack = selected.GetComponent<UnitStack>().LogicStack;
            Console.WriteLine("selected stack " + stack.GetCoordinates().PrintString() + ", selected units: " + string.Join(" ", stack.SelectedUnits.Select(u => u.ExcelId)));
        }
        if (scene.m_actionManager.m_movementPathRenderer.m_alphaLineRenderer.m_positions.Count > 0 && (Get(scene.m_actionManager, "hexDisplayPath") ?? Get(scene.m_actionManager, "hexMovementPath")) is List<GameRules.HexagonLogic> path)
            Console.WriteLine("path: " + string.Join(" ", path.Select(h => h.m_gridCoordinates.PrintString())));
        foreach (var group in scene.m_mapManager.Hexagons.GroupBy(h => h.GraphicHexagon.renderer.sharedMaterial.mainTexture == null ? "" : h.GraphicHexagon.renderer.sharedMaterial.mainTexture.name))
            if (group.Key != "" && !group.Key.EndsWith("hexagon_standard"))
                Console.WriteLine("hexes " + group.Key.Substring(group.Key.LastIndexOf('/') + 1) + ": " + string.Join(" ", group.Select(h => h.m_logicHexagon.m_gridCoordinates.PrintString())));
        foreach (var group in scene.m_mapManager.Hexagons.Where(h => h.m_marker != null).GroupBy(h => h.m_marker))
            Console.WriteLine("marked hexes " + group.Key + ": " + string.Join(" ", group.Select(h => h.m_logicHexagon.m_gridCoordinates.PrintString())));
        var camera = scene.m_cameraController;
        Console.WriteLine("camera: " + camera.transform.position + ", zoom " + camera.CurrentProfileLerp.ToString("F2", CultureInfo.InvariantCulture) + ", " + (camera.IsOn2DCamera() ? "2D" : "3D"));
        Console.WriteLine("fogged hexes: " + scene.m_mapManager.Hexagons.Count(h => h.m_fogged));
        foreach (FloatingText text in Object.FindObjectsOfType(typeof(FloatingText)))
            if (!text.IsOver) Console.WriteLine("floating text: " + text.Message.messageFirst + " " + text.Message.messageSecond);
        foreach (Objectives3DGUI panel in Object.FindObjectsOfType(typeof(Objectives3DGUI)))
            if (panel.gameObject.activeInHierarchy) Console.WriteLine("objective panel: " + panel.Text);
    }

    // The game server's answer comes in the frames that follow, once the client is connected.
    static void OpenGame(int id)
    {
        var client = WBPhotonClient.Instance;
        var handler = PersistantSceneObjectHandler.Instance;
        for (int i = 0; i < 5 && !client.IsLogged; i++) Host.Step(Dt);
        client.OpenGame(id);
        for (int i = 0; i < 5 && handler.m_gameIdOnServer != id; i++) Host.Step(Dt);
        if (handler.m_gameIdOnServer != id) throw new ArgumentException("no open game " + id + " on the server");
        Console.WriteLine("game " + id + ": " + handler.ScenarioId + " as " + handler.PlayerFaction + ", turn " + handler.MultiCurrentTurn + " impulsion " + handler.MultiCurrentImpulsion);
    }

    static Type T(string name) => Game.GetTypes().FirstOrDefault(t => t.Name == name) ?? throw new ArgumentException("no type " + name);

    static object Get(object o, string member)
    {
        var type = o.GetType();
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
        for (var t = type; t != null; t = t.BaseType)
        {
            var f = t.GetField(member, all);
            if (f != null) return f.GetValue(o);
            var p = t.GetProperty(member, all);
            if (p != null) return p.GetValue(o);
        }
        throw new ArgumentException("no member " + member + " in " + type.Name);
    }

    static void Set(object o, string member, string value)
    {
        var f = o.GetType().GetField(member);
        var p = f == null ? o.GetType().GetProperty(member) : null;
        var type = f?.FieldType ?? p?.PropertyType ?? throw new ArgumentException("no option " + member);
        object v = type.IsEnum ? Enum.Parse(type, value.Substring(value.LastIndexOf('.') + 1), true)
            : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        if (f != null) f.SetValue(o, v); else p.SetValue(o, v);
        Console.WriteLine("option " + member + " = " + v);
    }
}
