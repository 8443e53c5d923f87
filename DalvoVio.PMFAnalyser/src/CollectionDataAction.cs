/*
 * Bundles a number, an image and a homography matrix with a callback whose parameter types match
 * those three values in the same order.
 */
using MvvmCross;
using JalmeTix.Imaging.Algebra;
using JalmeTix.Imaging.ImageBasics;
using System;

namespace DalvoVio.PMFAnalyser
{
    [Preserve(AllMembers = true)]
    public class CollectionDataAction
    {
        public int                              Number    { get; set; }
        public EvrimexImageBase                 Image     { get; set; }
        public Matrix                           Homography{ get; set; }
        public Action<int, EvrimexImageBase, Matrix> Action    { get; set; }
    }
}
