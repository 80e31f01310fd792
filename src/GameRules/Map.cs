using System;
using System.Collections.Generic;

namespace GameRules
{
    public enum MapOrientation { Num = 6 }

    public static class MapConstants
    {
        public static float GetAngleFromOrientation(MapOrientation orientation) { throw new NotImplementedException("gap"); }
    }

    public class MapCoordinate
    {
        public int m_x;
        public int m_y;

        public MapCoordinate()
        {
        }

        public MapCoordinate(int x, int y)
        {
            m_x = x;
            m_y = y;
        }

        public void Add(MapCoordinate other) { throw new NotImplementedException("gap"); }
        public void Divide(int divisor) { throw new NotImplementedException("gap"); }
        public string PrintString() { throw new NotImplementedException("gap"); }
        public int DistanceTo(MapCoordinate other) { throw new NotImplementedException("gap"); }

        public static bool operator ==(MapCoordinate a, MapCoordinate b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }
            return a.m_x == b.m_x && a.m_y == b.m_y;
        }

        public static bool operator !=(MapCoordinate a, MapCoordinate b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as MapCoordinate);
        }

        public override int GetHashCode()
        {
            return m_x * 397 ^ m_y;
        }
    }

    public class MapCubeCoordinate
    {
        public MapCubeCoordinate(MapCoordinate coordinate) { throw new NotImplementedException("gap"); }
        public List<List<MapCoordinate>> LineDrawing(MapCubeCoordinate target, bool option) { throw new NotImplementedException("gap"); }
    }
}
