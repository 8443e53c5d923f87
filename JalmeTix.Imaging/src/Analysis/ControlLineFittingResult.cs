/*
 * Returned by ControlLineProfileCorrection: the corrected profile and a success flag.
 */
namespace JalmeTix.Imaging.Analysis
{
    public class ControlLineFittingResult
    {
		public float[] FittedProfile { get; set; }
		public bool Success			 { get; set; }
	}
}
