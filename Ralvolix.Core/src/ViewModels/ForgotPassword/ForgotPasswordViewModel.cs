/*
 * Runs the password reset screen. Submit checks the username with its validation rule, then sends
 * it to the authentication client's reset request. Status goes from Default to Processing, then to
 * Sent or Failed by the response's error flag, and the page shows that state.
 */
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.Validation;
using Ralvolix.Core.ViewModels.Base;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using Xamarin.CommunityToolkit.ObjectModel;

namespace Ralvolix.Core.ViewModels.ForgotPassword
{
    /// <summary>
    /// States of the reset request as the page shows them; Default until the first submit.
    /// </summary>
    public enum PasswordResetStatus
    {
        Default,
        Processing,
        Sent,
        Failed
    }

    /// <summary>
    /// Asks the portal to send a password reset for the entered username.
    /// </summary>
    public class ForgotPasswordViewModel : BaseNavigationViewModel
    {
        private readonly IAuthenticationClient _authenticationClient;

        private PasswordResetStatus _status;

        public ForgotPasswordViewModel(IMvxNavigationService navigationService, ILoggerFactory logFactory, IAuthenticationClient authenticationClient)
            : base(logFactory, navigationService)
        {
            _authenticationClient = authenticationClient;

            Username = new ValidatableObject<string>();
            Username.Validations.Add(new UsernameValidationRule());

            BackCommand = new AsyncCommand(async () => await NavigationService.Close(this));
            // allowsMultipleExecutions false keeps a second tap from starting another request
            // while one is awaited.
            SubmitCommand = new AsyncCommand(Submit, _ => Status != PasswordResetStatus.Processing, allowsMultipleExecutions: false);
        }

        public IAsyncCommand BackCommand { get; }
        public IAsyncCommand SubmitCommand { get; }

        public ValidatableObject<string> Username { get; }

        public PasswordResetStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        private async Task Submit()
        {
            // An invalid username is marked on the entry and nothing is sent.
            if (!Username.Validate())
                return;

            Status = PasswordResetStatus.Processing;
            var response = await _authenticationClient.RequestReset(Username.Value);
            if (response.IsError)
                Log.LogWarning("Password reset request failed {Error}", response.Error);

            // An error response gives Failed and anything else gives Sent; the error text is only
            // logged, not shown.
            Status = response.IsError ? PasswordResetStatus.Failed : PasswordResetStatus.Sent;
        }
    }
}
