using System;
using UnityEngine;
using GameRules;

public class MapManager
{
    public static float MAP_ELEVATION_HEIGHT;

    public GameObject GetGraphicHexagonByCoord(MapCoordinate coordinate)
    {
        throw new NotImplementedException("gap");
    }

    public Vector3 GetWorldPositionFromGridCoordinates(MapCoordinate coordinate)
    {
        throw new NotImplementedException("gap");
    }
}

public class MapChangeBorderMaterial
{
    public enum Type
    {
        ArrowLine
    }
}
