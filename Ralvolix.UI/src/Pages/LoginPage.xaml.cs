using Ralvolix.Core.ViewModels.Login;

using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [MvxContentPagePresentation(NoHistory = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    /// <summary>
    /// <see cref="LoginViewModel"/> page code behind.
    /// </summary>
    public partial class LoginPage : MvxContentPage<LoginViewModel>
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Listeners are wired here rather than in the constructor because every handler
        /// dereferences ViewModel, which is only available once this override runs.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            //Initialize entry listeners
            this.SetupEntryListeners();
        }

        #region Entry Listeners
        /// <summary>
        /// Handles for focusing/unfocusing entries and validates
        /// users input.
        /// </summary>
        private void SetupEntryListeners()
        {
            //EMAIL
            UsernameEntry.ChildEntry.Focused += (_, __) =>
            {
                //Enables redrawing of keyboard when switching between keyboards
                //(I.e username keyboard - password numerical keyboard, does not change)
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
                // The soft input mode is set on Application.Current, so it is app-wide and stays
                // in effect after this page is left until another handler changes it.
                ResetEmailValueAndBools();
            };

            // Validation runs only on leaving the field, so the error state for a value is shown
            // after the user moves away, not while typing.
            UsernameEntry.ChildEntry.Unfocused += (_, __) =>
            {
                //On unfocus run checks
                ViewModel.Username.Validate();

                //Disables redrawing of keyboard when switiching between keyboards
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
            };

            //PASSWORD
            PasswordEntry.ChildEntry.Focused += (_, __) =>
            {
                //Enables redrawing of keyboard when switching between keyboards
                //(I.e username keyboard - password numerical keyboard, does not change)
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
                ResetPasswordValueAndBools();
            };

            PasswordEntry.ChildEntry.Unfocused += (_, __) =>
            {
                //On unfocus run checks
                ViewModel.Password.Validate();

                //Disables redrawing of keyboard when switiching between keyboards
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
            };
        }

        /// <summary>
        /// Used on email entry gotfocus to remove red border.
        /// </summary>
        private void ResetEmailValueAndBools()
        {
            // Setting IsValid to true hides the field's error state while the user edits, and the
            // next unfocus validates it again.
            ViewModel.Username.IsValid = true;
            ViewModel.Status = LoginStatus.Default;
        }

        /// <summary>
        /// Used on password entry gotfocus to remove red border.
        /// </summary>
        private void ResetPasswordValueAndBools()
        {
            // Unlike the email reset, this one also clears ErrorMessage, so a status message is
            // dismissed only when the password field gains focus.
            ViewModel.Password.IsValid = true;
            ViewModel.Status = LoginStatus.Default;
            ViewModel.ErrorMessage = null;
        }
        #endregion
    }
}
