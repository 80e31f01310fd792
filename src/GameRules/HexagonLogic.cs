using System;
using System.Collections.Generic;

namespace GameRules
{
    // A faction's zone of control on a hex: NONE, or exerted by enemy stacks that the faction
    // does not know of (HIDDEN) or by at least one it knows of (VISIBLE).
    public enum ZocType { NONE, HIDDEN, VISIBLE }

    // A terrain kind of the battle's map. MoveCost 0: only naval units enter (water).
    public class TerrainType
    {
        public char Id;
        public string Name;
        public float MoveCost;
        public int Defence;

        public bool IsWater
        {
            // An exact compare is enough: a cost parsed from "0" or "0.0" is exactly zero.
            get { return MoveCost == 0f; }
        }
    }

    public class HexagonLogic
    {
        public MapCoordinate m_gridCoordinates;
        public int m_elevation;
        public TerrainType Terrain;
        public bool Road;
        // The faction whose supply point this hex is, or null.
        public ScenarioConstants.Faction? SupplyPoint;
        /// <summary>
        /// Filled by LogicMap with on-map hexes only, so edge hexes have fewer than six. The order
        /// follows MapOrientation with the gaps skipped, so a list index is not a facing.
        /// </summary>
        public List<HexagonLogic> Neighbours = new List<HexagonLogic>();
        public ZocType zocTypeRed;
        public ZocType zocTypeBlue;
        public StackLogic StackLogic { get; set; }

        /// <summary>
        /// Any faction other than FACTION_RED reads and writes the blue field.
        /// </summary>
        public ZocType GetZocType(ScenarioConstants.Faction faction)
        {
            return faction == ScenarioConstants.Faction.FACTION_RED ? zocTypeRed : zocTypeBlue;
        }

        public void SetZocType(ScenarioConstants.Faction faction, ZocType zoc)
        {
            if (faction == ScenarioConstants.Faction.FACTION_RED)
            {
                zocTypeRed = zoc;
            }
            else
            {
                zocTypeBlue = zoc;
            }
        }

        /// <summary>
        /// When target is this hex, every facing scores zero and North is returned.
        /// </summary>
        public MapOrientation GetOrientationByHexagonFacing(MapCoordinate target)
        {
            return new MapCubeCoordinate(m_gridCoordinates).OrientationTo(new MapCubeCoordinate(target));
        }

        public bool IsHexagonVisibleZoc(ScenarioConstants.Faction faction)
        {
            return GetZocType(faction) == ZocType.VISIBLE;
        }
    }

    /// <summary>
    /// The battle's hexes, read from the text asset &lt;battle&gt;/&lt;battle&gt;_Map, rows of ';':
    /// TERRAIN;id;name;move cost;defence — one terrain kind (cost 0 = water).
    /// ROW;cell;cell;... — one map row, north first; a cell is the terrain id, the elevation
    /// digit and 'r' for a road, e.g. "H2" or "C0r".
    /// SUPPLY;x;y;faction — a supply point.
    /// </summary>
    public class LogicMap
    {
        public int m_mapWidth;
        public int m_mapHeight;
        public Dictionary<char, TerrainType> Terrains = new Dictionary<char, TerrainType>();
        private HexagonLogic[,] m_hexagons;

