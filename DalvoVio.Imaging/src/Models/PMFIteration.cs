/*
 * Records one point-model result together with the elapsed time at which it was taken.
 */
using System;

using JalmeTix.Imaging.PointModel;

namespace DalvoVio.Imaging.Models
{
    public struct PMFIteration
    {
        /// <summary>
        /// Both values are set only here, since both properties are get-only.
        /// </summary>
        public PMFIteration(EResultPMF resultPMF, TimeSpan elapsed)
        {
            ResultPMF = resultPMF;
            Elapsed = elapsed;
        }

        public EResultPMF ResultPMF { get; }

        public TimeSpan Elapsed { get; }
    }
}
