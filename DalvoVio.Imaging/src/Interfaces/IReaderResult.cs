/*
 * Defines the result shape shared by readers: test name, time of reading, timing details,
 * interpretations and the underlying analysis, all settable.
 */
using System;
using System.Collections.Generic;
using DalvoVio.Imaging.Models;

namespace DalvoVio.Imaging.Interfaces
{
    public interface IReaderResult
    {
        #region Public Properties

        string TestName { get; set; }
        DateTime Timestamp { get; set; }
        TimeStampInfo TimeStampInfo { get; set; }
        List<Interpretation> Interpretations { get; set; }
        AnalysisModel AnalysisModel { get; set; }

        #endregion
    }
}
