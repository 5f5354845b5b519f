using System;
using TaleWorlds.Library;

namespace gunmod
{
    /// <summary>
    /// A 2D vector in double precision, used to turn directions.
    /// </summary>
    struct Vector2
    {
        public double X;
        public double Y;
        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    static class vechelper
    {
        public static Vector2 dv2(Vec2 v)
        {
            return new Vector2(v.x, v.y);
        }
        /// <summary>
        /// Turns v by the given degrees, counter-clockwise for a positive angle: (1,0) turned by
        /// -90 gives (0,-1).
        /// </summary>
        public static Vector2 row(Vector2 v, double degrees)
        {
            double r = degrees * Math.PI / 180;
            return new Vector2(v.X * Math.Cos(r) - v.Y * Math.Sin(r), v.X * Math.Sin(r) + v.Y * Math.Cos(r));
        }
    }
}
