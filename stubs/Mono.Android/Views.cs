// Stand-in for Mono.Android (the Android host): views, layouts and surfaces. A view tree is
// attached to a window by the host (AttachToWindow); a surface view then creates its surface and
// tells its holder's callbacks.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;

namespace Android.Views
{
    public class MotionEvent : Java.Lang.Object
    {
    }

    public enum FeedbackConstants
    {
        LongPress = 0,
        VirtualKey = 1,
        KeyboardTap = 3,
        ContextClick = 6,
        Confirm = 16,
        Reject = 17
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public bool IsAttachedToWindow { get; private set; }

        /// <summary>Redraws made since the view was attached; the host reads them to repaint.</summary>
        public int InvalidateCount { get; private set; }

        public void Invalidate()
        {
            // Only counts; Android's Invalidate schedules a later OnDraw, while this stub draws
            // only when Draw is called.
            InvalidateCount++;
        }

        public void PostInvalidate()
        {
            InvalidateCount++;
        }

        /// <summary>
        /// The flag is ignored here; in Android, true lets a view skip OnDraw.
        /// </summary>
        public void SetWillNotDraw(bool willNotDraw)
        {
        }

        /// <summary>
        /// Padding is dropped in this stub; Android stores it and applies it in layout.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public bool PerformHapticFeedback(FeedbackConstants feedbackConstant)
        {
            Android.Util.Log.Debug("Haptics", feedbackConstant.ToString());
            // Always true here; Android returns false when the feedback was not performed.
            return true;
        }

        /// <summary>Draws the view onto a bitmap of its size, as the window would.</summary>
        public Bitmap Draw()
        {
            var bitmap = Bitmap.CreateBitmap(Math.Max(Width, 1), Math.Max(Height, 1), Bitmap.Config.Argb8888);
            OnDraw(new Canvas(bitmap));
            return bitmap;
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>
        /// The host's hook: the view (and its children) now has a window of the given size.
        /// </summary>
        public virtual void AttachToWindow(int width, int height)
        {
            Width = width;
            Height = height;
            IsAttachedToWindow = true;
        }

        public virtual void DetachFromWindow()
        {
            IsAttachedToWindow = false;
        }
    }

    public class ViewGroup : View
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(LayoutParams source) : base(source.Width, source.Height)
            {
            }

            /// <summary>
            /// Margins are dropped here; Android stores them on the parameters for the parent's
            /// layout.
            /// </summary>
            public void SetMargins(int left, int top, int right, int bottom)
            {
            }
        }

        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public IReadOnlyList<View> Children => _children;

        public void AddView(View child)
        {
            _children.Add(child);
            // Each child gets the group's full size and its LayoutParameters are ignored, unlike
            // Android, which measures and lays out children by them.
            if (IsAttachedToWindow)
                child.AttachToWindow(Width, Height);
        }

        public override void AttachToWindow(int width, int height)
        {
            base.AttachToWindow(width, height);
            foreach (var child in _children.ToArray())
                child.AttachToWindow(width, height);
        }

        public override void DetachFromWindow()
        {
            foreach (var child in _children.ToArray())
                child.DetachFromWindow();
            base.DetachFromWindow();
        }
    }

    public enum SurfaceType
    {
        Normal = 0,
        PushBuffers = 3
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
        void SetType(SurfaceType type);
    }

    public class SurfaceView : View
    {
        private sealed class SurfaceHolder : ISurfaceHolder
        {
            public readonly List<ISurfaceHolderCallback> Callbacks = new List<ISurfaceHolderCallback>();

            public void AddCallback(ISurfaceHolderCallback callback)
            {
                Callbacks.Add(callback);
            }

            public void SetType(SurfaceType type)
            {
            }
        }

        private readonly SurfaceHolder _holder = new SurfaceHolder();

        public SurfaceView(Context context) : base(context)
        {
        }

        public ISurfaceHolder Holder => _holder;

        /// <summary>Attaching creates the surface at the window's size.</summary>
        public override void AttachToWindow(int width, int height)
        {
            base.AttachToWindow(width, height);
            foreach (var callback in _holder.Callbacks.ToArray())
            {
                callback.SurfaceCreated(_holder);
                callback.SurfaceChanged(_holder, Format.Rgba8888, width, height);
            }
        }

        public override void DetachFromWindow()
        {
            foreach (var callback in _holder.Callbacks.ToArray())
                callback.SurfaceDestroyed(_holder);
            base.DetachFromWindow();
        }
    }
}

namespace Android.Widget
{
    public class FrameLayout : Android.Views.ViewGroup
    {
        public new class LayoutParams : Android.Views.ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(new Android.Views.ViewGroup.LayoutParams(width, height))
            {
            }
        }

        public FrameLayout(Context context) : base(context)
        {
        }
    }
}

namespace Android.Graphics
{
    public enum Format
    {
        Rgba8888 = 1,
        Rgb565 = 4
    }
}
