/*
 * Carries a strip's control correction settings. Each field starts at a sentinel outside its
 * accepted range, so ValidSetup can tell whether values were supplied afterwards. A
 * default-constructed instance is therefore never valid.
 */
using System;

namespace JalmeTix.Imaging.PointModel
{
    public class ControlCorrectionParameters
    {
        public int Trim;
        public int DivProfile;
        public int StepSearch;
        public int[] SearchLimits;
        public float MinFitPerc;
        public string Method;

        public ControlCorrectionParameters()
        {
            Trim = Int32.MinValue;
            DivProfile = Int32.MinValue;
            StepSearch = Int32.MinValue;
            SearchLimits = new int[2] { Int32.MinValue, Int32.MaxValue };
            MinFitPerc = Single.MinValue;
            Method = null;
        }

        public bool ValidSetup
        {
            get
            {
                // Valid only when Trim ≥ 0, DivProfile and StepSearch ≥ 1, SearchLimits has two
                // entries with a positive upper bound, MinFitPerc ≥ 0 and Method is set;
                // SearchLimits[0] is not checked.
                var trimEmpty = (Trim < 0);
                var divProfileEmpty = (DivProfile < 1);
                var stepSearchEmpty = (StepSearch < 1);
                var limitsCount = (SearchLimits.Length != 2);
                var limitsEmpty = SearchLimits[1] <= 0;
                var fitEmpty = (MinFitPerc < 0);
                var methodEmpty = (Method == null);

                if (trimEmpty || divProfileEmpty || stepSearchEmpty || limitsEmpty || limitsCount || fitEmpty || methodEmpty)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
