// Stand-in for MvvmCross (not served): navigation between view models. The view model is made
// through the IoC, prepared, its initialisation started, then handed to the presenter that the
// host registers.
using System;
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    public class MvxPresentationHint
    {
    }

    /// <summary>The host's part: shows, closes and rearranges the views of view models.</summary>
    public interface IMvxViewPresenter
    {
        Task<bool> Show(IMvxViewModel viewModel);
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }
}

namespace MvvmCross.Presenters.Hints
{
    /// <summary>Brings the page of the view model type to the front, e.g. selects its tab.</summary>
    public class MvxPagePresentationHint : MvxPresentationHint
    {
        public MvxPagePresentationHint(Type viewModel)
        {
            ViewModel = viewModel;
        }

        public Type ViewModel { get; }
    }
}

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param) where TViewModel : IMvxViewModel<TParameter, TResult>;
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxIoCProvider _ioc;

        public MvxNavigationService(IMvxIoCProvider ioc)
        {
            _ioc = ioc;
        }

        private IMvxViewPresenter Presenter => _ioc.CanResolve<IMvxViewPresenter>() ? _ioc.Resolve<IMvxViewPresenter>() : null;

        public Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel
        {
            return Show(Create<TViewModel>(vm => vm.Prepare()));
        }

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
        {
            return Show(Create<TViewModel>(vm =>
            {
                vm.Prepare();
                vm.Prepare(param);
            }));
        }

        /// <summary>Completes when the view model closes, with the result it closed with.</summary>
        public async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param) where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var closed = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            var viewModel = Create<TViewModel>(vm =>
            {
                vm.CloseCompletionSource = closed;
                vm.Prepare();
                vm.Prepare(param);
            });
            await Show(viewModel);
            return (TResult)await closed.Task;
        }

        public async Task<bool> Close(IMvxViewModel viewModel)
        {
            var presenter = Presenter;
            var closed = presenter == null || await presenter.Close(viewModel);
            if (presenter == null)
                viewModel.ViewDestroy();
            return closed;
        }

        public Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result)
        {
            viewModel.CloseCompletionSource?.TrySetResult(result);
            return Close(viewModel);
        }

        public Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            return Presenter?.ChangePresentation(hint) ?? Task.FromResult(true);
        }

        private TViewModel Create<TViewModel>(Action<TViewModel> prepare)
        {
            var viewModel = (TViewModel)_ioc.IoCConstruct(typeof(TViewModel));
            prepare(viewModel);
            return viewModel;
        }

        /// <summary>
        /// The view model's initialisation starts and the page is shown without waiting for it to
        /// finish; a failed initialisation is logged.
        /// </summary>
        private async Task<bool> Show(IMvxViewModel viewModel)
        {
            _ = viewModel.Initialize().ContinueWith(t => Console.Error.WriteLine("E/MvxNavigationService: " + viewModel.GetType().Name + " initialisation failed: " + t.Exception?.InnerException),
                TaskContinuationOptions.OnlyOnFaulted);
            viewModel.ViewCreated();
            var presenter = Presenter;
            return presenter == null || await presenter.Show(viewModel);
        }
    }
}
