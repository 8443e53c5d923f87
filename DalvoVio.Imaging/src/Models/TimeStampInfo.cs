/*
 * Collects timing for one reading. The PMF history and the iteration times start as empty lists,
 * so entries can be added at once, and the stopwatch starts stopped. The summary timestamps and
 * the average are kept as strings.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace DalvoVio.Imaging.Models
{
    public class TimeStampInfo
    {
        #region Properties

        public List<PMFIteration> PMFStory { get; set; } = new List<PMFIteration>();

        public List<long> IterationTimes { get; set; } = new List<long>();

        public Stopwatch Stopwatch { get; set; } = new Stopwatch();

        public string FirstOccurenceOfYellowTimeStamp { get; set; }

        public string FirstOccurenceOfGreenTimeStamp { get; set; }

        public string TransitionToResultTimeStamp { get; set; }

        public string AverageIterationTime { get; set; }

        #endregion
    }
}
