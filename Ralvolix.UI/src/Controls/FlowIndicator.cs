/*
 * Draws a horizontal page-progress bar with SkiaSharp: a grey baseline, one outlined white circle
 * per page, then blue filled circles and a blue line over the pages up to CurrentPage. The
 * constructor hosts an SKCanvasView as the view's content and hooks PaintSurface, which reads the
 * bindable properties on every repaint.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Ralvolix.Core;
using System;

namespace Ralvolix.UI.Controls
{
	public class FlowIndicator : ContentView
	{
		SKCanvasView Canvas { get; }

		public static readonly BindableProperty TotalPagesProperty =
			BindableProperty.Create(
				propertyName: "TotalPages",
				returnType: typeof(int),
				defaultValue: 2,
				declaringType: typeof(FlowIndicator),
				defaultBindingMode: BindingMode.OneWay
			);

		public static readonly BindableProperty CurrentPageProperty =
			BindableProperty.Create(
				propertyName: "CurrentPage",
				returnType: typeof(int),
				defaultValue: null,
				declaringType: typeof(FlowIndicator),
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: Changed
			);

		public static readonly BindableProperty IndicatorSizeProperty =
			BindableProperty.Create(
				propertyName: "IndicatorSize",
				returnType: typeof(int),
				defaultValue: 10,
				declaringType: typeof(FlowIndicator),
				defaultBindingMode: BindingMode.OneWay
			);

		public FlowIndicator()
		{
			Canvas = new SKCanvasView();
			Canvas.PaintSurface += PaintSurface;
			Content = Canvas;
		}

		/// <summary>
		/// Only CurrentPageProperty registers this callback, so only a change of CurrentPage asks
		/// the canvas to repaint.
		/// </summary>
		static void Changed(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable is FlowIndicator indicator)
			{
				indicator.Canvas.InvalidateSurface();
			}
		}

		public int TotalPages
		{
			get => (int)GetValue(TotalPagesProperty);
			set => SetValue(TotalPagesProperty, value);
		}

		public int CurrentPage
		{
			get => (int)GetValue(CurrentPageProperty);
			set => SetValue(CurrentPageProperty, value);
		}

		public int IndicatorSize
		{
			get => (int)GetValue(IndicatorSizeProperty);
			set => SetValue(IndicatorSizeProperty, value);
		}

		/// <summary>
		/// Each access builds a new SKPaint, so every draw call below gets its own instance.
		/// </summary>
		SKPaint BaseLinePaint => new SKPaint
		{
			Style = SKPaintStyle.Stroke,
			IsAntialias = true,
			Color = AppColours.DarkGrey10.ToSKColor(),
			StrokeWidth = 5
		};

		SKPaint BaseCircleColor => new SKPaint
		{
			Color = AppColours.White.ToSKColor(),
			IsAntialias = true,
			Style = SKPaintStyle.Fill
		};

		SKPaint ActiveLineColor => new SKPaint
		{
			Color = AppColours.DarkishBlue.ToSKColor(),
			IsAntialias = true,
			Style = SKPaintStyle.Stroke,
			StrokeWidth = 4
		};

		SKPaint ActiveFillColor => new SKPaint
		{
			Color = AppColours.DarkishBlue.ToSKColor(),
			IsAntialias = true,
			Style = SKPaintStyle.Fill,
		};

		void PaintSurface(Object sender, SKPaintSurfaceEventArgs e)
		{
			var info = e.Info;
			var canvas = e.Surface.Canvas;

			// Clearing with no colour wipes the previous frame to transparent before redrawing.
			canvas.Clear();

			// Integer division happens before the float conversion, e.g. a height of 25 gives 12.
			float centerY = info.Height / 2;

			var leftEdge = (float)IndicatorSize;
			var rightEdge = info.Width - (float)IndicatorSize;

			var leftPoint = (float)IndicatorSize;
			canvas.DrawLine(rightEdge, centerY, leftPoint, centerY, BaseLinePaint);

			var currX = (float)IndicatorSize;
			// Circle spacing, e.g. width 200, size 10, three pages: rightEdge 190, spacing (190 -
			// 20) / 2 = 85, so centres land at 10, 95 and 180.
			var denom = (rightEdge - (leftEdge * 2)) / (TotalPages - 1);
			for (int i = 0; i < TotalPages; i++)
			{
				var point = new SKPoint(currX, centerY);
				canvas.DrawCircle(point, (float)this.IndicatorSize, BaseCircleColor);
				canvas.DrawCircle(point, (float)this.IndicatorSize, BaseLinePaint);
				currX += denom;
			}

			float pointX = IndicatorSize;
			// Fills the first CurrentPage circles from the left, reusing the same spacing.
			for (int i = 0; i < CurrentPage; i++)
			{
				var point = new SKPoint(pointX, centerY);
				canvas.DrawCircle(point, (float)this.IndicatorSize,ActiveFillColor);
				pointX += denom;
			}
			// pointX has run one step past the last filled centre, so subtracting the spacing ends
			// the blue line there, e.g. CurrentPage 2 draws from 95 back to 10.
			canvas.DrawLine(pointX - denom, centerY, leftPoint, centerY, ActiveLineColor);
		}
	}
}
