/*
 * Describes how results are interpreted. A configuration holds per-strip settings, overall
 * classifications and interpretation names. Each strip holds one line setting per T line, its own
 * classifications and its invalid-test settings. Each line holds a classification mode and
 * threshold arrays.
 */
using System.Collections.Generic;

namespace DalvoVio.Imaging.Models
{
    public class InterpreterConfiguration
    {
        public List<StripInterpretationInfo> Strips { get; set; }
        public List<OutcomeInfo> Classifications { get; set; }
        public List<string> InterpretationNames { get; set; }
    }
    public class StripInterpretationInfo
    {
        // One Interpretation info per T-Line
        public List<LineInterpretationInfo> Lines { get; set; }
        public List<OutcomeInfo> Classifications { get; set; }
        // Invalid test variables
        public string InvalidClassification { get; set; }
        public double InvalidThreshold { get; set; }
        public string InvalidColour { get; set; }
    }
    public class LineInterpretationInfo
    {
        public string ClassificationMode { get; set; }
        /// <summary>
        /// The three threshold arrays exist side by side, and this class does not decide which one
        /// applies.
        /// </summary>
        public double[] Thresholds { get; set; }
        public double[] ThresholdsAndroid { get; set; }
        public double[] ThresholdsIos { get; set; }
    }

    public class OutcomeInfo
    {
        public string Name { get; set; }
        public string Color { get; set; }
    }
}
