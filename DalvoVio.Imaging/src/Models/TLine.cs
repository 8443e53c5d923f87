/*
 * Holds one T line's measurement: a score and a TCRatio, each with its own error value, plus the
 * peak position.
 */
namespace DalvoVio.Imaging.Models
{
    public class TLine
    {
        public double Score { get; set; }
        public double ScoreError { get; set; }
        public double TCRatio { get; set; }
        public double TCRatioError { get; set; }
        public int PeakPosition { get; set; }
    }
}
