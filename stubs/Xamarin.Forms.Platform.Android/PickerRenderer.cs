// Stand-in for Xamarin.Forms.Platform.Android (the Forms renderer host): the picker's renderer, a
// text field that shows the picker's title as hint and its selected item as text.
using System.ComponentModel;
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                    SetNativeControl(new EditText(Context));
                UpdateText();
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Picker.SelectedIndexProperty.PropertyName || e.PropertyName == Picker.TitleProperty.PropertyName ||
                e.PropertyName == Picker.ItemsSourceProperty.PropertyName)
                UpdateText();
        }

        private void UpdateText()
        {
            var picker = Element;
            Control.Hint = picker.Title;
            Control.Text = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : null;
        }
    }
}
