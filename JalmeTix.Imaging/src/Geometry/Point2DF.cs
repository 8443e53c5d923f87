/*
 * Mutable float 2D point that mirrors the integer point, with an explicit conversion from it,
 * exact float comparison and a bounds test against a SizeF.
 */
using JalmeTix.Imaging.ImageBasics;

namespace JalmeTix.Imaging.Geometry
{
    public class Point2DF
    {
        public float X { get; set; }
        public float Y { get; set; }

        public Point2DF()
        {
            X = 0;
            Y = 0;
        }

        public Point2DF(float x, float y)
        {
            X = x;
            Y = y;
        }

        //Explicit casting operator from Point2D into Point2DF
        public static explicit operator Point2DF(Point2D p)
        {
            // The int-to-float conversion is exact only up to magnitude 2^24. A null p throws
            // NullReferenceException.
            return new Point2DF(p.X, p.Y);
        }

        public void Set(float x, float y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return "Point2DF[" + X + "," + Y + "]";
        }

        public static bool operator ==(Point2DF inputP1, Point2DF inputP2)
        {
            // Neither operand is null-checked, so any comparison with null, even p == null, throws
            // NullReferenceException. A NaN coordinate makes == false and != true.
            if (inputP1.X != inputP2.X || inputP1.Y != inputP2.Y)
            {
                return false;
            }

            return true;
        }

        public static bool operator !=(Point2DF inputP1, Point2DF inputP2)
        {
            if (inputP1.X == inputP2.X && inputP1.Y == inputP2.Y)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Identity-based, so equal coordinates do not imply Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool IsPointInImage(SizeF inputSize)
        {
            return (X >= 0.0f) && (X < inputSize.Width) && (Y >= 0.0f) && (Y < inputSize.Height);
        }
    }
}
