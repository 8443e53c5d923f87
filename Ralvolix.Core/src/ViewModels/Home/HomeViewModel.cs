/*
 * Dashboard view model. Initialize shows the default title and message from its own texts, then
 * swaps in the portal's message of the day when one with a title arrives. The start button hands a
 * new, empty result model to the start test service.
 */
using System;
using System.Threading.Tasks;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Base;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using Xamarin.CommunityToolkit.ObjectModel;

namespace Ralvolix.Core.ViewModels.Home
{
    /// <summary>
    /// Dashboard tab: the portal's message of the day and the button that starts a test.
    /// </summary>
    public class HomeViewModel : BaseNavigationViewModel
    {
        private readonly IStartTestService _startTestService;
        private readonly IUserClient _userClient;

        private DashboardInfo _dashboard;

        public HomeViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService, IStartTestService startTestService, IUserClient userClient)
            : base(logFactory, navigationService)
        {
            _startTestService = startTestService;
            _userClient = userClient;

            // One test flow at a time: further taps are ignored while StartTest is awaited.
            StartTestCommand = new AsyncCommand(() => _startTestService.StartTest(new ApplicationResultModel()), allowsMultipleExecutions: false);
        }

        public IAsyncCommand StartTestCommand { get; }

        public DashboardInfo Dashboard
        {
            get => _dashboard;
            private set => SetProperty(ref _dashboard, value);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Without a message of the day from the portal the dashboard shows its own texts.
            Dashboard = new DashboardInfo { Title = TextSource.GetText("Title"), Message = TextSource.GetText("Message"), HasCommand = true };
            try
            {
                var motd = await _userClient.GetMotD();
                // An error response or a blank title keeps the defaults; a title with an empty
                // body is shown as it is.
                if (!motd.IsError && !string.IsNullOrWhiteSpace(motd.Title))
                    Dashboard = new DashboardInfo { Title = motd.Title, Message = motd.Body, HasCommand = true };
            }
            catch (Exception e)
            {
                // A call that throws also keeps the defaults, so the dashboard never stays empty.
                Log.LogWarning(e, "Message of the day not loaded");
            }
        }
    }
}
