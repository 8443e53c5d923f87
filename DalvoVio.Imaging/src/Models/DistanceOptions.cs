/*
 * Carries integer lower and upper bounds with a top and a bottom Point. An unset point defaults to
 * (0, 0) because Point is a struct.
 */
namespace DalvoVio.Imaging.Models
{
    public class DistanceOptions
    {
        public int LowerBound { get; set; }
        public int UpperBound { get; set; }
        public Point TopPoint { get; set; }
        public Point BottomPoint { get; set; }
    }
}
