/*
 * Privacy policy screen that takes its page, button and navigation behaviour from PolicyViewModel
 * and only decides how acceptance is recorded.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.ViewModels.Base;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.ViewModels.Policy
{
    public class PrivacyPolicyViewModel : PolicyViewModel
    {
        private readonly ISessionService _sessionService;
        private readonly IUserClient _userClient;

        private readonly IWrapperHelperService _wrapperHelperService;

        public PrivacyPolicyViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService,
            ISessionService sessionService, IUserClient userClient, IConnectivity connectivity,
            IWrapperHelperService wrapperHelperService)
            : base(logFactory, navigationService, sessionService, connectivity, wrapperHelperService)
        {
            _wrapperHelperService = wrapperHelperService;
            _sessionService = sessionService;
            _userClient = userClient;
        }

        /// <summary>
        /// Acceptance is sent through IUserClient.AcceptPrivacyPolicy; the base class checks
        /// connectivity before this call and reads the response's IsError after it.
        /// </summary>
        protected override Task<PolicyAcceptResposne> AcceptAction()
        {
            return _userClient.AcceptPrivacyPolicy();
        }
    }
}
