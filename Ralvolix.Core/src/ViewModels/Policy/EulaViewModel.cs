/*
 * Gives the shared policy screen a EULA-specific accept step by passing its dependencies to
 * PolicyViewModel and sending acceptance through the user client. It also declares two small data
 * holders: PolicyResult carries an accepted flag, and PolicyParam carries a URL and a read-only
 * flag.
 */
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Responses;
using Ralvolix.Core.Interfaces;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.ViewModels.Policy
{
    public class EulaViewModel : PolicyViewModel
    {
        private readonly ISessionService _sessionService;
        private readonly IUserClient _userClient;
        private readonly IWrapperHelperService _wrapperHelperService;
        public EulaViewModel(ILoggerFactory logFactory,
            IMvxNavigationService navigationService,
            ISessionService sessionService,
            IUserClient userClient,
            IConnectivity connectivity,
            IWrapperHelperService wrapperHelperService) : base(logFactory, navigationService,sessionService,connectivity, wrapperHelperService)
        {
            _wrapperHelperService = wrapperHelperService;
            _sessionService = sessionService;
            _userClient = userClient;
        }

        /// <summary>
        /// Returns the user client's EULA acceptance task without awaiting it, so the caller sees
        /// its response and any fault directly.
        /// </summary>
        protected override Task<PolicyAcceptResposne> AcceptAction()
        {
            return _userClient.AcceptEula();
        }
    }

    public class PolicyResult
    {
        public bool Accepted { get; set; }
    }

    public class PolicyParam
    {
        public string Url { get; set; }
        
        public bool ReadOnly { get; set; }
    }
}
