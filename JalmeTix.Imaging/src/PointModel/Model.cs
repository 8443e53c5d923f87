/*
 * Holds what PMFLoader reads from a point model file: version, initial h-factor, control line,
 * point entries, strip and svt strip lists, and digit regions. Every list starts empty so callers
 * can add without null checks.
 */
using System.Collections.Generic;

namespace JalmeTix.Imaging.PointModel
{

    public class Model
    {
        private float _initialHFactor;

        public string Version { get; set; }
        public float InitialHFactor
        {
            get { return _initialHFactor; }
            // Clamps the value: ≤ 0 becomes 1.5 and anything above 5 becomes 5, e.g. 7 → 5, −2 →
            // 1.5, 3 → 3.
            set
            {
                _initialHFactor = value <= 0 ? 1.5f : (value > 5f ? 5f :  value);
            }
        }
        public List<int[]> ControlLine { get; set; }
        public List<PointInfo> PointCollection { get; set; }
        public List<StripInfo> StripInfoCollection { get; set; }
        public List<StripInfo> SvtInfoCollection { get; set; }
        public List<DigitInfo> DigitCollection { get; set; }

        public Model()
        {
            Version = "1.0";
            InitialHFactor = 1.5f;
            ControlLine = new List<int[]>();
            PointCollection = new List<PointInfo>();
            StripInfoCollection = new List<StripInfo>();
            SvtInfoCollection = new List<StripInfo>();
            DigitCollection = new List<DigitInfo>();
        }
    }
}
