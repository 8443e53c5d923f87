/*
 * Bundles a reader model, an iteration, a strip index and a float profile with a callback whose
 * parameters match those four values in order.
 */
using DalvoVio.Imaging.Models;
using MvvmCross;
using System;

namespace DalvoVio.PMFAnalyser
{
    [Preserve(AllMembers = true)]
    public class LateralFlowAnalysisAction
    {
        public ReaderModel               ReaderModel { get; set; }
        public int                              Iteration   { get; set; }
        public int                              IdxStrip    { get; set; }
        public float[]                          Profile     { get; set; }
        public Action<ReaderModel, int, int, float[]> Action      { get; set; }
    }
}
