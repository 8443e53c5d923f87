/*
 * Draws a circular gauge on a SkiaSharp canvas view that serves as the control's content. It
 * paints a thick background ring, then a thin progress arc, then a second thin arc in another
 * colour over the end of the progress arc. All three bindable floats share one change callback
 * that invalidates the surface. The paint handler then recomputes every size and angle from the
 * current canvas size and property values. The paints are built anew on each access, so a new
 * StrokeWidth is used on the next draw without any cached state.
 */
using System;

using SkiaSharp;
using SkiaSharp.Views.Forms;

using Xamarin.Forms;
using Ralvolix.Core;

namespace Ralvolix.UI.Controls
{
	public class ArcGauge : ContentView
	{
		/// <summary>
		/// Fraction in the range 0 to 1; the progress arc sweeps (1 - Progress) of a full turn, so
		/// 0 draws a complete circle and 1 draws nothing.
		/// </summary>
		public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create
                ("Progress", typeof(float), typeof(ArcGauge), 0f,
                BindingMode.OneWay, null, Changed);

		/// <summary>
		/// Fraction of a full turn, measured back from the end of the circle, where the arc
		/// switches to the fill colour.
		/// </summary>
		public static readonly BindableProperty ProceedSpanProperty =
			BindableProperty.Create
				("ProceedSpan", typeof(float), typeof(ArcGauge), 0f,
				BindingMode.OneWay, null, Changed);

		/// <summary>
		/// Thickness of the background ring in pixels; the thin arcs use a quarter of it.
		/// </summary>
		public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create
				("StrokeWidth", typeof(float), typeof(ArcGauge), 0f,
				BindingMode.OneWay, null, Changed);


		/// <summary>
		/// The canvas is created and hooked up before it becomes Content, so the first layout pass
		/// can already raise PaintSurface.
		/// </summary>
		public ArcGauge()
		{
			Canvas = new SKCanvasView();

			Canvas.PaintSurface += PaintSurface;
			Content = Canvas;
		}

		public float Progress
		{
			get { return (float)GetValue(ProgressProperty); }
			set { SetValue(ProgressProperty, value); }
		}

		public float ProceedSpan
		{
			get { return (float)GetValue(ProceedSpanProperty); }
			set { SetValue(ProceedSpanProperty, value); }
		}

		public float StrokeWidth
		{
			get { return (float)GetValue(StrokeWidthProperty); }
			set { SetValue(StrokeWidthProperty, value); }
		}

		private SKCanvasView Canvas { get; }

		private SKPaint BackgroundPaint => new SKPaint
		{
			StrokeWidth = StrokeWidth,
			Color = AppColours.DarkishBlue6.ToSKColor(),
			IsStroke = true,
			IsAntialias = true,
		};

		private SKPaint ProgressPaint => new SKPaint
		{
			StrokeWidth = InnerStrokeWidth,
			Color = AppColours.DarkishBlue.ToSKColor(),
			IsStroke = true,
			IsAntialias = true,
			StrokeCap = SKStrokeCap.Round,
		};

		private SKPaint FillPaint => new SKPaint
		{
			StrokeWidth = InnerStrokeWidth,
			Color = AppColours.BrownishRed.ToSKColor(),
			IsStroke = true,
			IsAntialias = true,
			StrokeCap = SKStrokeCap.Round,
		};

		/// <summary>
		/// For example, a StrokeWidth of 40 gives thin arcs 10 pixels wide.
		/// </summary>
		private float InnerStrokeWidth => StrokeWidth / 4;


		/// <summary>
		/// Shared by all three bindable properties; it only requests a redraw, and PaintSurface
		/// reads the new values.
		/// </summary>
		private static void Changed(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is ArcGauge arcGauge)
			{
				arcGauge.Canvas.InvalidateSurface();
			}
		}

		private void PaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			var info = e.Info;
			var canvas = e.Surface.Canvas;

            canvas.Clear();

			// The circle fits the smaller side and is pulled in by half the stroke so the ring is
			// not clipped; for example, a 200x300 surface with StrokeWidth 40 gives 100 - 20 = 80.
			var radius = (info.Width > info.Height ? info.Height : info.Width) / 2f;
			radius -= StrokeWidth / 2;

			var center = new SKPoint(info.Width / 2f, info.Height / 2f);

			// This places the thin arcs against the inner edge of the ring; with radius 80 and
			// stroke 40, the inner radius is 80 - (20 - 5) = 65, so they span 60 to 70 inside a
			// ring that spans 60 to 100.
			var innerRadius = radius - (StrokeWidth / 2 - InnerStrokeWidth / 2);
			var oval = new SKRect(
				center.X - innerRadius,
				center.Y - innerRadius,
				center.X + innerRadius,
				center.Y + innerRadius);

			canvas.DrawCircle(center, radius, BackgroundPaint);
			
			using (var path = new SKPath())
			using (var inner = new SKPath())
			{
				// Example: Progress 0.1 and ProceedSpan 0.25 give progress 324, span 90, base 270
				// and leftover 54.
				var progress = (1 - Progress) * 360;
				var span = ProceedSpan * 360;
				var @base = 360 - span;
				// This is the part of the progress arc that passes the base angle; it is clamped
				// to 0 so no fill arc is drawn until the progress arc reaches the base.
				var leftover = progress - @base;
				leftover = leftover > 0 ? leftover : 0;

				// Rotating by -90 degrees about the centre moves angle 0 to the top, and the
				// negative sweeps below then run counter-clockwise from there.
				canvas.RotateDegrees(-90, center.X, center.Y);

				path.AddArc(oval, 0, -progress);
				canvas.DrawPath(path, ProgressPaint);

				// The fill arc starts at the base angle and sweeps the leftover, so it ends where
				// the progress arc ends; in the example it runs from -270 to -324.
				inner.AddArc(oval, -@base, -leftover);
				canvas.DrawPath(inner, FillPaint);
			}
		}
	}
}
