/*
 * Declares a ContentView with three bindable properties for text, icon source and border color.
 * Each CLR property reads and writes only through GetValue and SetValue, so bindings and styles
 * see every change. All three register as two-way, so a bound source is updated when the control
 * changes the value.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Ralvolix.UI.Controls
{
    public class SelectorFrameControl : ContentView
    {
        /// <summary>
        /// The default is an empty string rather than null, so FrameText reads as empty until set;
        /// FrameIconSource below works the same way.
        /// </summary>
        public static readonly BindableProperty FrameTextProperty =
            BindableProperty.Create("FrameText", typeof(string), typeof(SelectorFrameControl), string.Empty, BindingMode.TwoWay);
        
        public static readonly BindableProperty FrameIconSourceProperty =
            BindableProperty.Create("FrameIconSource", typeof(string), typeof(SelectorFrameControl), string.Empty, BindingMode.TwoWay);

        /// <summary>
        /// Defaults to black when no color is set or bound.
        /// </summary>
        public static readonly BindableProperty FrameBorderColorProperty =
            BindableProperty.Create("FrameBorderColor", typeof(Color), typeof(SelectorFrameControl), Color.Black, BindingMode.TwoWay);

        public string FrameText
        {
            get => (string)GetValue(FrameTextProperty);
            set => SetValue(FrameTextProperty, value);
        }

        public string FrameIconSource
        {
            get => (string)GetValue(FrameIconSourceProperty);
            set => SetValue(FrameIconSourceProperty, value);
        }

        public Color FrameBorderColor
        {
            get => (Color)GetValue(FrameBorderColorProperty);
            set => SetValue(FrameBorderColorProperty, value);
        }

        public SelectorFrameControl()
        {
        }

        /// <summary>
        /// Only forwards to the base; CallerMemberName supplies the caller's member name when none
        /// is passed.
        /// </summary>
        protected override void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanging(propertyName);
        }
    }
}
