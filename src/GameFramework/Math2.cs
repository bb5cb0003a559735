/*
 * Geometry helpers: the angle between two vectors, and an integer point-in-triangle test built on
 * edge cross products.
 */
using System;
using Microsoft.Xna.Framework;

namespace GameFramework
{
    public static class Math2
    {
        public struct Triangle
        {
            public Point A;
            public Point B;
            public Point C;

            public Triangle(Point a, Point b, Point c)
            {
                A = a;
                B = b;
                C = c;
            }
        }

        // The angle in radians between two vectors; NaN when one of them is zero.
        public static double AngleOfVectors(Vector2 v1, Vector2 v2)
        {
            // Rounding can push the cosine slightly past ±1, where Acos would return NaN, hence
            // the clamp. The result lies in 0 to π and carries no direction: (1,0) and (0,1) give
            // π/2.
            double cos = ((double)v1.X * v2.X + (double)v1.Y * v2.Y) / ((double)v1.Length() * v2.Length());
            return Math.Acos(Math.Max(-1, Math.Min(1, cos)));
        }

        // A point on an edge counts as inside.
        public static bool IsPointInTriangle(Point p, Triangle t)
        {
            // Each value's sign tells which side of one edge p lies on; p is inside when no two
            // signs disagree, for either winding order of the corners.
            long d1 = Cross(p, t.A, t.B);
            long d2 = Cross(p, t.B, t.C);
            long d3 = Cross(p, t.C, t.A);
            bool hasNegative = d1 < 0 || d2 < 0 || d3 < 0;
            bool hasPositive = d1 > 0 || d2 > 0 || d3 > 0;
            return !(hasNegative && hasPositive);
        }

        private static long Cross(Point p, Point a, Point b)
        {
            // The long casts keep the products of large coordinates from overflowing int.
            return (long)(p.X - b.X) * (a.Y - b.Y) - (long)(a.X - b.X) * (p.Y - b.Y);
        }
    }
}
