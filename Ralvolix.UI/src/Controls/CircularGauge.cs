/*
 * Draws a ring-shaped progress gauge on a SkiaSharp canvas that fills the whole view. Every
 * bindable property shares the Changed callback, which invalidates the canvas. Any property change
 * therefore leads to PaintSurface, which repaints from scratch using the current values. Each
 * paint draws a blurred circle, then a solid background circle of the same radius on top, then an
 * arc whose length follows Progress, starting at StartAngle and running in the chosen Direction.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;

namespace Ralvolix.UI.Controls
{
    public class CircularGauge : ContentView
    {
        /// <summary>
        /// Progress is scaled by 3.6 into degrees, so 0 to 100 covers a full turn; nothing here
        /// clamps it.
        /// </summary>
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create (nameof (Progress), typeof (float), typeof (CircularGauge), propertyChanged: Changed);
        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create (nameof (StrokeWidth), typeof (float), typeof (CircularGauge), 40f, propertyChanged: Changed);
        public static readonly BindableProperty ProgressColorProperty =
            BindableProperty.Create (nameof (ProgressColor), typeof (Color), typeof (CircularGauge), propertyChanged: Changed);
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create (nameof (Color), typeof (Color), typeof (CircularGauge), propertyChanged: Changed);
        public static readonly BindableProperty BlurColorProperty =
            BindableProperty.Create (nameof (BlurColor), typeof (Color), typeof (CircularGauge), propertyChanged: Changed);
        public static readonly BindableProperty ProgressCapsProperty =
            BindableProperty.Create (nameof (ProgressCaps), typeof (SKStrokeCap), typeof (CircularGauge), SKStrokeCap.Round, propertyChanged: Changed);
        /// <summary>
        /// Angles follow Skia: they are measured clockwise from the positive x-axis with y pointing
        /// down, so the default of 270 starts the arc at the top of the circle.
        /// </summary>
        public static readonly BindableProperty StartAngleProperty =
            BindableProperty.Create (nameof (StartAngle), typeof (float), typeof (CircularGauge), 270f, propertyChanged: Changed);
        public static readonly BindableProperty DirectionProperty =
            BindableProperty.Create (nameof (Direction), typeof (Direction), typeof (CircularGauge), Direction.Clockwise, propertyChanged: Changed);

        /// <summary>
        /// Created once in the constructor and never replaced; Changed relies on it to request a
        /// redraw.
        /// </summary>
        SKCanvasView Canvas { get; }

        public CircularGauge ()
        {
            Canvas = new SKCanvasView ();
            Canvas.PaintSurface += PaintSurface;
            Content = Canvas;
        }

        /// <summary>
        /// Only invalidates the surface, so the actual drawing is deferred to the next PaintSurface
        /// call.
        /// </summary>
        static void Changed (BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is CircularGauge gauge)
                gauge.Canvas.InvalidateSurface ();
        }

        /// <summary>
        /// Each access builds a new paint from the current property values, so drawing always uses
        /// the latest StrokeWidth and colors.
        /// </summary>
        SKPaint BackgroundPaint => new SKPaint
        {
            StrokeWidth = StrokeWidth,
            Color = Color.ToSKColor (),
            IsStroke = true,
            IsAntialias = true
        };

        /// <summary>
        /// Uses the same stroke as the background plus a normal blur of sigma 10, which spreads the
        /// color past the stroke edges to form a glow.
        /// </summary>
        SKPaint ShadowPaint => new SKPaint
        {
            StrokeWidth = StrokeWidth,
            Color = BlurColor.ToSKColor (),
            IsStroke = true,
            IsAntialias = true,
            MaskFilter = SKMaskFilter.CreateBlur (SKBlurStyle.Normal, 10.0f)
        };

        SKPaint ProgressPaint => new SKPaint
        {
            StrokeWidth = StrokeWidth,
            Color = ProgressColor.ToSKColor (),
            IsStroke = true,
            IsAntialias = true,
            StrokeCap = ProgressCaps
        };

        void PaintSurface (object sender, SKPaintSurfaceEventArgs e)
        {
            var imageInfo = e.Info;
            var surface = e.Surface;
            var canvas = surface.Canvas;

            // The radius is half the shorter side, less half the stroke so the stroke stays
            // inside, less 12 more pixels of room for the blur. A 300 by 200 surface with stroke
            // 40 gives 100 - 20 - 12 = 68, centered at (150, 100).
            canvas.Clear ();

            // Total size
            var minSize = imageInfo.Width > imageInfo.Height ? imageInfo.Height : imageInfo.Width;

            // Radius
            var radius = minSize / 2.0f;

            // Border order to do not exceed the parent size
            radius -= StrokeWidth / 2.0f;

            // Adjust to see the blur effect and to avoid crop problems
            radius -= 12;

            // Draw circle on center
            var point = new SKPoint (imageInfo.Width / 2.0f, imageInfo.Height / 2.0f);

            // Apply a blur smoothing the edges
            canvas.DrawCircle (point, radius, ShadowPaint);
            // Drawn after the shadow, so the solid ring covers it and only the blurred edges stay
            // visible around the track.
            canvas.DrawCircle (point, radius, BackgroundPaint);

            float sweepAngle;
            // Clockwise gives a positive sweep and Anticlockwise a negative one, so Progress 25
            // gives 90 or -90 degrees. Any other Direction value throws from inside the paint
            // handler.
            switch (Direction)
            {
                case Direction.Clockwise:
                    sweepAngle = Progress * 3.6f;
                    break;
                case Direction.Anticlockwise:
                    sweepAngle = - (Progress * 3.6f);
                    break;
                default:
                    throw new ArgumentOutOfRangeException (nameof (Direction));
            }

            // Rectangle to hold the arc
            var rect = new SKRect (point.X - radius, point.Y - radius, point.X + radius, point.Y + radius);

            // useCenter is false, so only the arc's stroke is drawn. The rectangle bounds the same
            // circle as the background, so the arc lies exactly over the track.
            canvas.DrawArc (rect, StartAngle, sweepAngle, false, ProgressPaint);
        }

        public float Progress
        {
            get => (float)GetValue (ProgressProperty);
            set => SetValue (ProgressProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue (StrokeWidthProperty);
            set => SetValue (StrokeWidthProperty, value);
        }

        public Color ProgressColor
        {
            get => (Color)GetValue (ProgressColorProperty);
            set => SetValue (ProgressColorProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue (ColorProperty);
            set => SetValue (ColorProperty, value);
        }

        public Color BlurColor
        {
            get => (Color)GetValue (BlurColorProperty);
            set => SetValue (BlurColorProperty, value);
        }

        public SKStrokeCap ProgressCaps
        {
            get => (SKStrokeCap)GetValue (ProgressCapsProperty);
            set => SetValue (ProgressCapsProperty, value);
        }

        public float StartAngle
        {
            get => (float)GetValue (StartAngleProperty);
            set => SetValue (StartAngleProperty, value);
        }

        public Direction Direction
        {
            get => (Direction)GetValue (DirectionProperty);
            set => SetValue (DirectionProperty, value);
        }
    }
}