        public LogicMap(string battleName)
        {
            List<string[]> rows = new List<string[]>();
            List<string[]> supplies = new List<string[]>();
            // Lines are split on '\n' only; Trim drops a trailing '\r'. Blank lines and unknown
            // tags are ignored.
            foreach (string line in ResourceManager.Instance.LoadText(battleName + "/" + battleName + "_Map").Split('\n'))
            {
                string[] row = line.Trim().Split(';');
                if (row[0] == "TERRAIN")
                {
                    TerrainType terrain = new TerrainType();
                    // Only the id's first character counts. A later TERRAIN with the same id
                    // replaces the earlier one.
                    terrain.Id = row[1][0];
                    terrain.Name = row[2];
                    // Invariant culture, so "1.5" parses the same under any locale.
                    terrain.MoveCost = float.Parse(row[3], System.Globalization.CultureInfo.InvariantCulture);
                    terrain.Defence = int.Parse(row[4]);
                    Terrains[terrain.Id] = terrain;
                }
                else if (row[0] == "ROW")
                {
                    rows.Add(row);
                }
                else if (row[0] == "SUPPLY")
                {
                    supplies.Add(row);
                }
            }
            m_mapHeight = rows.Count;
            // Width comes from the first ROW's cell count. With no ROW this throws. A shorter
            // later row throws when indexed, and extra cells are ignored.
            m_mapWidth = rows[0].Length - 1;
            // Indexed [column, row].
            m_hexagons = new HexagonLogic[m_mapWidth, m_mapHeight];
            for (int y = 0; y < m_mapHeight; y++)
            {
                for (int x = 0; x < m_mapWidth; x++)
                {
                    string cell = rows[y][x + 1];
                    HexagonLogic hex = new HexagonLogic();
                    hex.m_gridCoordinates = new MapCoordinate(x, y);
                    // All lines are read before this point, so TERRAIN may follow ROW. An
                    // undeclared id throws KeyNotFoundException.
                    hex.Terrain = Terrains[cell[0]];
                    // One digit: '0'..'9' give 0..9. A cell needs at least two characters.
                    hex.m_elevation = cell[1] - '0';
                    // A road only when 'r' is the last character, e.g. "C0r".
                    hex.Road = cell.EndsWith("r");
                    m_hexagons[x, y] = hex;
                }
            }
            // Neighbours are linked only after every hex exists.
            foreach (HexagonLogic hex in m_hexagons)
            {
                MapCubeCoordinate cube = new MapCubeCoordinate(hex.m_gridCoordinates);
                for (int i = 0; i < (int)MapOrientation.Num; i++)
                {
                    // Steps in cube space and converts back, so odd-column offsets come out right.
                    // Off-map results are null and skipped.
                    HexagonLogic neighbour = GetHexagonByGridCoord(new MapCubeCoordinate(cube.m_x + MapCubeCoordinate.Directions[i, 0], cube.m_y + MapCubeCoordinate.Directions[i, 1], cube.m_z + MapCubeCoordinate.Directions[i, 2]).ToMapCoordinate());
                    if (neighbour != null)
                    {
                        hex.Neighbours.Add(neighbour);
                    }
                }
            }
            foreach (string[] supply in supplies)
            {
                // Column, then row. Values outside the map throw IndexOutOfRangeException. A later
                // SUPPLY on the same hex wins.
                m_hexagons[int.Parse(supply[1]), int.Parse(supply[2])].SupplyPoint = (ScenarioConstants.Faction)Enum.Parse(typeof(ScenarioConstants.Faction), supply[3]);
            }
        }

        public IEnumerable<HexagonLogic> Hexagons
        {
            get
            {
                // A two-dimensional array enumerates with its last index fastest: column by
                // column, (0,0), (0,1)..., not in grid-index order.
                foreach (HexagonLogic hex in m_hexagons)
                {
                    yield return hex;
                }
            }
        }

        public HexagonLogic GetHexagonByGridCoord(MapCoordinate coordinate)
        {
            // The == here is MapCoordinate's operator, which handles null without dereferencing
            // it.
            if (coordinate == null || coordinate.m_x < 0 || coordinate.m_y < 0 || coordinate.m_x >= m_mapWidth || coordinate.m_y >= m_mapHeight)
            {
                return null;
            }
            return m_hexagons[coordinate.m_x, coordinate.m_y];
        }

        // Grid index = row * width + column.
        public MapCoordinate GetCoordByGridIndex(int gridIndex)
        {
            // Width 10: index 23 gives column 3, row 2. A width of 0 throws DivideByZeroException.
            return new MapCoordinate(gridIndex % m_mapWidth, gridIndex / m_mapWidth);
        }
    }
}
