/*
 * Draws a dashboard button as two concentric stroked rings and a filled central disc on a
 * SkiaSharp canvas that fills the view. The colors and StrokeWidth come from bindable properties,
 * and the paints built from them are rebuilt on each access. PaintSurface draws the outer ring,
 * the inner ring and then the disc, so each covers part of the one before. There are no
 * property-changed callbacks; instead, OnPropertyChanging replaces the whole canvas when one of
 * the three colors is about to change.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MvvmCross;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Ralvolix.UI.Controls
{
    public class CustomDashboardButtonControl : ContentView
    {
		#region Bindable Properties



		public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(CustomDashboardButtonControl));
		public static readonly BindableProperty FirstRingColorProperty =
			BindableProperty.Create(nameof(FirstRingColor), typeof(Color), typeof(CustomDashboardButtonControl), Color.DarkGray);
		public static readonly BindableProperty SecondRingColorProperty =
			BindableProperty.Create(nameof(SecondRingColor), typeof(Color), typeof(CustomDashboardButtonControl), Color.LightGray);
		public static readonly BindableProperty MainColorProperty =
			BindableProperty.Create(nameof(MainColor), typeof(Color), typeof(CustomDashboardButtonControl), Color.Black);
        /// <summary>
        /// StrokeWidth sets both the ring thickness and the spacing between rings. It is not among
        /// the names OnPropertyChanging checks, so setting it alone does not replace the canvas.
        /// </summary>
        private static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(CustomDashboardButtonControl), 40f);




		#endregion
		#region Properties

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }
        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }
        public Color FirstRingColor
        {
            get => (Color)GetValue(FirstRingColorProperty);
            set => SetValue(FirstRingColorProperty, value);
        }
        public Color SecondRingColor
        {
            get => (Color)GetValue(SecondRingColorProperty);
            set => SetValue(SecondRingColorProperty, value);
        }
        public Color MainColor
		{
            get => (Color)GetValue(MainColorProperty);
            set => SetValue(MainColorProperty, value);
        }
		#endregion
		#region Private

		private SKCanvasView Canvas { get; set; }
		#endregion
		#region Constructor
		public CustomDashboardButtonControl () 
        {
            Canvas = new SKCanvasView();
            Canvas.PaintSurface += PaintSurface;
			Content = Canvas;
        }
		#endregion
		#region Private Methods

		SKPaint FirstRingPaint => new SKPaint
		{
			Color = FirstRingColor.ToSKColor(),
			IsStroke = true,
			IsAntialias = true,
			StrokeWidth = StrokeWidth
		};
		SKPaint SecondRingPaint => new SKPaint
		{
			Color = SecondRingColor.ToSKColor(),
			IsStroke = true,
			IsAntialias = true,
			StrokeWidth = StrokeWidth
		};
		SKPaint CentralCircleColor => new SKPaint
		{
			Color = MainColor.ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
		};


        /// <summary>
        /// This runs before the new value is stored. The new canvas only paints later, once it is
        /// laid out as Content, so by then it reads the updated color.
        /// </summary>
        protected override void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanging(propertyName);
            if(propertyName == nameof(FirstRingColor) ||
               propertyName == nameof(SecondRingColor)||
               propertyName == nameof(MainColor))
			{
				Canvas = new SKCanvasView();
				Canvas.PaintSurface += PaintSurface;
				Content = Canvas;
			}
        }


        void PaintSurface (object sender, SKPaintSurfaceEventArgs e)
        {
            var imageInfo = e.Info;
            var surface = e.Surface;
            var canvas = surface.Canvas;

            canvas.Clear();

            // Total size
            var minSize = imageInfo.Width > imageInfo.Height ? imageInfo.Height : imageInfo.Width;

            // Radius
            var radius = minSize / 2.0f;

            // Border order to do not exceed the parent size
            radius -= StrokeWidth / 2.0f;

            // Draw circle on center
            var point = new SKPoint(imageInfo.Width / 2.0f, imageInfo.Height / 2.0f);

            // second ring
            List<SKPaint> paints = new List<SKPaint>() { SecondRingPaint, FirstRingPaint };
            // Each ring is stroked at the current radius, then the radius shrinks by four fifths
            // of the stroke, so neighbouring rings overlap by a fifth of the stroke. For a 200 by
            // 200 surface with stroke 40, the second ring is drawn at radius 80 (covering 60 to
            // 100) and the first at 48 (covering 28 to 68, overlapping 60 to 68). That leaves a
            // radius of 16.
            foreach (var paint in paints)
            {
                canvas.DrawCircle(point, radius, paint);
                radius -= 4 * StrokeWidth/5;
            }
            // Central
            canvas.DrawCircle(point, radius + StrokeWidth/2, CentralCircleColor);

        }
		#endregion
	}
}
