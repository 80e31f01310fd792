using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GameRules;

/// <summary>
/// Saved games. A slot is the file &lt;slot&gt;.sav in the save folder (FilePathing.ApplicationSaveDataPath),
/// ';'-separated lines: SCENARIO;ExcelId. LABEL;turn label;date. STATE;active faction;player faction;turn;
/// impulsion;activation points;random seed;random draws;end turn;blue VP;red VP. UNIT, BOX, LOST and AIR
/// (the unit lists);id;x;y;facing;hits;activated;movement used;starting turn;zones. ATTACKED;grid index.
/// </summary>
public class SaveManager
{
    private const string Extension = ".sav";

    private static SaveManager m_instance = null;

    public static SaveManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new SaveManager();
            }
            return m_instance;
        }
    }

    public void SaveGame(ScenarioLogic scenarioLogic, string slot, int hour, int minute, int day, int month, int year, string turnLabel)
    {
        ScenarioData data = scenarioLogic.ScenarioDatas;
        List<string> lines = new List<string>();
        lines.Add("SCENARIO;" + data.ExcelId);
        lines.Add("LABEL;" + turnLabel + ";" + new DateTime(year, month, day, hour, minute, 0).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
        lines.Add(string.Join(";", new string[] { "STATE", data.ActiveFaction.ToString(), data.PlayerFaction.ToString(), data.CurrentTurn.ToString(), data.CurrentImpulsion.ToString(), data.ActivationPoints.ToString(),
            data.RandomSeed.ToString(), data.RandomDraws.ToString(), data.EndTurn.ToString(), data.Scores[ScenarioConstants.Faction.FACTION_BLUE].TotalVictoryPoint.ToString(), data.Scores[ScenarioConstants.Faction.FACTION_RED].TotalVictoryPoint.ToString() }));
        AddUnits(lines, "UNIT", data.UnitsList);
        AddUnits(lines, "BOX", data.UnitsInReinforcementBox);
        AddUnits(lines, "LOST", data.LostUnits);
        AddUnits(lines, "AIR", data.AirUnitsList);
        foreach (int index in scenarioLogic.HexagonAttacked.Values)
        {
            lines.Add("ATTACKED;" + index);
        }
        Directory.CreateDirectory(FilePathing.ApplicationSaveDataPath);
        File.WriteAllLines(SlotPath(slot), lines.ToArray());
    }

    private static void AddUnits(List<string> lines, string tag, List<UnitData> units)
    {
        foreach (UnitData unit in units)
        {
            string coordinates = unit.Coordinates == null ? ";" : unit.Coordinates.m_x + ";" + unit.Coordinates.m_y;
            lines.Add(string.Join(";", new string[] { tag, unit.ExcelId, coordinates, unit.Orientation.ToString(), unit.Hits.ToString(), unit.m_unitImpulsionData.Activated.ToString(),
                unit.m_unitImpulsionData.MovementUsed.ToString("R", CultureInfo.InvariantCulture), unit.StartingTurn.ToString(), new string(unit.PossibleReinforcementZones.ToArray()) }));
        }
    }

    /// <summary>
    /// The slots saved, by name.
    /// </summary>
    public List<string> GetSlots()
    {
        List<string> slots = new List<string>();
        if (Directory.Exists(FilePathing.ApplicationSaveDataPath))
        {
            foreach (string file in Directory.GetFiles(FilePathing.ApplicationSaveDataPath, "*" + Extension))
            {
                slots.Add(Path.GetFileNameWithoutExtension(file));
            }
        }
        slots.Sort();
        return slots;
    }

    /// <summary>
    /// The slot's scenario, turn label and date.
    /// </summary>
    public string GetSlotLabel(string slot)
    {
        string[] lines = File.ReadAllLines(SlotPath(slot));
        return lines[0].Split(';')[1] + " " + lines[1].Split(';')[1] + " " + lines[1].Split(';')[2];
    }

    /// <summary>
    /// Puts the slot's game into PersistantSceneObjectHandler for continuing it: the scenario, its state
    /// and, apart, the activation points, the attacked hexes and each unit's impulsion data. False, and
    /// nothing changed, when there is no such slot.
    /// </summary>
    public bool LoadGame(string slot)
    {
        if (!File.Exists(SlotPath(slot)))
        {
            return false;
        }
        PersistantSceneObjectHandler handler = PersistantSceneObjectHandler.Instance;
        handler.AttackedHex.Clear();
        handler.ImpulsionData.Clear();
        ScenarioData data = null;
        foreach (string line in File.ReadAllLines(SlotPath(slot)))
        {
            string[] row = line.Split(';');
            switch (row[0])
            {
                case "SCENARIO":
                    data = ScenarioData.Load(row[1]);
                    data.UnitsList.Clear();
                    data.UnitsInReinforcementBox.Clear();
                    data.LostUnits.Clear();
                    data.AirUnitsList.Clear();
                    break;
                case "STATE":
                    data.ActiveFaction = ParseFaction(row[1]);
                    data.PlayerFaction = ParseFaction(row[2]);
                    data.CurrentTurn = int.Parse(row[3]);
                    data.CurrentImpulsion = int.Parse(row[4]);
                    data.ActivationPoints = int.Parse(row[5]);
                    data.RandomSeed = int.Parse(row[6]);
                    data.RandomDraws = int.Parse(row[7]);
                    data.EndTurn = int.Parse(row[8]);
                    data.Scores[ScenarioConstants.Faction.FACTION_BLUE].TotalVictoryPoint = int.Parse(row[9]);
                    data.Scores[ScenarioConstants.Faction.FACTION_RED].TotalVictoryPoint = int.Parse(row[10]);
                    break;
                case "UNIT":
                    UnitData unit = ReadUnit(row);
                    data.UnitsList.Add(unit);
                    handler.ImpulsionData[unit.ExcelId] = unit.m_unitImpulsionData;
                    break;
                case "BOX":
                    data.UnitsInReinforcementBox.Add(ReadUnit(row));
                    break;
                case "LOST":
                    data.LostUnits.Add(ReadUnit(row));
                    break;
                case "AIR":
                    data.AirUnitsList.Add(ReadUnit(row));
                    break;
                case "ATTACKED":
                    handler.AttackedHex.Add(int.Parse(row[1]));
                    break;
            }
        }
        handler.m_scenarioData = data;
        handler.SetScenario(data.ExcelId);
        handler.PlayerFaction = data.PlayerFaction;
        handler.ActivationPoints = data.ActivationPoints;
        handler.MultiplayerGame = false;
        handler.LoadingFromSave = true;
        return true;
    }

    private static UnitData ReadUnit(string[] row)
    {
        UnitData unit = new UnitData();
        unit.ExcelId = row[1];
        unit.Coordinates = row[2] == string.Empty ? null : new MapCoordinate(int.Parse(row[2]), int.Parse(row[3]));
        unit.Orientation = (MapOrientation)Enum.Parse(typeof(MapOrientation), row[4]);
        unit.Hits = int.Parse(row[5]);
        unit.m_unitImpulsionData.Activated = bool.Parse(row[6]);
        unit.m_unitImpulsionData.MovementUsed = float.Parse(row[7], CultureInfo.InvariantCulture);
        unit.StartingTurn = int.Parse(row[8]);
        unit.PossibleReinforcementZones.AddRange(row[9].ToCharArray());
        return unit;
    }

    private static ScenarioConstants.Faction ParseFaction(string name)
    {
        return (ScenarioConstants.Faction)Enum.Parse(typeof(ScenarioConstants.Faction), name);
    }

    private static string SlotPath(string slot)
    {
        return Path.Combine(FilePathing.ApplicationSaveDataPath, slot + Extension);
    }
}
