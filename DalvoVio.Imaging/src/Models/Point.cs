/*
 * Holds an immutable pair of integer X and Y coordinates; a default Point is (0, 0).
 */
namespace DalvoVio.Imaging.Models
{
    public struct Point
    {
        public Point(int x, int y)
        {
            var xVal = x;
            var yVal = y;
            X = xVal;
            Y = yVal;
        }

        public int X { get; }
        public int Y { get; }
    }
}
