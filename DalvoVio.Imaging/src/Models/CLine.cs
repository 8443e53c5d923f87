/*
 * Holds the score and peak position of a strip's C line.
 */
namespace DalvoVio.Imaging.Models
{
    public class CLine
    {
        public double CScore { get; set; }
        public int CPeakPosition { get; set; }
    }
}
