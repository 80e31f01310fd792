using System;
using System.Collections.Generic;

namespace GameRules
{
    /// <summary>
    /// A scenario: its definition and its whole state (units, turn, impulsion, factions, scores,
    /// random). Load reads the text asset &lt;battle&gt;/&lt;ExcelId&gt;, rows of ';':
    /// BASE;ExcelId — read that scenario first; later rows add to it or replace its values.
    /// TURNS;start;end;impulsions per turn. FIRST;faction playing the odd impulsions.
    /// ACTIVATION;points per impulsion. SEED;random seed. DETECTION;StackVisibility of a stack
    /// seen entering enemy ground. CORNERS;x;y;x;y (the scenario's area).
    /// LIMITS;faction;stack weight;special units. REPLENISHMENT;faction;Auto|Manual.
    /// UNIT;id;x;y;MapOrientation. AIR;id;x;y. BOX;id;starting turn;zone letters.
    /// ZONE;faction;name;x;y;x;y... OBJECTIVE;x;y;VP blue end;blue per turn;red end;red per turn.
    /// IMMEDIATE;faction;x;y.
    /// </summary>
    public class ScenarioData
    {
        public ScenarioConstants.Faction ActiveFaction { get; set; }
        public ScenarioConstants.Faction PlayerFaction { get; set; }
        public int CurrentImpulsion { get; set; }
        public int CurrentTurn { get; set; }
        public Dictionary<ScenarioConstants.Faction, ScenarioScore> Scores { get; set; }
        public List<UnitData> UnitsInReinforcementBox { get; set; }
        public List<UnitData> UnitsList { get; set; }
        public List<UnitData> LostUnits { get; set; }
        public List<UnitData> AirUnitsList;
        public string ExcelId { get; set; }
        public int ActivationPoints;
        public int RandomSeed;
        public int RandomDraws;

        public int StartTurn;
        public int EndTurn;
        public int ImpulsionsPerTurn;
        public int ActivationPointsPerImpulsion;
        public ScenarioConstants.Faction FirstFaction;
        public StackVisibility Detection;
        public MapCoordinate UpCorner;
        public MapCoordinate DownCorner;
        /// <summary>
        /// Per faction: [0] is the stack weight limit, [1] the special unit limit.
        /// </summary>
        public Dictionary<ScenarioConstants.Faction, int[]> StackLimits = new Dictionary<ScenarioConstants.Faction, int[]>();
        public Dictionary<ScenarioConstants.Faction, ScenarioConstants.ReplenishmentMode> ReplenishmentModes = new Dictionary<ScenarioConstants.Faction, ScenarioConstants.ReplenishmentMode>();
        public List<OccupationObjective> OccupationObjectives = new List<OccupationObjective>();
        public List<MapCoordinate> ImmediateObjectiveBlue = new List<MapCoordinate>();
        public List<MapCoordinate> ImmediateObjectiveRed = new List<MapCoordinate>();
        public List<ReinforcementZone> ReinforcementZones = new List<ReinforcementZone>();

        public ScenarioData()
        {
            Scores = new Dictionary<ScenarioConstants.Faction, ScenarioScore>();
            Scores[ScenarioConstants.Faction.FACTION_BLUE] = new ScenarioScore();
            Scores[ScenarioConstants.Faction.FACTION_RED] = new ScenarioScore();
            UnitsInReinforcementBox = new List<UnitData>();
            UnitsList = new List<UnitData>();
            LostUnits = new List<UnitData>();
            AirUnitsList = new List<UnitData>();
        }

