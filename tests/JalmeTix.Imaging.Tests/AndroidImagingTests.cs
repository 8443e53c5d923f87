/*
 * Runs the Android ImageFilters and Analyser on synthetic input and checks values traced by hand
 * from that input: a distance map over a bright rectangle, then a baseline fit and a profile
 * alignment over analytic curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalmeTix.Imaging.Android;
using JalmeTix.Imaging.ImageBasics;
using Xunit;

namespace JalmeTix.Imaging.Tests
{
    /// <summary>
    /// The computations of the bound classes, through the Android filters and analyser that the
    /// fitter and the analysis agent call.
    /// </summary>
    public class AndroidImagingTests
    {
        [Fact]
        public void TheDistanceMapIsZeroOnEdgesAndGrowsByThreeAPixel()
        {
            const int w = 120, h = 90;
            // Luminance is stored row by row, so pixel (col, row) is at row * w + col. The
            // rectangle covers columns 30 to 89 and rows 20 to 69 at 220, on a background of 40.
            var y = new byte[w * h];
            for (var row = 0; row < h; row++)
                for (var col = 0; col < w; col++)
                    y[row * w + col] = (byte)(col >= 30 && col < 90 && row >= 20 && row < 70 ? 220 : 40);
            var filters = new ImageFilters(global::Android.App.Application.Context, w, h);
            var distMap = new int[w * h];
            var gx = new float[w * h];
            var gy = new float[w * h];

            filters.DistanceTransform(new EvrimexImage(y, new ROI(0, 0, w, h), w, h), 20, 40, distMap, gx, gy);

            // Along the middle row the left edge is at column 29 or 30; moving away from it the
            // chamfer distance rises by 3 a pixel.
            var row45 = Enumerable.Range(0, w).Select(c => distMap[45 * w + c]).ToArray();
            // Row 45 crosses the rectangle, so its first zero marks the rectangle's left side.
            var edge = Array.IndexOf(row45, 0);
            Assert.InRange(edge, 29, 30);
            Assert.Equal(new[] { 3, 6, 9 }, new[] { row45[edge - 1], row45[edge - 2], row45[edge - 3] });
            Assert.NotEqual(0, gx[45 * w + edge]);
        }

        [Fact]
        public void TheBaselineFollowsTheFreeRegionsAndAlignmentFindsTheShift()
        {
            var analyser = new Analyser();
            var profile = Enumerable.Range(0, 100).Select(i => (float)(200 + 0.01 * (i - 50) * (i - 50))).ToArray();
            // The dip at index 30 falls outside both listed regions. The baseline there should
            // therefore stay on the parabola: 200 + 0.01 * (30 - 50)^2 = 204.
            profile[30] -= 40;

            var baseline = analyser.GetBaseline(profile, new List<int[]> { new[] { 0, 20 }, new[] { 40, 100 } }, 2);

            Assert.Equal(200 + 0.01 * 400, baseline.Baseline[30], 2);
            Assert.True(baseline.MSE < 1e-3);

            var reference = Enumerable.Range(0, 100).Select(i => (float)(240 - 100 * Math.Exp(-(i - 40) * (i - 40) / 18.0))).ToArray();
            var shifted = Enumerable.Range(0, 100).Select(i => (float)(240 - 100 * Math.Exp(-(i - 43.5) * (i - 43.5) / 18.0))).ToArray();
            var aligned = analyser.AlignProfile(shifted, reference);

            // The reference minimum is at 40 and the shifted one is near 43.5. A minimum at 40
            // after alignment shows that the 3.5 shift was undone.
            Assert.Equal(40, Array.IndexOf(aligned, aligned.Min()));
        }
    }
}
