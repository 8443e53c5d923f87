// Stand-in for Emgu.CV (not served; its runtime is native and x64-only): the FAST-9 corner detector
// (Rosten & Drummond) on the 16-pixel Bresenham circle of radius 3, with a corner score and 3x3
// non-maximum suppression, in managed code.
using System;
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV.Structure;

namespace Emgu.CV.Features2D
{
    public class FastFeatureDetector
    {
        private static readonly int[] CircleX = { 0, 1, 2, 3, 3, 3, 2, 1, 0, -1, -2, -3, -3, -3, -2, -1 };
        private static readonly int[] CircleY = { -3, -3, -2, -1, 0, 1, 2, 3, 3, 3, 2, 1, 0, -1, -2, -3 };

        private readonly int _threshold;
        private readonly bool _nonmaxSuppression;

        public FastFeatureDetector(int threshold = 10, bool nonmaxSuppression = true)
        {
            _threshold = threshold;
            _nonmaxSuppression = nonmaxSuppression;
        }

        /// <summary>
        /// A pixel p is a corner when 9 contiguous circle pixels are all brighter than p + threshold
        /// or all darker than p - threshold. Response is Rosten's score: the larger of the summed
        /// excess brightness and the summed excess darkness (|I - p| - threshold) over the circle.
        /// </summary>
        public MKeyPoint[] Detect(IInputArray image)
        {
            IGraySource source = image as IGraySource;
            if (source == null)
            {
                throw new NotSupportedException("FastFeatureDetector.Detect takes an Image<TColor, TDepth>");
            }
            int w = source.Width;
            int h = source.Height;
            float[] p = source.GrayPlane();
            float[] score = new float[w * h];
            int[] offset = new int[16];
            for (int k = 0; k < 16; k++)
            {
                offset[k] = CircleY[k] * w + CircleX[k];
            }
            float[] diff = new float[16];
            for (int y = 3; y < h - 3; y++)
            {
                for (int x = 3; x < w - 3; x++)
                {
                    int i = y * w + x;
                    float centre = p[i];
                    // Any 9-pixel arc holds at least two of the four compass pixels.
                    int brighter = 0;
                    int darker = 0;
                    for (int k = 0; k < 16; k += 4)
                    {
                        float v = p[i + offset[k]];
                        brighter += v > centre + _threshold ? 1 : 0;
                        darker += v < centre - _threshold ? 1 : 0;
                    }
                    if (brighter < 2 && darker < 2)
                    {
                        continue;
                    }
                    for (int k = 0; k < 16; k++)
                    {
                        diff[k] = p[i + offset[k]] - centre;
                    }
                    // Segment test: a run of 9 brighter or 9 darker pixels around the (wrapped) circle.
                    int runBright = 0;
                    int runDark = 0;
                    bool corner = false;
                    for (int k = 0; k < 24 && !corner; k++)
                    {
                        runBright = diff[k & 15] > _threshold ? runBright + 1 : 0;
                        runDark = diff[k & 15] < -_threshold ? runDark + 1 : 0;
                        corner = runBright >= 9 || runDark >= 9;
                    }
                    if (!corner)
                    {
                        continue;
                    }
                    float sumBright = 0;
                    float sumDark = 0;
                    for (int k = 0; k < 16; k++)
                    {
                        sumBright += Math.Max(diff[k] - _threshold, 0);
                        sumDark += Math.Max(-diff[k] - _threshold, 0);
                    }
                    score[i] = Math.Max(sumBright, sumDark);
                }
            }
            List<MKeyPoint> points = new List<MKeyPoint>();
            for (int y = 3; y < h - 3; y++)
            {
                for (int x = 3; x < w - 3; x++)
                {
                    int i = y * w + x;
                    float s = score[i];
                    if (s <= 0)
                    {
                        continue;
                    }
                    // Keep the maximum of its 3x3 neighbourhood; of equal scores the first in raster order.
                    if (_nonmaxSuppression
                        && (s <= score[i - 1] || s <= score[i - w - 1] || s <= score[i - w] || s <= score[i - w + 1]
                            || s < score[i + 1] || s < score[i + w - 1] || s < score[i + w] || s < score[i + w + 1]))
                    {
                        continue;
                    }
                    points.Add(new MKeyPoint { Point = new PointF(x, y), Response = s });
                }
            }
            return points.ToArray();
        }
    }
}
