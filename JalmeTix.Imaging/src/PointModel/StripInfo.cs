/*
 * Describes one strip from a point model file: corner coordinates, baseline, control and test
 * profile regions, sample grid size and control correction settings.
 */
using System.Collections.Generic;

namespace JalmeTix.Imaging.PointModel
{
    /// <summary>
    /// Describe the strip pattern
    /// </summary>
    public class StripInfo
    {
        public string Name;
        public List<float[]> StripCorners;
        public List<int[]> BaselineProfileRegion;
        public List<int[]> ControlProfileRegion;
        public List<int[]> TestProfileRegion;
        public int SamplesRows;
        public int SamplesCols;
        public ControlCorrectionParameters ControlCorrectionParams;

        /// <summary>
        /// Pre-creating the lists and parameters means JSON lacking those keys leaves empty lists
        /// and sentinel settings instead of null.
        /// </summary>
        public StripInfo()
        {
            BaselineProfileRegion = new List<int[]>();
            ControlProfileRegion = new List<int[]>();
            TestProfileRegion = new List<int[]>();
            StripCorners = new List<float[]>();
            ControlCorrectionParams = new ControlCorrectionParameters();
        }
    }
}
