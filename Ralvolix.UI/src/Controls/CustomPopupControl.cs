/*
 * Exposes the texts and commands of a framed popup as bindable properties for its control template
 * to read. The class draws nothing itself; the template binds its title and message labels and its
 * confirm and cancel buttons to these values. Each text defaults to an empty string and each
 * command defaults to null. The wrappers go through SetValue, so a value set in code or through a
 * binding reaches the template the same way.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Ralvolix.UI.Controls
{
    /// <summary>
    /// A framed popup whose content comes from its control template; the template binds its
    /// title, message and two buttons to these properties.
    /// </summary>
    public class CustomPopupControl : Frame
    {
        /// <summary>
        /// Uses one-way binding by default, so a view model value flows into the popup but is never
        /// written back.
        /// </summary>
        public static readonly BindableProperty PopupTitleLabelTextProperty =
            BindableProperty.Create(nameof(PopupTitleLabelText), typeof(string), typeof(CustomPopupControl), string.Empty);
        public static readonly BindableProperty PopupMessageLabelTextProperty =
            BindableProperty.Create(nameof(PopupMessageLabelText), typeof(string), typeof(CustomPopupControl), string.Empty);
        public static readonly BindableProperty PopupConfirmButtonTextProperty =
            BindableProperty.Create(nameof(PopupConfirmButtonText), typeof(string), typeof(CustomPopupControl), string.Empty);
        /// <summary>
        /// The template hides the cancel button while this text is null or empty.
        /// </summary>
        public static readonly BindableProperty PopupCancelButtonTextProperty =
            BindableProperty.Create(nameof(PopupCancelButtonText), typeof(string), typeof(CustomPopupControl), string.Empty);
        /// <summary>
        /// Stays null until bound; a button bound to a null command does nothing when it is tapped.
        /// </summary>
        public static readonly BindableProperty ConfirmButtonCommandProperty =
            BindableProperty.Create(nameof(ConfirmButtonCommand), typeof(ICommand), typeof(CustomPopupControl));
        /// <summary>
        /// Like the confirm command, a null value leaves the cancel button without an action.
        /// </summary>
        public static readonly BindableProperty CancelButtonCommandProperty =
            BindableProperty.Create(nameof(CancelButtonCommand), typeof(ICommand), typeof(CustomPopupControl));

        public string PopupTitleLabelText
        {
            get => (string)GetValue(PopupTitleLabelTextProperty);
            set => SetValue(PopupTitleLabelTextProperty, value);
        }

        public string PopupMessageLabelText
        {
            get => (string)GetValue(PopupMessageLabelTextProperty);
            set => SetValue(PopupMessageLabelTextProperty, value);
        }

        public string PopupConfirmButtonText
        {
            get => (string)GetValue(PopupConfirmButtonTextProperty);
            set => SetValue(PopupConfirmButtonTextProperty, value);
        }

        public string PopupCancelButtonText
        {
            get => (string)GetValue(PopupCancelButtonTextProperty);
            set => SetValue(PopupCancelButtonTextProperty, value);
        }

        public ICommand ConfirmButtonCommand
        {
            get => (ICommand)GetValue(ConfirmButtonCommandProperty);
            set => SetValue(ConfirmButtonCommandProperty, value);
        }

        public ICommand CancelButtonCommand
        {
            get => (ICommand)GetValue(CancelButtonCommandProperty);
            set => SetValue(CancelButtonCommandProperty, value);
        }
    }
}