        // A copy whose state can change without touching this one; the definition is shared.
        public ScenarioData(ScenarioData other)
        {
            ActiveFaction = other.ActiveFaction;
            PlayerFaction = other.PlayerFaction;
            CurrentImpulsion = other.CurrentImpulsion;
            CurrentTurn = other.CurrentTurn;
            Scores = new Dictionary<ScenarioConstants.Faction, ScenarioScore>();
            // Only the victory point total is carried over, into new objects, so each copy keeps
            // its own score.
            foreach (KeyValuePair<ScenarioConstants.Faction, ScenarioScore> score in other.Scores)
            {
                Scores[score.Key] = new ScenarioScore();
                Scores[score.Key].TotalVictoryPoint = score.Value.TotalVictoryPoint;
            }
            // New lists of new UnitData objects made by UnitData's copy constructor; adding or
            // removing units here leaves other's lists as they are.
            UnitsInReinforcementBox = Copy(other.UnitsInReinforcementBox);
            UnitsList = Copy(other.UnitsList);
            LostUnits = Copy(other.LostUnits);
            AirUnitsList = Copy(other.AirUnitsList);
            ExcelId = other.ExcelId;
            ActivationPoints = other.ActivationPoints;
            RandomSeed = other.RandomSeed;
            RandomDraws = other.RandomDraws;
            StartTurn = other.StartTurn;
            EndTurn = other.EndTurn;
            ImpulsionsPerTurn = other.ImpulsionsPerTurn;
            ActivationPointsPerImpulsion = other.ActivationPointsPerImpulsion;
            FirstFaction = other.FirstFaction;
            Detection = other.Detection;
            // The corners are shared references too, so Add or Divide on them changes both
            // instances.
            UpCorner = other.UpCorner;
            DownCorner = other.DownCorner;
            StackLimits = other.StackLimits;
            ReplenishmentModes = other.ReplenishmentModes;
            OccupationObjectives = other.OccupationObjectives;
            ImmediateObjectiveBlue = other.ImmediateObjectiveBlue;
            ImmediateObjectiveRed = other.ImmediateObjectiveRed;
            ReinforcementZones = other.ReinforcementZones;
        }

        private static List<UnitData> Copy(List<UnitData> units)
        {
            // A null list throws here. The default constructor always sets all four lists.
            return units.ConvertAll(delegate(UnitData unit) { return new UnitData(unit); });
        }

        // The battle's name: the first five characters of the ExcelId ("WB002S01" -> "WB002").
        public string BattleName
        {
            // An ExcelId shorter than five characters throws ArgumentOutOfRangeException.
            get { return ExcelId.Substring(0, 5); }
        }

        /// <summary>
        /// The scenario at its start: the first turn's first impulsion, played by FIRST.
        /// excelId is the battle and the catalogue's scenario code, e.g. "WB002" + "S01".
        /// </summary>
        public static ScenarioData Load(string excelId)
        {
            ScenarioData data = new ScenarioData();
            data.Read(excelId);
            // Read never sets ExcelId. It stays the requested id, even when BASE rows pulled in
            // other files.
            data.ExcelId = excelId;
            // These start values come from the definition, so they must follow Read.
            data.CurrentTurn = data.StartTurn;
            data.CurrentImpulsion = 1;
            data.ActiveFaction = data.FirstFaction;
            data.ActivationPoints = data.ActivationPointsPerImpulsion;
            return data;
        }

