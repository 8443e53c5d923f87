/*
 * Pages through a stage's instruction pages, starting at the parameter's index and reporting each
 * index change back through the parameter's callback. Next advances until the last page, then
 * hands control back through ProceedAction with the current local time and a false skip flag. Skip
 * does the same at once with true. Both lock the buttons for 100 ms around the action, and Abort
 * asks the view for confirmation before terminating the test flow.
 */
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Base;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.ViewModels.Instructions
{
    public class InstructionViewModel : BaseNavigationViewModel<InstructionParameter>
    {
        #region Fields


        MvxInteraction<Action<bool>> _abortInteraction = new MvxInteraction<Action<bool>>();
        private InstructionParameter _parameter;

        /// <summary>
        /// Bound state that stays true for 100 ms after Next or Skip.
        /// </summary>
        private bool _buttonIsLocked;
        private StageConfig _config;
        private int _currentIndex;
        #endregion

        #region Constructor

        private readonly IRestoreFlowService _restoreFlowService;
        public InstructionViewModel(
            ILoggerFactory logFactory,
            IMvxNavigationService navigationService,
            IMainThread mainThread,
            IRestoreFlowService restoreFlowService)
            : base(logFactory, navigationService)
        {
            _restoreFlowService = restoreFlowService;

            AbortCommand = new MvxCommand(() =>
            {
                mainThread.BeginInvokeOnMainThread(() =>
                {
                    _abortInteraction.Raise((ok) =>
                    {
                        // A declined confirmation leaves the screen as it is.
                        if (ok) _restoreFlowService.TerminateTestFlow();
                    });
                });
            });

            NextCommand = new MvxCommand(async() =>
            {
                ButtonIsLocked = true;
                if (!IsLastPage)
                    CurrentIndex++;
                else
                    Parameter?.ProceedAction?.Invoke(DateTime.Now, false);

                // The proceed callback runs synchronously before this delay, so the lock covers it
                // plus at least 100 ms.
                await Task.Delay(100);
                ButtonIsLocked = false;
            });

            PreviousCommand = new MvxCommand(() =>
            {
                // Ignored on the first page, so the index never goes below 0.
                if (!IsFirstPage)
                    CurrentIndex--;
            });

            SkipCommand = new MvxCommand(async () =>
            {
                ButtonIsLocked = true;
                Parameter?.ProceedAction?.Invoke(DateTime.Now, true);
                await Task.Delay(100);
                ButtonIsLocked = false;
            }); 
        }

        #endregion

        #region Properties

        public IMvxInteraction<Action<bool>> AbortInteraction => _abortInteraction;
        public InstructionParameter Parameter { get => _parameter; set => SetProperty(ref _parameter, value); }
        public IMvxCommand AbortCommand { get;  }
        public IMvxCommand NextCommand { get;  }
        public IMvxCommand PreviousCommand { get;  }
        public IMvxCommand SkipCommand { get;  }

        public bool ButtonIsLocked { get => _buttonIsLocked; set => SetProperty(ref _buttonIsLocked, value); }

        public StageConfig Config { get => _config; set => SetProperty(ref _config, value); }
        public int CurrentIndex
        {
            get => _currentIndex;
            // The callback runs only when the value actually changes, so setting the same index
            // does not invoke IndexChangedAction again. It dereferences _parameter, which must
            // already be set.
            set => SetProperty(ref _currentIndex, value, () =>
            {
                RaisePropertyChanged(() => IsLastPage);
                RaisePropertyChanged(() => IsFirstPage);
                RaisePropertyChanged(() => CurrentFlowIndex);
                _parameter.IndexChangedAction?.Invoke(value);
            });
        }

        /// <summary>
        /// For example, FlowIndex 0 makes StartingFlowIndex 1, so page index 2 shows as step 3.
        /// </summary>
        public int CurrentFlowIndex => StartingFlowIndex + _currentIndex;
        public int StartingFlowIndex { get; set; }
        public int TotalSteps { get; set; }

        #endregion

        /// <summary>
        /// With three pages, the last page is index 2. This needs Config to be set.
        /// </summary>
        public bool IsLastPage => _currentIndex == Config.Pages.Count - 1;

        public bool IsFirstPage => _currentIndex == 0;

        public override void Prepare(InstructionParameter parameter)
        {
            // Parameter is assigned before CurrentIndex because the index setter invokes the
            // parameter's IndexChangedAction.
            Parameter = parameter;
            Config = parameter.StageConfig;

            CurrentIndex = Parameter.StartingIndex;
            TotalSteps = Config.TotalSteps;
            // A FlowIndex of 0 is treated as 1, so flow numbering starts at 1.
            StartingFlowIndex = parameter.FlowIndex == 0 ? 1 : parameter.FlowIndex;

            ButtonIsLocked = false;
        }
    }
}
