/*
 * Forgot-password page that focuses an empty username field on appearing, routes the hardware back
 * button to the view model, and enables vertical scrolling only while the username field has
 * focus.
 */
using Ralvolix.Core.Extensions;
using Ralvolix.Core.ViewModels.ForgotPassword;
using Ralvolix.UI.Controls;

using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile), MvxContentPagePresentation]
    public partial class ForgotPasswordPage : BaseContentPage<ForgotPasswordViewModel>
    {
        public ForgotPasswordPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The focus handlers read ViewModel, so they are attached only once it has been set.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetupEntryListeners();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (string.IsNullOrEmpty(UsernameEntry?.ChildEntry?.Text))
                UsernameEntry?.ChildEntry?.Focus();
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.BackCommand.ExecuteAsync();
            // Returning true stops the default back navigation and leaves it to BackCommand, which
            // is started but not awaited.
            return true;
        }

        private void SetupEntryListeners()
        {
            UsernameEntry.ChildEntry.Unfocused += (_, _) => ScrollView.Orientation = ScrollOrientation.Neither;
            // Focusing the field clears the invalid mark and resets the status, so an earlier
            // error is hidden while the user edits.
            UsernameEntry.ChildEntry.Focused += (_, _) =>
            {
                ViewModel.Username.IsValid = true;
                ScrollView.Orientation = ScrollOrientation.Vertical;
                ViewModel.Status = PasswordResetStatus.Default;
            };
        }
    }
}
