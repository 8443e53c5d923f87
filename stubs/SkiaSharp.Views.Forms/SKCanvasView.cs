// Stand-in for SkiaSharp.Views.Forms (not served): the canvas view. Off device there is no
// surface on a screen: the view draws into a bitmap of its size (its laid-out size, else its
// requested size, else 100 x 100) whenever it is invalidated or gets another size, raising
// PaintSurface with a canvas on that bitmap. The last drawing is kept (Snapshot).
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
            : this(surface, info, info)
        {
        }

        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info, SKImageInfo rawInfo)
        {
            Surface = surface;
            Info = info;
            RawInfo = rawInfo;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }

        public SKImageInfo RawInfo { get; }
    }

    public class SKCanvasView : View
    {
        public static readonly BindableProperty IgnorePixelScalingProperty =
            BindableProperty.Create(nameof(IgnorePixelScaling), typeof(bool), typeof(SKCanvasView), false);

        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        private readonly object _gate = new object();
        private SKBitmap _snapshot;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public bool IgnorePixelScaling
        {
            get => (bool)GetValue(IgnorePixelScalingProperty);
            set => SetValue(IgnorePixelScalingProperty, value);
        }

        public bool EnableTouchEvents
        {
            get => (bool)GetValue(EnableTouchEventsProperty);
            set => SetValue(EnableTouchEventsProperty, value);
        }

        /// <summary>The size in pixels of the last drawing.</summary>
        public SKSize CanvasSize { get; private set; }

        /// <summary>A copy of the last drawing (not an API of the real package), or null before the first.</summary>
        public SKBitmap Snapshot
        {
            get
            {
                lock (_gate)
                    return _snapshot?.Copy();
            }
        }

        /// <summary>Draws the view again: PaintSurface gets a cleared canvas of the view's size.</summary>
        public void InvalidateSurface()
        {
            var info = new SKImageInfo(PixelSize(Width, WidthRequest), PixelSize(Height, HeightRequest), SKColorType.Rgba8888, SKAlphaType.Premul);
            var bitmap = new SKBitmap(info);
            using (var surface = SKSurface.Create(info, bitmap.GetPixels(), info.RowBytes))
            {
                surface.Canvas.Clear(SKColors.Transparent);
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
            }
            lock (_gate)
            {
                _snapshot?.Dispose();
                _snapshot = bitmap;
                CanvasSize = new SKSize(info.Width, info.Height);
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        /// <summary>The view is drawn when it is put in a layout, as it is when it first shows.</summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null)
                InvalidateSurface();
        }

        private static int PixelSize(double laidOut, double requested)
        {
            var size = laidOut > 0 ? laidOut : requested > 0 ? requested : 100;
            return Math.Max(1, (int)Math.Ceiling(size));
        }
    }

    /// <summary>Conversions between Forms and SkiaSharp values.</summary>
    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) =>
            new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));

        public static Color ToFormsColor(this SKColor color) =>
            new Color(color.Red / 255.0, color.Green / 255.0, color.Blue / 255.0, color.Alpha / 255.0);

        public static SKPoint ToSKPoint(this Point point) => new SKPoint((float)point.X, (float)point.Y);

        public static SKSize ToSKSize(this Size size) => new SKSize((float)size.Width, (float)size.Height);

        public static SKRect ToSKRect(this Rectangle rect) => new SKRect((float)rect.Left, (float)rect.Top, (float)rect.Right, (float)rect.Bottom);

        public static Point ToFormsPoint(this SKPoint point) => new Point(point.X, point.Y);

        public static Size ToFormsSize(this SKSize size) => new Size(size.Width, size.Height);

        public static Rectangle ToFormsRect(this SKRect rect) => new Rectangle(rect.Left, rect.Top, rect.Width, rect.Height);
    }
}
