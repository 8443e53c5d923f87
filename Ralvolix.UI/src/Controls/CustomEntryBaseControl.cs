/*
 * Base view for a templated text entry. It stores placeholder text, an icon source and three
 * colors as bindable properties. After a ControlTemplate is applied, it looks up the template's
 * Entry so other code can reach it through ChildEntry. The class stores the bindable values but
 * reads none of them itself.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Ralvolix.UI.Controls
{
    public class CustomEntryBaseControl : ContentView
    {

        #region Bindable properties

        /// <summary>
        /// Both string properties default to an empty string; the colors default to Gray for the
        /// placeholder and Black for the text and the border.
        /// </summary>
        public static readonly BindableProperty PlaceholderTextProperty =
        BindableProperty.Create(nameof(PlaceholderText), typeof(string), typeof(CustomEntryBaseControl), string.Empty);
        public static readonly BindableProperty IconSourceProperty =
        BindableProperty.Create(nameof(IconSource), typeof(string), typeof(CustomEntryBaseControl), string.Empty);
        public static readonly BindableProperty PlaceholderTextColorProperty =
        BindableProperty.Create(nameof(PlaceholderTextColor), typeof(Color), typeof(CustomEntryBaseControl), Color.Gray);
        public static readonly BindableProperty TextColorProperty =
        BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(CustomEntryBaseControl), Color.Black);
        public static readonly BindableProperty BorderColorProperty =
        BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CustomEntryBaseControl), Color.Black);

        #endregion
        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }
        public string IconSource
        {
            get { return (string)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }
        public Color PlaceholderTextColor
        {
            get { return (Color)GetValue(PlaceholderTextColorProperty); }
            set { SetValue(PlaceholderTextColorProperty, value); }
        }
        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }
        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
        #region Properties
        /// <summary>
        /// Null until a template has been applied. It stays null afterwards if the template has no
        /// element named ChildEntry, or if that element is not an Entry.
        /// </summary>
        public Entry ChildEntry { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// Adds nothing to the base behaviour; it only forwards the notification.
        /// </summary>
        protected override void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanging(propertyName);

        }
        #endregion
        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs again each time a template is applied, so the reference always points into the
            // current template.
            ChildEntry = GetTemplateChild("ChildEntry") as Entry;
        }

    }
}
