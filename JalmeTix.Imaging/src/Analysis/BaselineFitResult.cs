/*
 * Returned by GetBaseline; OperateAnalysis stores only Baseline, not MSE.
 */
namespace JalmeTix.Imaging.Analysis
{
    public class BaselineFitResult
    {
        public float[] Baseline { get; set; }
        public float MSE { get; set; }
    }
}
