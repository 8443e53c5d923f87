/*
 * Carries the state of one reading: timing, classifier and point model, selected test, interpreter
 * settings, barcode and result. Its one method, SetIteration, appends a timed entry to the PMF
 * history.
 */
using System.Diagnostics;
using DalvoVio.Imaging.Interfaces;
using JalmeTix.Imaging.Classifier;
using JalmeTix.Imaging.ImageBasics;
using JalmeTix.Imaging.PointModel;

namespace DalvoVio.Imaging.Models
{
    public class ReaderModel
    {
        public TimeStampInfo TimeStampInfo { get; set; }
        public bool PermitReadResult { get; set; }
        public ForestClassifier Classifier { get; set; }
        public Model PointModel { get; set; }
        public EModePMF ModePMF { get; set; }
        public Size SizePMF { get; set; }
        public TestType TestType { get; set; }
        public InterpreterConfiguration InterpreterConfiguration { get; set; }
        public bool BarcodeCaptured { get; set; }
        public byte[] RawBarcode { get; set; }
        public string BarcodeText { get; set; }
        public IReaderResult ReaderResult { get; set; }

        public void SetIteration(EResultPMF resultPMF)
        {
            // Uses the stopwatch's elapsed time, which stays zero until the stopwatch is started,
            // and TimeStampInfo must be non-null. For example, 1.5 s into a run the entry records
            // 00:00:01.5.
            TimeStampInfo.PMFStory.Add(new PMFIteration(resultPMF, TimeStampInfo.Stopwatch.Elapsed));
        }
    }
}