        private void Read(string excelId)
        {
            // The first five characters name the battle folder: "WB002S01" becomes
            // "WB002/WB002S01".
            string path = excelId.Substring(0, 5) + "/" + excelId;
            foreach (string line in ResourceManager.Instance.LoadText(path).Split('\n'))
            {
                // Blank lines and unknown tags match no case and are skipped.
                string[] row = line.Trim().Split(';');
                switch (row[0])
                {
                    case "BASE":
                        // The base is read in place at this row. Single values set earlier are
                        // overwritten by the base, and later rows override it. List rows add to
                        // the base's lists. A BASE cycle recurses without end.
                        Read(row[1]);
                        break;
                    case "TURNS":
                        StartTurn = int.Parse(row[1]);
                        EndTurn = int.Parse(row[2]);
                        ImpulsionsPerTurn = int.Parse(row[3]);
                        break;
                    case "FIRST":
                        FirstFaction = ParseFaction(row[1]);
                        break;
                    case "ACTIVATION":
                        ActivationPointsPerImpulsion = int.Parse(row[1]);
                        break;
                    case "SEED":
                        RandomSeed = int.Parse(row[1]);
                        break;
                    case "DETECTION":
                        // Enum.Parse is case-sensitive and also accepts a numeric string.
                        Detection = (StackVisibility)Enum.Parse(typeof(StackVisibility), row[1]);
                        break;
                    case "CORNERS":
                        UpCorner = Coordinate(row, 1);
                        DownCorner = Coordinate(row, 3);
                        break;
                    case "LIMITS":
                        // A later LIMITS or REPLENISHMENT for the same faction replaces the
                        // earlier one.
                        StackLimits[ParseFaction(row[1])] = new int[] { int.Parse(row[2]), int.Parse(row[3]) };
                        break;
                    case "REPLENISHMENT":
                        ReplenishmentModes[ParseFaction(row[1])] = (ScenarioConstants.ReplenishmentMode)Enum.Parse(typeof(ScenarioConstants.ReplenishmentMode), row[2]);
                        break;
                    case "UNIT":
                    case "AIR":
                        UnitData unit = new UnitData();
                        unit.ExcelId = row[1];
                        // AIR rows have no facing field; UNIT rows must have row[4].
                        unit.Coordinates = Coordinate(row, 2);
                        if (row[0] == "AIR")
                        {
                            AirUnitsList.Add(unit);
                        }
                        else
                        {
                            // The facing is given by name, e.g. "NorthEast"; a number such as "2"
                            // is accepted too.
                            unit.Orientation = (MapOrientation)Enum.Parse(typeof(MapOrientation), row[4]);
                            UnitsList.Add(unit);
                        }
                        break;
                    case "BOX":
                        UnitData boxed = new UnitData();
                        boxed.ExcelId = row[1];
                        boxed.StartingTurn = int.Parse(row[2]);
                        // Each character is one zone letter: "AB" allows zones A and B.
                        boxed.PossibleReinforcementZones.AddRange(row[3].ToCharArray());
                        UnitsInReinforcementBox.Add(boxed);
                        break;
                    case "ZONE":
                        ReinforcementZone zone = new ReinforcementZone();
                        zone.Faction = ParseFaction(row[1]);
                        zone.Name = row[2];
                        // Holds coordinates only; every HexagonLogic value starts null.
                        // MapCoordinate's value equality makes a repeated pair one key.
                        zone.CoordinatesList = new Dictionary<MapCoordinate, HexagonLogic>();
                        // Reads x;y pairs from row[3] on; an odd trailing field is ignored.
                        for (int i = 3; i + 1 < row.Length; i += 2)
                        {
                            zone.CoordinatesList[Coordinate(row, i)] = null;
                        }
                        ReinforcementZones.Add(zone);
                        break;
                    case "OBJECTIVE":
                        OccupationObjective objective = new OccupationObjective();
                        // row[1] and row[2] are x and y, so the points start at row[3].
                        objective.coordinate = Coordinate(row, 1);
                        objective.VPBlueEndPoints = int.Parse(row[3]);
                        objective.VPBluePerTurn = int.Parse(row[4]);
                        objective.VPRedEndPoints = int.Parse(row[5]);
                        objective.VPRedPerTurn = int.Parse(row[6]);
                        OccupationObjectives.Add(objective);
                        break;
                    case "IMMEDIATE":
                        (ParseFaction(row[1]) == ScenarioConstants.Faction.FACTION_RED ? ImmediateObjectiveRed : ImmediateObjectiveBlue).Add(Coordinate(row, 2));
                        break;
                }
            }
        }

        private static ScenarioConstants.Faction ParseFaction(string name)
        {
            return (ScenarioConstants.Faction)Enum.Parse(typeof(ScenarioConstants.Faction), name);
        }

        private static MapCoordinate Coordinate(string[] row, int index)
        {
            // row[index] is x and row[index + 1] is y. A missing field throws
            // IndexOutOfRangeException.
            return new MapCoordinate(int.Parse(row[index]), int.Parse(row[index + 1]));
        }
    }

    public class ScenarioScore
    {
        public int TotalVictoryPoint;
    }

    // What the turn-beginning panel shows: the units lost in the current impulsion and the
    // faction's reinforcements arriving this turn.
    public class TBPInfos
    {
        public List<UnitData> LostedUnits { get; set; }
        public List<UnitData> Reinforcements { get; set; }

        public TBPInfos()
        {
            LostedUnits = new List<UnitData>();
            Reinforcements = new List<UnitData>();
        }
    }
}
