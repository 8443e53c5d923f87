/*
 * Carries one profile's line metrics from OperateAnalysis: control and test heights, positions and
 * areas, test-to-control ratios, and the profile and baseline; PeakMetric holds one region's
 * result.
 */
using System.Collections.Generic;

using JalmeTix.Imaging.Geometry;
using JalmeTix.Imaging.PointModel;

namespace JalmeTix.Imaging.Analysis
{
    public class AnalyserResult
    {
        public List<float> TLineHeight { get; set; }
        public float CLineHeight { get; set; }
        public List<float> TLineArea { get; set; }
        public float CLineArea { get; set; }
        /// <summary>
        /// Both ratio lists store 0 where the division gives NaN or infinity, e.g. a control area
        /// of 0.
        /// </summary>
        public List<float> TCAreaRatio { get; set; }
        public List<float> TCHeightRatio { get; set; }
        public List<float> TLinePosition { get; set; }
        public float CLinePosition { get; set; }
        public Point2DF[] CtrlLocalMaxima { get; set; }
        public List<Point2DF[]> TestLocalMaxima { get; set; }
        public float[] Baseline { get; set; }
        public float[] Profile { get; set; }
         
    }

    public class PeakMetric
     {
        /// <summary>
        /// X is the index of the deepest dip below the baseline; Y is that depth.
        /// </summary>
        public Point2DF PeakHeight { get; set; }
        public float Area { get; set; }

        public PeakMetric(Point2DF peakHeight, float area)
        {
            PeakHeight = peakHeight;
            Area = area;
        }

    }
}
