using System;
using System.Collections.Generic;

namespace GameRules
{
    // Facings of a flat-topped hex, counter-clockwise from north (rows grow southward).
    public enum MapOrientation { North, NorthWest, SouthWest, South, SouthEast, NorthEast, Num }

    public static class MapConstants
    {
        // Y Euler angle in degrees, clockwise from north: NorthWest is 300, NorthEast 60.
        public static float GetAngleFromOrientation(MapOrientation orientation)
        {
            // North (0): 360 % 360 = 0. South (3): 360 - 180 = 180. NorthEast (5): 360 - 300 = 60.
            return (360 - 60 * (int)orientation) % 360;
        }
    }

    // A grid position: column m_x, row m_y; odd columns sit half a hex lower.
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

        /// <summary>
        /// Changes this instance in place. The hash depends on both fields, so never change a
        /// coordinate while it is a dictionary key.
        /// </summary>
        public void Add(MapCoordinate other)
        {
            m_x += other.m_x;
            m_y += other.m_y;
        }

        /// <summary>
        /// Integer division truncates toward zero: (-3,5) / 2 gives (-1,2). A divisor of 0 throws.
        /// </summary>
        public void Divide(int divisor)
        {
            m_x /= divisor;
            m_y /= divisor;
        }

        public string PrintString()
        {
            return "(" + m_x + "," + m_y + ")";
        }

        public int DistanceTo(MapCoordinate other)
        {
            return new MapCubeCoordinate(this).DistanceTo(new MapCubeCoordinate(other));
        }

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
            // Value equality on column and row; null equals only null.
            return a.m_x == b.m_x && a.m_y == b.m_y;
        }

        public static bool operator !=(MapCoordinate a, MapCoordinate b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // An obj that is not a MapCoordinate casts to null and compares unequal.
            return this == (obj as MapCoordinate);
        }

        public override int GetHashCode()
        {
            // * binds tighter than ^, so this is (m_x * 397) ^ m_y. Equal coordinates give equal
            // hashes, as Equals requires.
            return m_x * 397 ^ m_y;
        }
    }

    public class MapCubeCoordinate
    {
        // Cube steps of each MapOrientation, in its order.
        public static readonly int[,] Directions = { { 0, 1, -1 }, { -1, 1, 0 }, { -1, 0, 1 }, { 0, -1, 1 }, { 1, -1, 0 }, { 1, 0, -1 } };

        public int m_x;
        public int m_y;
        public int m_z;

        public MapCubeCoordinate(int x, int y, int z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }

        public MapCubeCoordinate(MapCoordinate coordinate)
        {
            m_x = coordinate.m_x;
            // (col - (col & 1)) is always even, so the division is exact even for negative
            // columns. (3,2) gives x 3, z 2 - 1 = 1, y -4.
            m_z = coordinate.m_y - (coordinate.m_x - (coordinate.m_x & 1)) / 2;
            m_y = -m_x - m_z;
        }

        public MapCoordinate ToMapCoordinate()
        {
            // Inverse of the constructor: cube (3,-4,1) gives row 1 + (3 - 1) / 2 = 2, so (3,2).
            return new MapCoordinate(m_x, m_z + (m_x - (m_x & 1)) / 2);
        }

        public int DistanceTo(MapCubeCoordinate other)
        {
            // Number of hex steps: the largest axis difference. (0,0) to (3,2) is max(3,4,1) = 4.
            return Math.Max(Math.Abs(m_x - other.m_x), Math.Max(Math.Abs(m_y - other.m_y), Math.Abs(m_z - other.m_z)));
        }

        // The facing whose step points most toward the target.
        public MapOrientation OrientationTo(MapCubeCoordinate target)
        {
            int best = 0;
            int bestDot = int.MinValue;
            for (int i = 0; i < (int)MapOrientation.Num; i++)
            {
                int dot = (target.m_x - m_x) * Directions[i, 0] + (target.m_y - m_y) * Directions[i, 1] + (target.m_z - m_z) * Directions[i, 2];
                // Strict >, so on a tie the facing earlier in MapOrientation wins.
                if (dot > bestDot)
                {
                    bestDot = dot;
                    best = i;
                }
            }
            return (MapOrientation)best;
        }

        // One inner list per step from here to the target; a step where the line runs along an
        // edge holds the two hexes beside it. includeEnds false keeps only the steps in between.
        public List<List<MapCoordinate>> LineDrawing(MapCubeCoordinate target, bool includeEnds)
        {
            List<List<MapCoordinate>> steps = new List<List<MapCoordinate>>();
            // With count 0, includeEnds gives one step holding this hex; without it, the range
            // 1..-1 is empty. Count 1 without ends is empty as well.
            int count = DistanceTo(target);
            for (int i = includeEnds ? 0 : 1; i <= (includeEnds ? count : count - 1); i++)
            {
                // Avoids 0.0 / 0, which would give NaN.
                double t = count == 0 ? 0.0 : (double)i / count;
                List<MapCoordinate> step = new List<MapCoordinate>();
                // Each step is sampled twice, nudged opposite ways. Off an edge, both round to one
                // hex, kept once. On an edge, they land on either side.
                foreach (double nudge in new double[] { 1e-6, -1e-6 })
                {
                    // The nudges (1, 2, -3) times epsilon sum to zero, so x + y + z stays 0 while
                    // rounding ties are broken.
                    MapCoordinate c = Round(m_x + (target.m_x - m_x) * t + nudge, m_y + (target.m_y - m_y) * t + 2 * nudge, m_z + (target.m_z - m_z) * t - 3 * nudge).ToMapCoordinate();
                    if (!step.Contains(c))
                    {
                        step.Add(c);
                    }
                }
                steps.Add(step);
            }
            return steps;
        }

        /// <summary>
        /// Rounds each axis, then recomputes the one that moved most so that x + y + z = 0. (0.4,
        /// 0.4, -0.8) rounds to (0,0,-1). x and y moved 0.4 each, and on their tie y is recomputed,
        /// giving (0,1,-1).
        /// </summary>
        private static MapCubeCoordinate Round(double x, double y, double z)
        {
            int rx = (int)Math.Round(x);
            int ry = (int)Math.Round(y);
            int rz = (int)Math.Round(z);
            double dx = Math.Abs(rx - x);
            double dy = Math.Abs(ry - y);
            double dz = Math.Abs(rz - z);
            if (dx > dy && dx > dz)
            {
                rx = -ry - rz;
            }
            else if (dy > dz)
            {
                ry = -rx - rz;
            }
            else
            {
                rz = -rx - ry;
            }
            return new MapCubeCoordinate(rx, ry, rz);
        }
    }
}
