/*
 * Backs the profile hub screen, where five async commands open sub-screens and one command logs
 * out. All five navigation commands share a single IsBusy flag, so while one navigation is pending
 * none of them can run. Logout does not end the session itself. It raises a confirmation request
 * to the view through an interaction and ends the session only when the view's callback reports
 * that the user confirmed.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.Healthcare;
using Ralvolix.Core.ViewModels.Notifications;
using Ralvolix.Core.ViewModels.PersonalNotes;
using Ralvolix.Core.ViewModels.ProfileInformation;
using Ralvolix.Core.ViewModels.Support;
using Microsoft.Extensions.Logging;

using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Ralvolix.Core.ViewModels.Profile
{
    public class ProfileViewModel : BaseNavigationViewModel
    {

        private readonly ISessionService _sessionService;

        private bool _isBusy;
        
        public ProfileViewModel(ILoggerFactory logFactory,
                    IMvxNavigationService navigationService,
                    ISessionService sessionService
                    ) : base(logFactory, navigationService)
        {
            _sessionService = sessionService;

            // Each command's can-execute check reads IsBusy, so the commands stay enabled only
            // while no ProfileNavigate call is in progress.
            GoToNotificationsCommand = new AsyncCommand(ProfileNavigate<NotificationsViewModel>,
                                                        (_) => !IsBusy);
            GoToSupportCommand = new AsyncCommand(ProfileNavigate<SupportViewModel>,
                                                        (_) => !IsBusy);
            GoToNotesCommand = new AsyncCommand(ProfileNavigate<PersonalNotesViewModel>,
                                                        (_) => !IsBusy);
            GoToProfileInfo = new AsyncCommand(ProfileNavigate<ProfileInformationViewModel>,
                                                        (_) => !IsBusy);
            GoToHealthcare = new AsyncCommand(ProfileNavigate<HealthcareViewModel>,
                                                        (_) => !IsBusy);

            LogoutCommand = new Command(LogoutAction);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set 
            { 
                // The callback makes every navigation command re-query its can-execute state, so
                // bound buttons enable and disable as the flag flips; any new command gated on
                // IsBusy must also be added here.
                SetProperty(ref _isBusy, value, () => {
                    GoToNotificationsCommand.RaiseCanExecuteChanged();
                    GoToSupportCommand.RaiseCanExecuteChanged();
                    GoToNotesCommand.RaiseCanExecuteChanged();
                    GoToProfileInfo.RaiseCanExecuteChanged();
                    GoToHealthcare.RaiseCanExecuteChanged();
                }); 
            }
        }

        /// <summary>
        /// Sets the busy flag before awaiting the navigation and clears it afterwards, so repeated
        /// taps during a pending navigation are refused by the commands' can-execute checks.
        /// </summary>
        private async Task ProfileNavigate<TViewModel>()
                    where TViewModel : IMvxViewModel
        {
            IsBusy = true;
            await NavigationService.Navigate<TViewModel>();
            IsBusy = false;
        }

        public IAsyncCommand GoToNotificationsCommand { get; }

        public IAsyncCommand GoToSupportCommand { get; }

        public IAsyncCommand GoToNotesCommand { get; }

        public IAsyncCommand GoToProfileInfo { get; }

        public IAsyncCommand GoToHealthcare { get; }

        public ICommand LogoutCommand { get; }

        /// <summary>
        /// The view subscribes to this interaction to show the logout popup; the view model only
        /// supplies the texts and a callback.
        /// </summary>
        private readonly MvvmCross.ViewModels.MvxInteraction<ViewModels.Base.BaseConfirmAction> _logOutInteraction = new();
        public MvvmCross.ViewModels.IMvxInteraction<ViewModels.Base.BaseConfirmAction> LogOutInteraction => _logOutInteraction;

        /// <summary>
        /// Asks the session service on every read and raises no change notification of its own.
        /// </summary>
        public bool IsPatient => _sessionService.IsPatientUser();

        private void LogoutAction()
        {
            var title = TextSource.GetText("LogoutPopupTitle");
            var message = TextSource.GetText("LogoutConfirmMsg");
            var confirm = TextSource.GetText("LogoutConfirm");
            var cancel = TextSource.GetText("LogoutCancel");

            // The view calls ConfirmCallback with the user's choice: true ends the session and
            // goes to login, and false leaves everything unchanged.
            var request = new BaseConfirmAction
            {
                ConfirmCallback = async (ok) =>
                {
                    if (ok)
                    {
                        await _sessionService.EndSessionAndGoToLogin();
                    }
                },
                Title = title,
                Message = message,
                Confirm = confirm,
                Cancel = cancel
            };

            _logOutInteraction.Raise(request);

        }
    }
}
