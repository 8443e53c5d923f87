/*
 * Hosts the root of a three-tab layout and fills the tabs by navigating to the home, history and
 * profile view models. The history tab depends on the session. Clinic users get patient selection,
 * opened with FromTabBar set, and other users get their own result history. The three navigations
 * are started together and wrapped in an MvxNotifyTask over Task.WhenAll, whose error handler logs
 * any failure as critical. ShowInitialViewModelsCommand is the entry point and awaits that
 * combined task.
 */
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.ViewModels.Home;
using Ralvolix.Core.ViewModels.PatientSelection;
using Ralvolix.Core.ViewModels.Profile;
using Ralvolix.Core.ViewModels.ResultHistory;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ralvolix.Core.ViewModels.Tabbed
{
    //Note: This ViewModel is not a BaseNavigationViewModel IS NOT BaseTabbedViewModel
    public class TabbedRootViewModel
        : MvxNavigationViewModel
    {
        private readonly ISessionService _sessionService;

        public TabbedRootViewModel(ILoggerFactory logProvider,
                            IMvxNavigationService navigationService,
                            ISessionService sessionService)
            : base(logProvider, navigationService)
        {
            _sessionService = sessionService;
            // The command is the only trigger for the tab navigations; constructing the view model
            // navigates nothing.
            ShowInitialViewModelsCommand = new MvxAsyncCommand(ShowInitialViewModels);
        }

        // Ensure to use "ShowInitialViewModels" command at the element's creation
        public IMvxAsyncCommand ShowInitialViewModelsCommand { get; }

        // Ensure to use MvxNotifyTask with all tabs to avoid missing state updates (i.e. badges).
        private MvxNotifyTask InitialViewModelsNotifyTask { get; set; }

        /// <summary>
        /// Navigations are started in the order home, history, profile, and none is awaited before
        /// the next begins.
        /// </summary>
        private Task ShowInitialViewModels()
        {
            var initialNavigationTask = new List<Task>();

            // TAB-1-HOME
            initialNavigationTask.Add(NavigationService.Navigate<HomeViewModel>());

            // TAB-2-HISTORY
            var historyNavigationTask = _sessionService.IsClinicUser()
                ? NavigationService.Navigate<PatientSelectionViewModel, PatientSelectionParameter>(new PatientSelectionParameter
                {
                    FromTabBar = true
                })
                : NavigationService.Navigate<ResultHistoryViewModel>() as Task<bool>;

            // Whichever branch is taken, its navigation task joins the list awaited together.
            initialNavigationTask.Add(historyNavigationTask);

            // TAB-3-PROFILE
            initialNavigationTask.Add(NavigationService.Navigate<ProfileViewModel>());

            // MvxNotifyTask passes an exception from the combined Task.WhenAll to this handler,
            // which logs it as critical.
            InitialViewModelsNotifyTask =
                MvxNotifyTask.Create(Task.WhenAll(initialNavigationTask),
                    (exception) => Log.LogCritical(exception, "ShowInitialViewModels Error"));

            // Returning the inner task lets the async command await all three navigations.
            return InitialViewModelsNotifyTask.Task;
        }
    }
}
