// Stand-in for Mono.Android (the Android host): the text field that Forms' picker renderer shows,
// and the drawable type of its background.
using Android.Content;

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }
}

namespace Android.Widget
{
    public class EditText : Android.Views.View
    {
        public EditText(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public string Hint { get; set; }

        /// <summary>The field's underline and frame; null leaves the field borderless.</summary>
        public Android.Graphics.Drawables.Drawable Background { get; set; } = new Android.Graphics.Drawables.Drawable();
    }
}
