using System;

namespace NAudio.Wave
{
    /// <summary>A position or direction in the speaker room's plane, in layout pixels.</summary>
    [Serializable]
    public class Vector2D
    {
        private readonly double x;
        private readonly double y;

        public Vector2D(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double X
        {
            get { return x; }
        }

        public double Y
        {
            get { return y; }
        }

        public double Length()
        {
            return Math.Sqrt(x * x + y * y);
        }

        /// <summary>The unit vector; a zero vector gives NaN components.</summary>
        public Vector2D Normalize()
        {
            double length = Length();
            return new Vector2D(x / length, y / length);
        }

        /// <summary>The angle from reference to v, counter-clockwise, in radians from 0 to 2π.</summary>
        public static double GetAngle(Vector2D v, Vector2D reference)
        {
            double angle = Math.Atan2(reference.x * v.y - reference.y * v.x, reference.x * v.x + reference.y * v.y);
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        public static Vector2D operator +(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.x + b.x, a.y + b.y);
        }

        public static Vector2D operator -(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.x - b.x, a.y - b.y);
        }

        public static Vector2D operator *(Vector2D v, double s)
        {
            return new Vector2D(v.x * s, v.y * s);
        }

        public static Vector2D operator /(Vector2D v, double s)
        {
            return new Vector2D(v.x / s, v.y / s);
        }
    }
}
