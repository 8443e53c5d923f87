/*
 * Base for screens that show a policy page in a web view and let the user accept or decline it;
 * each subclass supplies AcceptAction, the call that records acceptance. Prepare takes the
 * PolicyParam, and its ReadOnly flag chooses between accept/decline buttons and a back button
 * alone. PageNavigatedAction updates the view's state after each page load. Accepting closes the
 * screen with a PolicyResult whose Accepted is true. Declining or going back returns to the
 * wrapper with DeclinedAgreements when WrapperData.IsWrapper is set; otherwise it leaves through
 * the session or navigation service.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Data;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.ViewModels.Base;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using AsyncCommand = Xamarin.CommunityToolkit.ObjectModel.AsyncCommand;
using IConnectivity = Xamarin.Essentials.Interfaces.IConnectivity;

namespace Ralvolix.Core.ViewModels.Policy
{
    public abstract class PolicyViewModel : BaseNavigationViewModel<PolicyParam, PolicyResult>
    {
        private readonly ISessionService _sessionService;
        private readonly IConnectivity _connectivity;
        private readonly IWrapperHelperService _wrapperHelperService;
        
        /// <summary>
        /// Both the offline path and the failed-acceptance path use this; the view shows the
        /// popups.
        /// </summary>
        private readonly MvxInteraction<BasePopupAction> _errorInteraction = new MvxInteraction<BasePopupAction>();

        #region ViewProperties
        private bool _acceptEnabled;
        private bool _showBackButton;
        private bool _webviewHasNavStack;
        #endregion

        #region Properties

        public PolicyParam Parameter { get; private set; }
        public bool ShowButtons { get; private set; }
        #endregion
        #region Constructors
        protected PolicyViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService, ISessionService sessionService, IConnectivity connectivity, IWrapperHelperService wrapperHelperService)
            : base(logFactory, navigationService)
        {
            _sessionService = sessionService;
            _connectivity = connectivity;
            _wrapperHelperService = wrapperHelperService;
            // Outside the wrapper, declining ends the session and goes to login.
            DeclineCommand = new Command(() =>
            {
                if (WrapperData.IsWrapper)
                    wrapperHelperService.ReturnToWrapper(false, EWrapperError.DeclinedAgreements);
                else
                    _sessionService.EndSessionAndGoToLogin();
            });
            AcceptCommand = new AsyncCommand(async () =>
            {
                // Without internet access AcceptAction is never called; the user sees the
                // no-connection popup and the screen stays open.
                if (_connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    Log.LogError("Failed to send policy acceptance");
                    _errorInteraction.Raise(new BasePopupAction()
                    {
                        Title = TextSource.GetText("NoConnectionTitle"),
                        Message = TextSource.GetText("NoConnectionMessage"),
                        Confirm = TextSource.GetText("NoConnectionConfirm"),
                    });   
                    return;
                }
                PolicyAcceptResposne response = await AcceptAction();
                // Only a response with IsError false closes the screen; otherwise the response's
                // ErrorMessage is shown, or the generic unexpected-error text when that message is
                // null.
                if (response.IsError == false)
                    await NavigationService.Close(this, new PolicyResult() {Accepted = true});
                else
                {
                    Log.LogError("Failed to send policy acceptance");
                    _errorInteraction.Raise(new BasePopupAction()
                    {
                        Title = TextSource.GetText("ErrorTitle"),
                        Message = response.ErrorMessage ?? TextSource.GetText("UnexpectedError"),
                        Confirm = TextSource.GetText("ErrorConfirm"),
                    });
                }
            });
            // Inside the wrapper, back is handled the same way as declining; otherwise it closes
            // the screen without a result.
            BackCommand = new AsyncCommand(async () => {
                if (WrapperData.IsWrapper)
                    wrapperHelperService.ReturnToWrapper(false, EWrapperError.DeclinedAgreements);
                else
                    await NavigationService.Close(this);
            });
            PageNavigatedCommand = new Command<WebNavigatedEventArgs>(PageNavigatedAction);

        }
        #endregion
        #region Command  & Properties Assignments
        
        public IMvxInteraction<BasePopupAction> ErrorInteraction => _errorInteraction;

        public ICommand DeclineCommand { get; }
        public ICommand AcceptCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand PageNavigatedCommand { get; }
        
        

        #endregion

        #region ViewProperties

        public bool AcceptEnabled
        {
            get => _acceptEnabled;
            set => SetProperty(ref _acceptEnabled, value);
        }
        
        public bool ShowBackButton
        {
            get => _showBackButton;
            set => SetProperty(ref _showBackButton, value);
        }
        
        public bool WebViewHasNavStack
        {
            get => _webviewHasNavStack;
            set => SetProperty(ref _webviewHasNavStack, value);
        }
        #endregion
        /// <summary>
        /// Read-only mode hides the buttons and shows the back button from the start.
        /// </summary>
        public override void Prepare(PolicyParam parameter)
        {
            Parameter = parameter;
            ShowButtons = !parameter.ReadOnly;
            ShowBackButton = parameter.ReadOnly;
        }

        /// <summary>
        /// WebViewHasNavStack is true whenever the loaded URL differs from the starting Url. When
        /// the policy must be accepted, the back button appears only after the user leaves the
        /// starting page. AcceptEnabled becomes true on the first successful load and is never set
        /// back to false here.
        /// </summary>
        private void PageNavigatedAction(WebNavigatedEventArgs e)
        {
            WebViewHasNavStack = e.Url != Parameter.Url;
            if (!Parameter.ReadOnly)
                ShowBackButton = e.Url != Parameter.Url;
            if (!AcceptEnabled)
                AcceptEnabled = e.Result == WebNavigationResult.Success;
        }
        protected abstract Task<PolicyAcceptResposne> AcceptAction();

#nullable enable
        /// <summary>
        /// The text set is keyed by nameof(PolicyViewModel), so every subclass reads the same
        /// localized strings.
        /// </summary>
        public override IMvxLanguageBinder TextSource => new MvxLanguageBinder("Ralvolix.Core", nameof(PolicyViewModel));
#nullable restore
    }
}
