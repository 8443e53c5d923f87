/*
 * Backs the tutorial screen with two async commands, back navigation and opening a link in the
 * system browser. Both share the IsBusy flag, so neither command can start while the other is
 * running.
 */
using Ralvolix.Core.ViewModels.Base;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.ViewModels.Tutorial
{
    public class TutorialViewModel : BaseNavigationViewModel
    {
        private readonly IBrowser _browser;
        private bool _isBusy;


        public TutorialViewModel(ILoggerFactory logFactory,
            IMvxNavigationService navigationService,
            IBrowser browser)
            : base(logFactory, navigationService)
        {

            _browser = browser;

            // The canExecute lambda ignores its argument and only checks IsBusy.
            BackCommand = new AsyncCommand(BackAction, canExecute: (_) => !IsBusy);

            OpenBrowserCommand = new AsyncCommand<string>(OpenBrowserAction, canExecute: (_) => !IsBusy);
        }

        private async Task OpenBrowserAction(string url)
        {
            IsBusy = true;
            await _browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
            IsBusy = false;
        }

        public bool IsBusy
        {
            get => _isBusy;
            // The callback runs when the value changes, so both commands re-check CanExecute and
            // their buttons enable or disable together.
            set => SetProperty(ref _isBusy, value, () =>
            {
                OpenBrowserCommand.RaiseCanExecuteChanged();
                BackCommand.RaiseCanExecuteChanged();
            });
        }

        public IAsyncCommand BackCommand { get; }
        public IAsyncCommand<string> OpenBrowserCommand { get; }

        private async Task BackAction()
        {
            IsBusy = true;
            await NavigationService.Close(this);
            IsBusy = false;
        }
    }
}
