/*
 * Implements IReaderResult with plain auto-properties and adds no behaviour. Because it is
 * abstract, it can only be used through a subclass.
 */
using System;
using System.Collections.Generic;
using DalvoVio.Imaging.Interfaces;
using DalvoVio.Imaging.Models;

namespace DalvoVio.Imaging.Models
{
    public abstract class ReaderResult : IReaderResult
    {
        #region Public Properties

        public string TestName { get; set; }
        public DateTime Timestamp { get; set; }
        public TimeStampInfo TimeStampInfo { get; set; }
        public List<Interpretation> Interpretations { get; set; }
        public AnalysisModel AnalysisModel { get; set; }

        #endregion
    }
}
