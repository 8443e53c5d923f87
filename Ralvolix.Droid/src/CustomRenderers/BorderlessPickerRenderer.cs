/*
 * Android renderer for Xamarin.Forms pickers that removes the native control's background and sets
 * margins and padding to zero on both the wrapped control and the renderer view itself. Init has
 * an empty body.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace Ralvolix.Droid.CustomRenderers
{
    public class BorderlessPickerRenderer : PickerRenderer
    {
        public BorderlessPickerRenderer(Context context) : base(context)
        {
        }

        public static void Init()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);

            // OldElement is null when the renderer first gets an element, so this styling runs at
            // first attachment and not again on element swaps.
            if (e.OldElement == null)
            {
                // A null background drops the default background drawable of the native control.
                Control.Background = null;
                var parameters = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                parameters.SetMargins(0, 0, 0, 0);
                // The same layout params object goes to both the renderer and its control, so
                // neither keeps its previous margins.
                LayoutParameters = parameters;
                Control.LayoutParameters = parameters;
                Control.SetPadding(0, 0, 0, 0);
                SetPadding(0, 0, 0, 0);
            }

        }
    }
}
