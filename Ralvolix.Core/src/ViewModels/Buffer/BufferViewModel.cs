using System;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.Tabbed;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.Presenters.Hints;

namespace Ralvolix.Core.ViewModels.Buffer
{
    /// <summary>
    /// Loading step on the way back to the dashboard: opens the tabs and, when navigated to with a
    /// view model type, selects that view model's tab.
    /// </summary>
    public class BufferViewModel : BaseNavigationViewModel<Type>
    {
        private Type _targetViewModel;
        private bool _hasAppeared;

        public BufferViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService)
            : base(logFactory, navigationService)
        {
        }

        public override void Prepare(Type parameter)
        {
            _targetViewModel = parameter;
        }

        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            // The tabs are opened once, even if the page appears again before it is removed.
            if (_hasAppeared)
                return;

            _hasAppeared = true;

            try
            {
                await NavigationService.Navigate<TabbedRootViewModel>();

                if (_targetViewModel != null)
                    await NavigationService.ChangePresentation(new MvxPagePresentationHint(_targetViewModel));
            }
            catch (Exception e)
            {
                Log.LogError(e, "Buffer navigation failed");
            }
        }
    }
}
