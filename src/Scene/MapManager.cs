using System.Collections.Generic;
using UnityEngine;
using GameRules;

/// <summary>
/// The graphic map: one hexagon object per HexagonLogic, holding the Hexagon component, with its
/// graphic object (renderer, and box collider on layer "Hexes") as child. Columns are 1.5 apart and
/// odd columns sit half a hex lower; hexes rest at y = 0 and their height shows the elevation.
/// </summary>
public class MapManager
{
    public static float MAP_ELEVATION_HEIGHT = 0.5f;
    public const float HEX_WIDTH = 1.5f;
    public const float HEX_HEIGHT = 1.732f;

    private LogicMap m_logicMap;
    private Dictionary<MapCoordinate, GameObject> m_graphicHexagons = new Dictionary<MapCoordinate, GameObject>();

    public MapManager(LogicMap logicMap)
    {
        m_logicMap = logicMap;
        for (int x = 0; x < logicMap.m_mapWidth; x++)
        {
            for (int y = 0; y < logicMap.m_mapHeight; y++)
            {
                HexagonLogic logicHexagon = logicMap.GetHexagonByGridCoord(new MapCoordinate(x, y));
                if (logicHexagon != null)
                {
                    CreateHexagon(logicHexagon);
                }
            }
        }
    }

    private void CreateHexagon(HexagonLogic logicHexagon)
    {
        MapCoordinate coordinate = logicHexagon.m_gridCoordinates;
        GameObject hexagonObject = new GameObject("Hex_" + coordinate.m_x + "_" + coordinate.m_y);
        Vector3 position = GetWorldPositionFromGridCoordinates(coordinate);
        hexagonObject.transform.position = new Vector3(position.x, 0f, position.z);

        GameObject graphic = new GameObject(hexagonObject.name);
        graphic.layer = LayerMask.NameToLayer("Hexes");
        graphic.transform.SetParent(hexagonObject.transform, false);
        float height = 0.1f + position.y;
        Vector3 size = new Vector3(HEX_WIDTH, height, HEX_HEIGHT);
        graphic.AddComponent<MeshRenderer>().localBounds = new Bounds(new Vector3(0f, height / 2, 0f), size);
        BoxCollider box = graphic.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, height / 2, 0f);
        box.size = size;

        Hexagon hexagon = hexagonObject.AddComponent<Hexagon>();
        hexagon.m_logicHexagon = logicHexagon;
        hexagon.GraphicHexagon = graphic;
        m_graphicHexagons[coordinate] = graphic;
    }

    public List<Hexagon> Hexagons
    {
        get
        {
            List<Hexagon> hexagons = new List<Hexagon>();
            foreach (GameObject graphic in m_graphicHexagons.Values)
            {
                hexagons.Add(graphic.transform.parent.GetComponent<Hexagon>());
            }
            return hexagons;
        }
    }

    /// <summary>
    /// Null outside the map.
    /// </summary>
    public GameObject GetGraphicHexagonByCoord(MapCoordinate coordinate)
    {
        GameObject graphic;
        m_graphicHexagons.TryGetValue(coordinate, out graphic);
        return graphic;
    }

    /// <summary>
    /// The centre of the hexagon's top: its elevation times MAP_ELEVATION_HEIGHT high.
    /// </summary>
    public Vector3 GetWorldPositionFromGridCoordinates(MapCoordinate coordinate)
    {
        HexagonLogic logicHexagon = m_logicMap.GetHexagonByGridCoord(coordinate);
        float elevation = logicHexagon == null ? 0f : logicHexagon.m_elevation * MAP_ELEVATION_HEIGHT;
        return new Vector3(coordinate.m_x * HEX_WIDTH, elevation, -(coordinate.m_y + (coordinate.m_x % 2) * 0.5f) * HEX_HEIGHT);
    }
}

public class MapChangeBorderMaterial
{
    public enum Type
    {
        ArrowLine
    }
}
