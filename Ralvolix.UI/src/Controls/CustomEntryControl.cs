using System.Windows.Input;
using Xamarin.Forms;

namespace Ralvolix.UI.Controls
{
    /// <summary>
    /// An entry drawn by its control template; the template's entry ("ChildEntry") binds its text,
    /// keyboard, return key and password mode to these properties, and its colours and icons follow
    /// IsValid and IsPasswordVisible.
    /// </summary>
    public class CustomEntryControl : CustomEntryBaseControl
    {
        /// <summary>
        /// Two-way by default, so typing in the template's entry reaches the bound value.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomEntryControl), string.Empty, BindingMode.TwoWay);
        /// <summary>
        /// Valid until told otherwise, so a new entry is not drawn in the error colour.
        /// </summary>
        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(CustomEntryControl), true);
        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(CustomEntryControl), false);
        public static readonly BindableProperty IsPasswordVisibleProperty =
            BindableProperty.Create(nameof(IsPasswordVisible), typeof(bool), typeof(CustomEntryControl), false);
        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(CustomEntryControl), Keyboard.Default);
        public static readonly BindableProperty ReturnCommandProperty =
            BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(CustomEntryControl));
        public static readonly BindableProperty ReturnTypeProperty =
            BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(CustomEntryControl), ReturnType.Default);
        public static readonly BindableProperty ImageTappedCommandProperty =
            BindableProperty.Create(nameof(ImageTappedCommand), typeof(ICommand), typeof(CustomEntryControl));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }

        public bool IsPasswordVisible
        {
            get => (bool)GetValue(IsPasswordVisibleProperty);
            set => SetValue(IsPasswordVisibleProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        public ICommand ReturnCommand
        {
            get => (ICommand)GetValue(ReturnCommandProperty);
            set => SetValue(ReturnCommandProperty, value);
        }

        public ReturnType ReturnType
        {
            get => (ReturnType)GetValue(ReturnTypeProperty);
            set => SetValue(ReturnTypeProperty, value);
        }

        public ICommand ImageTappedCommand
        {
            get => (ICommand)GetValue(ImageTappedCommandProperty);
            set => SetValue(ImageTappedCommandProperty, value);
        }

        /// <summary>
        /// The template's entry, as ChildEntry.
        /// </summary>
        public Entry Entry => ChildEntry;
    }
}
