/*
 * Draws the fitted point model over the camera preview. Each model point is projected through the
 * current homography, scaled to view pixels and coloured by the fit result, and strips flagged by
 * analysis get a warning or done icon. The detector sets the scale and starting pose once through
 * SetOffsets from its background task, then pushes each new fit through SetBestHomography on the
 * main thread. OnDraw reads whatever those calls last stored.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using DalvoVio.Imaging.Models;
using JalmeTix.Imaging.Algebra;
using JalmeTix.Imaging.Geometry;
using JalmeTix.Imaging.PointModel;
using Matrix = JalmeTix.Imaging.Algebra.Matrix;

namespace DalvoVio.PMFDetector.Platforms.Android
{
    [global::Android.Runtime.Preserve(AllMembers = true)]
    public sealed class SoltenorOverlayView : SurfaceView
    {
        #region Private Constants

        private static readonly string _tag = "ScanOverlay";

        #endregion

        #region Private Fields

        private readonly float _densityScreen;
        private readonly Paint _paint = new Paint();
        private readonly ReaderModel _readerModel;
        private readonly Bitmap _dangerImg;
        private readonly Bitmap _doneImg;

        private readonly bool _showDoneImage;

        #endregion

        #region Private Variables

        private FaultyStrip[] _faultyStrips;
        /// <summary>
        /// Scale from image pixels to view pixels; it stays 1 until SetOffsets supplies values.
        /// </summary>
        private float _imageScaleH = 1;
        private float _imageScaleW = 1;
        private List<Point2D> _plotBestEdges;
        private Matrix _plotTransform;
        private EResultPMF _resPMF;
        private float _xOffset;
        private float _yOffset;

        #endregion

        #region Constructors

        public SoltenorOverlayView(Context context, ReaderModel readerModel) : base(context)
        {
            _densityScreen = context.Resources.DisplayMetrics.Density;
            // Stroke width of 2 dp, which also sets the size of each drawn point.
            _paint.StrokeWidth = 2 * _densityScreen;
            // SurfaceView skips OnDraw by default; clearing will-not-draw lets this overlay paint.
            SetWillNotDraw(false);

            _readerModel = readerModel;

            // GetIdentifier yields 0 for a missing drawable, and decoding then gives null, so the
            // app must ship drawables named danger and done.
            _dangerImg = BitmapFactory.DecodeResource(Resources, StringToResourceId(context, "danger"));
            _doneImg = BitmapFactory.DecodeResource(Resources, StringToResourceId(context, "done"));

            if (_dangerImg == null || _doneImg == null)
            {
                throw new System.Exception("No PNG found for done or danger icon. These should be added to the client project");
            }

            _showDoneImage = true;
        }

        #endregion

        public void SetOffsets(int xOffset, int yOffset, float scaleW, float scaleH, Matrix initialTransform,
            EResultPMF resPMF)
        {
            _resPMF = resPMF;
            _xOffset = xOffset;
            _yOffset = yOffset;
            _imageScaleW = scaleW;
            _imageScaleH = scaleH;
            _plotTransform = initialTransform;
            // PostInvalidate is used because this is called from the detector's background task.
            PostInvalidate();
        }

        public void SetBestHomography(Matrix bestHomography, List<Point2D> bestEdges,
            EResultPMF resPMF, FaultyStrip[] faultStripsIdx)
        {
            _resPMF = resPMF;
            _plotTransform = bestHomography;
            _plotBestEdges = bestEdges;
            _faultyStrips = faultStripsIdx;
            // Invalidate is enough here because the detector calls this on the main thread.
            Invalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            // Nothing is drawn until a transform has been set.
            if (_plotTransform == null) return;
            // we need an explicit translate to stop the graphics overlay from going out of bound
            canvas.Translate(canvas.Width, 0);
            // Rotating by 90 degrees after translating by the width makes image x run down the
            // view and image y run from right to left.
            canvas.Rotate(90);
            Log.Debug(_tag,
                "onDraw with " + canvas.Width + "x" + canvas.Height);

            var count = _readerModel.PointModel.PointCollection.Count;
            var pt = new double[3];
            for (var i = 0; i < count; ++i)
            {
                var p = _readerModel.PointModel.PointCollection[i].Point;
                pt[0] = p[0];
                pt[1] = p[1];
                pt[2] = 1;
                var mat = new Matrix(pt, 3);
                var transPt = _plotTransform * mat;
                // Homogeneous divide, then Math.Floor(x + 0.5) rounds to the nearest image pixel
                // before scaling. Example: xpos 10.6 rounds to 11, which lands at 16.5 with scale
                // 1.5 and no offset.
                var xpos = transPt[0, 0] / transPt[2, 0];
                var ypos = transPt[1, 0] / transPt[2, 0];

                if (_resPMF == EResultPMF.Conformance)
                {
                    _paint.Color = Color.Green;
                }
                else if (_resPMF == EResultPMF.UnderDetection)
                {
                    _paint.Color = Color.Yellow;
                }
                else
                {
                    _paint.Color = Color.Red;
                }

                canvas.DrawPoint((float) (Math.Floor(xpos + 0.5) * _imageScaleW) + _xOffset,
                    (float) (Math.Floor(ypos + 0.5) * _imageScaleH) + _yOffset,
                    _paint);
            }

            if (_faultyStrips == null) return;
            for (var i = 0; i < _faultyStrips.Length; i++)
            {
                // Each icon sits at the strip's first corner, projected the same way as the
                // points. Strip i of the point model pairs with flag i.
                pt[0] = _readerModel.PointModel.StripInfoCollection[i].StripCorners[0][0];
                pt[1] = _readerModel.PointModel.StripInfoCollection[i].StripCorners[0][1];
                pt[2] = 1;
                var mat = new Matrix(pt, 3);
                var transPt = _plotTransform * mat;
                var xpos = transPt[0, 0] / transPt[2, 0];
                var ypos = transPt[1, 0] / transPt[2, 0];

                var left = (int) (_imageScaleW * (float) Math.Floor(xpos + 0.5) + _xOffset);
                var top = (int) (_imageScaleH * (float) Math.Floor(ypos + 0.5) + _yOffset);
                // The icon is a square 30 dp on each side.
                var right = (int) (left + (30 * _densityScreen));
                var bottom = (int) (top + (30 * _densityScreen));

                var rect = new Rect(left, top, right, bottom);
                // Alpha 204 of 255 draws icons at 80% opacity. Strips flagged Unknown get no icon.
                _paint.Alpha = 204;
                if (_faultyStrips[i] == FaultyStrip.Faulty)
                {
                    canvas.DrawBitmap(_dangerImg, null, rect, _paint);
                }

                if (_faultyStrips[i] == FaultyStrip.NotFaulty && _showDoneImage)
                {
                    canvas.DrawBitmap(_doneImg, null, rect, _paint);
                }
            }
        }

        private int StringToResourceId(Context context, string resourceName)
        {
            return context.Resources.GetIdentifier(resourceName, "drawable", context.PackageName);
        }
    }
}
