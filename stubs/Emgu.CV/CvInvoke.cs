// Stand-in for Emgu.CV (not served; its runtime is native and x64-only): CvInvoke's pyramidal
// Lucas-Kanade tracker (Bouguet's scheme: Gaussian pyramids, per-point iterative LK with bilinear
// sampling and Scharr gradients) and FindHomography (RANSAC over normalised 4-point DLT fits, then a
// least-squares DLT refit on the inliers), in managed code.
using System;
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        private const double MinEigenvalue = 1e-4;
        private const double RansacConfidence = 0.995;
        private const int RansacMaxIterations = 2000;
        private const int RansacSeed = 20240601;

        private sealed class Plane
        {
            public int W;
            public int H;
            public float[] I;
            public float[] Gx;
            public float[] Gy;
        }

        /// <summary>
        /// Tracks prevFeatures from prevImg into nextImg, coarse to fine over pyramid levels level..0.
        /// status is 0 when the point starts or ends outside the image, its window leaves the image on
        /// the way, or the window has no 2-D texture at full resolution (singular gradient matrix); such
        /// a point keeps its last estimate and error 0. trackError is the mean absolute intensity
        /// difference between the two final windows.
        /// </summary>
        public static void CalcOpticalFlowPyrLK(IInputArray prevImg, IInputArray nextImg, PointF[] prevFeatures, Size winSize, int level, MCvTermCriteria criteria, out PointF[] currFeatures, out byte[] status, out float[] trackError)
        {
            // Only inputs that implement IGraySource are accepted, so a Mat is refused here;
            // Emgu's CvInvoke.CalcOpticalFlowPyrLK takes any input array, Mat included.
            IGraySource prevSource = prevImg as IGraySource;
            IGraySource nextSource = nextImg as IGraySource;
            if (prevSource == null || nextSource == null)
            {
                throw new NotSupportedException("CalcOpticalFlowPyrLK takes Image<TColor, TDepth> images");
            }
            if (prevSource.Width != nextSource.Width || prevSource.Height != nextSource.Height)
            {
                throw new ArgumentException("The two images must have the same size");
            }
            int hw = winSize.Width / 2;
            int hh = winSize.Height / 2;
            Plane[] prev = Pyramid(prevSource, level, hw, hh, true);
            Plane[] next = Pyramid(nextSource, prev.Length - 1, hw, hh, false);
            int n = prevFeatures.Length;
            int win = (2 * hw + 1) * (2 * hh + 1);
            float[] t = new float[win];
            float[] tx = new float[win];
            float[] ty = new float[win];
            float[] j = new float[win];
            currFeatures = new PointF[n];
            status = new byte[n];
            trackError = new float[n];
            for (int i = 0; i < n; i++)
            {
                // (gx, gy) is the displacement guess in the current level's pixels.
                double gx = 0;
                double gy = 0;
                bool ok = true;
                int lostLevel = 0;
                for (int l = prev.Length - 1; l >= 0 && ok; l--)
                {
                    Plane p = prev[l];
                    Plane q = next[l];
                    double ux = prevFeatures[i].X / (double)(1 << l);
                    double uy = prevFeatures[i].Y / (double)(1 << l);
                    if (l < prev.Length - 1)
                    {
                        gx *= 2;
                        gy *= 2;
                    }
                    if (l > 0 && (ux < hw || uy < hh || ux > p.W - 1 - hw || uy > p.H - 1 - hh))
                    {
                        // The window pokes out of this coarse level: leave the point to the finer ones.
                        continue;
                    }
                    Sample(p.I, p, ux, uy, hw, hh, t);
                    Sample(p.Gx, p, ux, uy, hw, hh, tx);
                    Sample(p.Gy, p, ux, uy, hw, hh, ty);
                    double gxx = 0;
                    double gxy = 0;
                    double gyy = 0;
                    for (int k = 0; k < win; k++)
                    {
                        gxx += tx[k] * tx[k];
                        gxy += tx[k] * ty[k];
                        gyy += ty[k] * ty[k];
                    }
                    double det = gxx * gyy - gxy * gxy;
                    double minEig = (gxx + gyy - Math.Sqrt((gxx - gyy) * (gxx - gyy) + 4 * gxy * gxy)) / (2 * win);
                    if (minEig < MinEigenvalue || det <= 0)
                    {
                        // Coarse levels just pass the guess on; at full resolution the point is lost.
                        ok = l > 0;
                        continue;
                    }
                    for (int iter = 0; iter < Math.Max(1, criteria.MaxIter); iter++)
                    {
                        Sample(q.I, q, ux + gx, uy + gy, hw, hh, j);
                        double bx = 0;
                        double by = 0;
                        for (int k = 0; k < win; k++)
                        {
                            bx += (t[k] - j[k]) * tx[k];
                            by += (t[k] - j[k]) * ty[k];
                        }
                        double ex = (gyy * bx - gxy * by) / det;
                        double ey = (gxx * by - gxy * bx) / det;
                        gx += ex;
                        gy += ey;
                        double step = ex * ex + ey * ey;
                        double jx = ux + gx;
                        double jy = uy + gy;
                        if (jx < -hw || jy < -hh || jx > q.W - 1 + hw || jy > q.H - 1 + hh)
                        {
                            // The window has left the image: lost, at this level's scale.
                            ok = false;
                            lostLevel = l;
                            break;
                        }
                        if (step < 1e-8 || step < criteria.Epsilon * criteria.Epsilon)
                        {
                            break;
                        }
                    }
                }
                PointF prevPoint = prevFeatures[i];
                PointF point = new PointF((float)(prevPoint.X + gx * (1 << lostLevel)), (float)(prevPoint.Y + gy * (1 << lostLevel)));
                currFeatures[i] = point;
                Plane q0 = next[0];
                if (ok && Inside(q0, prevPoint.X, prevPoint.Y) && Inside(q0, point.X, point.Y))
                {
                    Sample(prev[0].I, q0, prevPoint.X, prevPoint.Y, hw, hh, t);
                    Sample(q0.I, q0, point.X, point.Y, hw, hh, j);
                    double err = 0;
                    for (int k = 0; k < win; k++)
                    {
                        err += Math.Abs(j[k] - t[k]);
                    }
                    status[i] = 1;
                    trackError[i] = (float)(err / win);
                }
            }
        }

        private static bool Inside(Plane p, double x, double y)
        {
            return x >= 0 && y >= 0 && x <= p.W - 1 && y <= p.H - 1;
        }

        /// <summary>
        /// The homography H (3x3 doubles, H[2,2] = 1) with dst ~ H src that the most point pairs agree
        /// with to within ransacReprojThreshold pixels; mask (n x 1) gets 1 for those inliers, 0 for the
        /// rest. With fewer than 4 pairs, or no model, the Mat is empty and the mask all 0.
        /// </summary>
        public static Mat FindHomography(PointF[] srcPoints, PointF[] dstPoints, RobustEstimationAlgorithm method, double ransacReprojThreshold, IOutputArray mask)
        {
            // Any method other than RANSAC throws in this stub; OpenCV's findHomography also
            // offers the all-points least-squares fit, LMedS and RHO.
            if (method != RobustEstimationAlgorithm.Ransac)
            {
                throw new NotSupportedException("FindHomography supports RANSAC only");
            }
            if (srcPoints.Length != dstPoints.Length)
            {
                throw new ArgumentException("srcPoints and dstPoints must have the same length");
            }
            int n = srcPoints.Length;
            bool[] inliers = new bool[n];
            double[] h = null;
            if (n >= 4)
            {
                h = Ransac(srcPoints, dstPoints, ransacReprojThreshold * ransacReprojThreshold, inliers);
            }
            if (mask != null)
            {
                double[] values = new double[n];
                for (int i = 0; i < n; i++)
                {
                    values[i] = h != null && inliers[i] ? 1 : 0;
                }
                ((IMatrixTarget)mask).Assign(n, 1, values);
            }
            return h == null ? new Mat(0, 0, new double[0]) : new Mat(3, 3, h);
        }

        private static double[] Ransac(PointF[] src, PointF[] dst, double threshold2, bool[] inliers)
        {
            int n = src.Length;
            double[] sn = Normalise(src, out double[] ts);
            double[] dn = Normalise(dst, out double[] td);
            Random random = new Random(RansacSeed);
            int[] sample = new int[4];
            bool[] candidate = new bool[n];
            double[] best = null;
            int bestCount = 0;
            long needed = RansacMaxIterations;
            for (int iter = 0; iter < needed; iter++)
            {
                for (int k = 0; k < 4; k++)
                {
                    int pick;
                    do
                    {
                        pick = random.Next(n);
                    }
                    while (Array.IndexOf(sample, pick, 0, k) >= 0);
                    sample[k] = pick;
                }
                if (Degenerate(sn, sample) || Degenerate(dn, sample))
                {
                    continue;
                }
                double[] hm = Fit(sn, dn, sample, ts, td);
                int count = hm == null ? 0 : Inliers(hm, src, dst, threshold2, candidate);
                if (count > bestCount)
                {
                    bestCount = count;
                    best = hm;
                    Array.Copy(candidate, inliers, n);
                    double w4 = Math.Pow((double)count / n, 4);
                    needed = w4 >= 1 ? iter + 1 : Math.Min(RansacMaxIterations, (long)Math.Ceiling(Math.Log(1 - RansacConfidence) / Math.Log(1 - w4)));
                }
            }
            if (best == null || bestCount < 4)
            {
                return null;
            }
            // Least-squares refit on the inliers, kept unless it agrees with fewer pairs.
            int[] members = new int[bestCount];
            for (int i = 0, m = 0; i < n; i++)
            {
                if (inliers[i])
                {
                    members[m++] = i;
                }
            }
            // After RANSAC, OpenCV refines the model on the inliers with Levenberg-Marquardt; this
            // stub does only a linear DLT refit, so its homography can differ slightly from
            // OpenCV's.
            double[] refit = Fit(sn, dn, members, ts, td);
            if (refit != null && Inliers(refit, src, dst, threshold2, candidate) >= bestCount)
            {
                Array.Copy(candidate, inliers, n);
                return refit;
            }
            return best;
        }

        // Hartley normalisation: centroid to the origin, mean distance sqrt(2); t = (scale, cx, cy).
        private static double[] Normalise(PointF[] points, out double[] t)
        {
            int n = points.Length;
            double cx = 0;
            double cy = 0;
            foreach (PointF p in points)
            {
                cx += p.X;
                cy += p.Y;
            }
            cx /= n;
            cy /= n;
            double mean = 0;
            foreach (PointF p in points)
            {
                mean += Math.Sqrt((p.X - cx) * (p.X - cx) + (p.Y - cy) * (p.Y - cy));
            }
            mean /= n;
            double s = mean > 0 ? Math.Sqrt(2) / mean : 1;
            t = new[] { s, cx, cy };
            double[] result = new double[2 * n];
            for (int i = 0; i < n; i++)
            {
                result[2 * i] = (points[i].X - cx) * s;
                result[2 * i + 1] = (points[i].Y - cy) * s;
            }
            return result;
        }

        // True when three of the four sampled points (all but the skipped one) are nearly on one line.
        private static bool Degenerate(double[] p, int[] sample)
        {
            for (int skip = 0; skip < 4; skip++)
            {
                int i = 2 * sample[skip == 0 ? 1 : 0];
                int j = 2 * sample[skip <= 1 ? 2 : 1];
                int k = 2 * sample[skip <= 2 ? 3 : 2];
                double cross = (p[j] - p[i]) * (p[k + 1] - p[i + 1]) - (p[j + 1] - p[i + 1]) * (p[k] - p[i]);
                if (Math.Abs(cross) < 1e-6)
                {
                    return true;
                }
            }
            return false;
        }

        // DLT on the given pairs (normalised coordinates): h = eigenvector of A^T A with the smallest
        // eigenvalue, then H = Td^-1 Hn Ts scaled to H[2,2] = 1 (row-major), or null if H[2,2] ~ 0.
        private static double[] Fit(double[] sn, double[] dn, int[] members, double[] ts, double[] td)
        {
            double[,] m = new double[9, 9];
            double[] row = new double[9];
            foreach (int i in members)
            {
                double x = sn[2 * i];
                double y = sn[2 * i + 1];
                double u = dn[2 * i];
                double v = dn[2 * i + 1];
                for (int r = 0; r < 2; r++)
                {
                    double target = r == 0 ? u : v;
                    Array.Clear(row);
                    row[3 * r] = -x;
                    row[3 * r + 1] = -y;
                    row[3 * r + 2] = -1;
                    row[6] = target * x;
                    row[7] = target * y;
                    row[8] = target;
                    for (int a = 0; a < 9; a++)
                    {
                        for (int b = 0; b < 9; b++)
                        {
                            m[a, b] += row[a] * row[b];
                        }
                    }
                }
            }
            double[] hn = SmallestEigenvector(m);
            double[] sMat = { ts[0], 0, -ts[0] * ts[1], 0, ts[0], -ts[0] * ts[2], 0, 0, 1 };
            double[] dInv = { 1 / td[0], 0, td[1], 0, 1 / td[0], td[2], 0, 0, 1 };
            double[] h = Multiply(dInv, Multiply(hn, sMat));
            if (Math.Abs(h[8]) < 1e-12)
            {
                return null;
            }
            for (int k = 0; k < 9; k++)
            {
                h[k] /= h[8];
            }
            return h;
        }

        private static double[] Multiply(double[] a, double[] b)
        {
            double[] c = new double[9];
            for (int r = 0; r < 3; r++)
            {
                for (int col = 0; col < 3; col++)
                {
                    c[3 * r + col] = a[3 * r] * b[col] + a[3 * r + 1] * b[3 + col] + a[3 * r + 2] * b[6 + col];
                }
            }
            return c;
        }

        // Cyclic Jacobi rotations on the symmetric 9x9 matrix; returns the eigenvector of the smallest eigenvalue.
        private static double[] SmallestEigenvector(double[,] a)
        {
            const int n = 9;
            double[,] v = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                v[i, i] = 1;
            }
            for (int sweep = 0; sweep < 60; sweep++)
            {
                double off = 0;
                double diag = 0;
                for (int p = 0; p < n; p++)
                {
                    diag += a[p, p] * a[p, p];
                    for (int q = p + 1; q < n; q++)
                    {
                        off += a[p, q] * a[p, q];
                    }
                }
                if (off <= 1e-30 * diag || off == 0)
                {
                    break;
                }
                for (int p = 0; p < n; p++)
                {
                    for (int q = p + 1; q < n; q++)
                    {
                        if (a[p, q] == 0)
                        {
                            continue;
                        }
                        double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        if (theta == 0)
                        {
                            t = 1;
                        }
                        double c = 1 / Math.Sqrt(t * t + 1);
                        double s = t * c;
                        for (int k = 0; k < n; k++)
                        {
                            double akp = a[k, p];
                            double akq = a[k, q];
                            a[k, p] = c * akp - s * akq;
                            a[k, q] = s * akp + c * akq;
                        }
                        for (int k = 0; k < n; k++)
                        {
                            double apk = a[p, k];
                            double aqk = a[q, k];
                            a[p, k] = c * apk - s * aqk;
                            a[q, k] = s * apk + c * aqk;
                            double vkp = v[k, p];
                            double vkq = v[k, q];
                            v[k, p] = c * vkp - s * vkq;
                            v[k, q] = s * vkp + c * vkq;
                        }
                    }
                }
            }
            int smallest = 0;
            for (int i = 1; i < n; i++)
            {
                if (a[i, i] < a[smallest, smallest])
                {
                    smallest = i;
                }
            }
            double[] result = new double[n];
            for (int i = 0; i < n; i++)
            {
                result[i] = v[i, smallest];
            }
            return result;
        }

        // Marks pairs whose squared reprojection error |H src - dst|^2 is within threshold2; returns their count.
        private static int Inliers(double[] h, PointF[] src, PointF[] dst, double threshold2, bool[] result)
        {
            int count = 0;
            for (int i = 0; i < src.Length; i++)
            {
                double x = src[i].X;
                double y = src[i].Y;
                double w = h[6] * x + h[7] * y + h[8];
                bool inlier = false;
                if (Math.Abs(w) > 1e-12)
                {
                    double du = (h[0] * x + h[1] * y + h[2]) / w - dst[i].X;
                    double dv = (h[3] * x + h[4] * y + h[5]) / w - dst[i].Y;
                    inlier = du * du + dv * dv <= threshold2;
                }
                result[i] = inlier;
                count += inlier ? 1 : 0;
            }
            return count;
        }

        // Levels 0..maxLevel (fewer if the image gets smaller than the window): each level is the
        // previous one blurred by [1 4 6 4 1]/16 in x and y and sampled at even pixels.
        private static Plane[] Pyramid(IGraySource source, int maxLevel, int hw, int hh, bool gradients)
        {
            System.Collections.Generic.List<Plane> levels = new System.Collections.Generic.List<Plane>();
            Plane plane = new Plane { W = source.Width, H = source.Height, I = source.GrayPlane() };
            while (true)
            {
                if (gradients)
                {
                    Scharr(plane);
                }
                levels.Add(plane);
                int w = (plane.W + 1) / 2;
                int h = (plane.H + 1) / 2;
                if (levels.Count > maxLevel || w <= 2 * hw + 1 || h <= 2 * hh + 1)
                {
                    break;
                }
                float[] tmp = new float[plane.H * w];
                for (int y = 0; y < plane.H; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        tmp[y * w + x] = Blur5(plane.I, y * plane.W, 1, 2 * x, plane.W);
                    }
                }
                float[] down = new float[w * h];
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        down[y * w + x] = Blur5(tmp, x, w, 2 * y, plane.H);
                    }
                }
                plane = new Plane { W = w, H = h, I = down };
            }
            return levels.ToArray();
        }

        // [1 4 6 4 1]/16 around index centre along a line (start, step, length), edges repeated.
        private static float Blur5(float[] data, int start, int step, int centre, int length)
        {
            float sum = 0;
            for (int k = -2; k <= 2; k++)
            {
                int i = Math.Clamp(centre + k, 0, length - 1);
                float weight = k == 0 ? 6 : (k == 1 || k == -1 ? 4 : 1);
                sum += weight * data[start + i * step];
            }
            return sum / 16;
        }

        // Scharr derivatives ([3 10 3] smoothing, central difference) scaled to intensity per pixel.
        private static void Scharr(Plane p)
        {
            p.Gx = new float[p.W * p.H];
            p.Gy = new float[p.W * p.H];
            for (int y = 0; y < p.H; y++)
            {
                int ym = Math.Max(y - 1, 0) * p.W;
                int y0 = y * p.W;
                int yp = Math.Min(y + 1, p.H - 1) * p.W;
                for (int x = 0; x < p.W; x++)
                {
                    int xm = Math.Max(x - 1, 0);
                    int xp = Math.Min(x + 1, p.W - 1);
                    float[] I = p.I;
                    p.Gx[y0 + x] = (3 * (I[ym + xp] - I[ym + xm]) + 10 * (I[y0 + xp] - I[y0 + xm]) + 3 * (I[yp + xp] - I[yp + xm])) / 32;
                    p.Gy[y0 + x] = (3 * (I[yp + xm] - I[ym + xm]) + 10 * (I[yp + x] - I[ym + x]) + 3 * (I[yp + xp] - I[ym + xp])) / 32;
                }
            }
        }

        // Samples data bilinearly (edges repeated) on the window of half-size (hw, hh) around (cx, cy).
        private static void Sample(float[] data, Plane p, double cx, double cy, int hw, int hh, float[] result)
        {
            int x0 = (int)Math.Floor(cx);
            int y0 = (int)Math.Floor(cy);
            float ax = (float)(cx - x0);
            float ay = (float)(cy - y0);
            int k = 0;
            for (int dy = -hh; dy <= hh; dy++)
            {
                int r0 = Math.Clamp(y0 + dy, 0, p.H - 1) * p.W;
                int r1 = Math.Clamp(y0 + dy + 1, 0, p.H - 1) * p.W;
                for (int dx = -hw; dx <= hw; dx++, k++)
                {
                    int c0 = Math.Clamp(x0 + dx, 0, p.W - 1);
                    int c1 = Math.Clamp(x0 + dx + 1, 0, p.W - 1);
                    float top = data[r0 + c0] + ax * (data[r0 + c1] - data[r0 + c0]);
                    float bottom = data[r1 + c0] + ax * (data[r1 + c1] - data[r1 + c0]);
                    result[k] = top + ay * (bottom - top);
                }
            }
        }
    }
}
