/*
 * Backs a support screen with busy-guarded commands that close it or open the tutorial, regulatory
 * and policy pages, plus commands that open the support web page and start a support email. Each
 * navigation helper sets IsBusy before it awaits and clears it afterwards. The IsBusy setter
 * re-evaluates the can-execute of the guarded async commands, so their buttons disable while a
 * navigation is pending. For email, EmailAction raises a confirmation interaction for the view.
 * Only a confirmed answer calls EmailAsync, which writes a diagnostic text attachment through
 * GenerateSupportData and hands the message to the email composer.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.Policy;
using Ralvolix.Core.ViewModels.Tutorial;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Ralvolix.Core.ViewModels.Support
{
    public class SupportViewModel : BaseNavigationViewModel
    {
        /// <summary>
        /// Raised by EmailAction so the bound view can show the confirm prompt; the view answers
        /// through the action's ConfirmCallback.
        /// </summary>
        readonly MvxInteraction<BaseConfirmAction> _emailInteraction = new MvxInteraction<BaseConfirmAction>();
        private readonly IBrowser _browser;
        private readonly IEmail _email;
        private readonly ILogger<SupportViewModel> _logger;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IAppInfo _appInfo;
        private readonly ISessionService _sessionService;
        private readonly IFileSystem _fileSystem;
        private readonly IReaderService _readerService;
        /// <summary>
        /// Cache subfolder for diagnostic attachments, derived from the file system's cache
        /// directory at the end of the constructor.
        /// </summary>
        private readonly string _emailAttachmentsPath;

        public SupportViewModel(
            ILoggerFactory logFactory,
            IBrowser browser,
            IEmail email,
            IMvxNavigationService navigationService,
            IDeviceInfo deviceInfo,
            IAppInfo appInfo,
            ISessionService sessionService,
            IFileSystem fileSystem,
            IReaderService readerService
        ) : base(logFactory, navigationService)
        {
            _browser = browser;
            _email = email;
            _logger = logFactory.CreateLogger<SupportViewModel>();
            _deviceInfo = deviceInfo;
            _appInfo = appInfo;
            _sessionService = sessionService;
            _fileSystem = fileSystem;
            _readerService = readerService;

            // These predicates read IsBusy, so the commands only refresh when the IsBusy setter
            // raises can-execute changes.
            BackCommand = new AsyncCommand(BackAction, _ => !IsBusy);
            GoToTutorialCommand = new AsyncCommand(SupportNavigate<TutorialViewModel>, _ => !IsBusy);
            GoToRegulatoryCommand = new AsyncCommand(SupportNavigate<RegulatoryInfo.RegulatoryInfoViewModel>, _ => !IsBusy);
            GoToEula = new AsyncCommand(EulaAction, _ => !IsBusy);
            GoToPrivacyPolicy = new AsyncCommand(PrivacyPolicyAction, _ => !IsBusy);
            // WebLinkCommand and EmailCommand have no busy guard and are not refreshed when IsBusy
            // changes.
            WebLinkCommand = new Command(WebLinkCommandAction);
            EmailCommand = new Command(EmailAction);
            _emailAttachmentsPath = Path.Join(_fileSystem.CacheDirectory, "SupportEmailAttachments");
        }

        /// <summary>
        /// IsBusy is set before the close is awaited, so the guarded commands cannot fire again
        /// while the screen is closing.
        /// </summary>
        private async Task BackAction()
        {
            IsBusy = true;
            await NavigationService.Close(this);
            IsBusy = false;
        }

        private  bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // The callback runs only when the stored value actually changes, so assigning the
                // same value twice does not re-raise can-execute.
                SetProperty(ref _isBusy, value, () =>
                {
                    BackCommand.RaiseCanExecuteChanged();
                    GoToTutorialCommand.RaiseCanExecuteChanged();
                    GoToRegulatoryCommand.RaiseCanExecuteChanged();
                    GoToEula.RaiseCanExecuteChanged();
                    GoToPrivacyPolicy.RaiseCanExecuteChanged();
                });
            }
        }

        /// <summary>
        /// Navigates to a parameterless view model while IsBusy is held, and releases it once the
        /// awaited navigation completes.
        /// </summary>
        private async Task SupportNavigate<TViewModel>()
            where TViewModel : IMvxViewModel
        {
            IsBusy = true;
            await NavigationService.Navigate<TViewModel>();
            IsBusy = false;
        }

        /// <summary>
        /// Opens a policy page in read-only mode for the given link, with the same busy hold as
        /// SupportNavigate.
        /// </summary>
        private async Task PolicyNavigate<TViewModel>(string policyUrl)
            where TViewModel : IMvxViewModel<PolicyParam>
        {
            IsBusy = true;
            await NavigationService.Navigate<TViewModel, PolicyParam>(
                new PolicyParam
                {
                    Url = policyUrl,
                    ReadOnly = true
                });
            IsBusy = false;
        }

        public IAsyncCommand BackCommand { get; }
        public IAsyncCommand GoToTutorialCommand { get; }
        public IAsyncCommand GoToRegulatoryCommand { get; }
        public IAsyncCommand GoToEula { get; }
        public IAsyncCommand GoToPrivacyPolicy { get; }

        public System.Windows.Input.ICommand WebLinkCommand { get; set; }
        public System.Windows.Input.ICommand EmailCommand { get; set; }

        public IMvxInteraction<BaseConfirmAction> EmailInteraction => _emailInteraction;

        private async Task EulaAction()
        {
            // The link is read from the session's user data when the command runs, not when the
            // view model is built.
            await PolicyNavigate<EulaViewModel>(_sessionService.UserData.AppEulaLink);

        }
        private async Task PrivacyPolicyAction()
        {
            await PolicyNavigate<PrivacyPolicyViewModel>(_sessionService.UserData.AppPrivacyLink);
        }

        /// <summary>
        /// Opens the fixed support page in the system-preferred browser.
        /// </summary>
        private async void WebLinkCommandAction()
        {
            var url = "https://www.test-support.example/support/";
            await _browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
        }

        /// <summary>
        /// The prompt text is a format string whose {0} receives the support address; a missing
        /// message falls back to empty so string.Format is never handed a null format.
        /// </summary>
        private void EmailAction()
        {
            var emailAddress = "support@test-support.example";

            var title = TextSource.GetText("EmailAlertTitle");
            var message = TextSource.GetText("EmailAlertMessage") ?? string.Empty;
            var confirmMessage = TextSource.GetText("EmailAlertConfirm");
            var cancelMessage = TextSource.GetText("EmailAlertCancel");
            var notifyTask = new BaseConfirmAction
            {
                ConfirmCallback = async (ok) =>
                {

                    // A declined prompt does nothing; only a confirmed one composes the email.
                    if (ok)
                    {
                        await EmailAsync(emailAddress);
                    }

                },
                Title = title,
                Message = string.Format(message, emailAddress),
                Confirm = confirmMessage,
                Cancel = cancelMessage
            };

            // Nothing is sent here; the view decides by invoking ConfirmCallback.
            _emailInteraction.Raise(notifyTask);
        }

        private async Task<EmailAttachment> GenerateSupportData()
        {
            //Generates a local text file containing app, device and / or reader diagnostic data to be sent as an email attachment for customer support purposes
            var deviceModel = _deviceInfo.Model;
            var deviceOS = $"Device OS: {_deviceInfo.Platform}\n";
            var deviceOSVersion = $"Device OS Version: {_deviceInfo.Version}\n";
            var appVersionAndBuild = $"App Version + Build: {_appInfo.Version} ({_appInfo.BuildString})\n";
            var readerVersion = await _readerService.GetReaderVersion();
            // One line per field, each ending in \n, in this order: model, OS, OS version, app
            // version with build, reader version, then the signed-in username.
            var data = $"Device Model: {deviceModel}\n{deviceOS}{deviceOSVersion}{appVersionAndBuild}" +
                       $"Reader Version: {readerVersion}\n" +
                       $"Authenticated User's ID: {_sessionService.Username}\n";

            if (!Directory.Exists(_emailAttachmentsPath)) // make sure directory exists
                Directory.CreateDirectory(_emailAttachmentsPath);

            // DateTime.UnixEpoch.Ticks is a fixed value, so every call builds the same path and
            // File.WriteAllTextAsync replaces the earlier file.
            var attachmentPath = Path.Join(_emailAttachmentsPath,
                    $"diagnostic_data_{DateTime.UnixEpoch.Ticks.ToString()}.txt");
            await File.WriteAllTextAsync(attachmentPath, data);

            return new EmailAttachment(attachmentPath);
        }

        /// <summary>
        /// Subject and body default to empty because EmailAction passes only the address. The
        /// attachment is generated inside the try, so a failure while writing the file is logged
        /// the same way as a composer failure.
        /// </summary>
        private async Task EmailAsync(string toAddress, string subject = "", string message = "")
        {
            try
            {
                EmailMessage toSend = new EmailMessage
                {
                    Subject = subject,
                    Body = message,
                    To = new System.Collections.Generic.List<string> { toAddress },
                    Attachments = new System.Collections.Generic.List<EmailAttachment> { await GenerateSupportData() }
                };

                await _email.ComposeAsync(toSend);
            }
            catch (Xamarin.Essentials.FeatureNotSupportedException fbsEx)
            {
                // Neither catch rethrows, so the confirm callback finishes normally after logging.
                _logger.LogError(fbsEx, "Email Client not installed / Android Permission not set");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception thrown trying to open email client");
            }
        }
    }
}
