// Stand-in for MvvmCross (not served): property change notification, view models with their
// lifecycle, interactions, notify tasks and the application class.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Navigation;

namespace MvvmCross.Base
{
    public class MvxValueEventArgs<T> : EventArgs
    {
        public MvxValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}

namespace MvvmCross.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>The action runs after the change is raised, and only when the value changed.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, Action afterAction, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref storage, value, propertyName))
                return false;

            afterAction?.Invoke();
            return true;
        }

        /// <summary>
        /// In this stub the event is raised at once on the calling thread, and the method returns
        /// nothing. In MvvmCross the method returns a Task and by default dispatches the change to
        /// the UI thread.
        /// </summary>
        public virtual void RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty));
        }

        public virtual void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var member = (property.Body as MemberExpression ?? (MemberExpression)((UnaryExpression)property.Body).Operand).Member;
            RaisePropertyChanged(member.Name);
        }
    }

    public interface IMvxViewModel
    {
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
        void Prepare();
        Task Initialize();
    }

    public interface IMvxViewModel<in TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public interface IMvxViewModelResult<TResult> : IMvxViewModel
    {
        TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }

    public interface IMvxViewModel<in TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
    {
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewCreated()
        {
        }

        public virtual void ViewAppearing()
        {
        }

        public virtual void ViewAppeared()
        {
        }

        public virtual void ViewDisappearing()
        {
        }

        public virtual void ViewDisappeared()
        {
        }

        public virtual void ViewDestroy(bool viewFinishing = true)
        {
        }

        public virtual void Prepare()
        {
        }

        public virtual Task Initialize()
        {
            return Task.CompletedTask;
        }
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModel<TParameter, TResult> : MvxViewModel<TParameter>, IMvxViewModel<TParameter, TResult>
    {
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // A view model closed without a result gives its caller the default.
            if (viewFinishing && CloseCompletionSource != null && !CloseCompletionSource.Task.IsCompleted)
                CloseCompletionSource.TrySetResult(default(TResult));
            base.ViewDestroy(viewFinishing);
        }
    }

    public abstract class MvxNavigationViewModel : MvxViewModel
    {
        private ILogger _log;

        protected MvxNavigationViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService)
        {
            LoggerFactory = logFactory;
            NavigationService = navigationService;
        }

        protected ILoggerFactory LoggerFactory { get; }

        protected virtual IMvxNavigationService NavigationService { get; }

        protected virtual ILogger Log => _log ??= LoggerFactory.CreateLogger(GetType().Name);
    }

    public abstract class MvxNavigationViewModel<TParameter> : MvxNavigationViewModel, IMvxViewModel<TParameter>
    {
        protected MvxNavigationViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService)
            : base(logFactory, navigationService)
        {
        }

        public abstract void Prepare(TParameter parameter);
    }

    public abstract class MvxNavigationViewModel<TParameter, TResult> : MvxNavigationViewModel<TParameter>, IMvxViewModel<TParameter, TResult>
    {
        protected MvxNavigationViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService)
            : base(logFactory, navigationService)
        {
        }

        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Both result view models in this stub complete the caller's task with
            // default(TResult) when the view finishes without a result. MvvmCross cancels that
            // task instead, so a caller awaiting the result sees a cancellation rather than a
            // default value.
            if (viewFinishing && CloseCompletionSource != null && !CloseCompletionSource.Task.IsCompleted)
                CloseCompletionSource.TrySetResult(default(TResult));
            base.ViewDestroy(viewFinishing);
        }
    }

    public interface IMvxInteraction
    {
        event EventHandler Requested;
    }

    public class MvxInteraction : IMvxInteraction
    {
        public event EventHandler Requested;

        public void Raise()
        {
            Requested?.Invoke(this, EventArgs.Empty);
        }
    }

    public interface IMvxInteraction<T>
    {
        event EventHandler<MvxValueEventArgs<T>> Requested;
    }

    /// <summary>A request from a view model that its view answers, e.g. with a popup.</summary>
    public class MvxInteraction<T> : IMvxInteraction<T>
    {
        public event EventHandler<MvxValueEventArgs<T>> Requested;

        public void Raise(T request)
        {
            Requested?.Invoke(this, new MvxValueEventArgs<T>(request));
        }
    }

    /// <summary>Watches a task for bindings; a fault goes to the error handler instead of being lost.</summary>
    public class MvxNotifyTask : MvxNotifyPropertyChanged
    {
        protected MvxNotifyTask(Task task, Action<Exception> onException)
        {
            Task = task;
            TaskCompleted = Watch(task, onException);
        }

        public Task Task { get; }

        public Task TaskCompleted { get; }

        public static MvxNotifyTask Create(Task task, Action<Exception> onException = null)
        {
            return new MvxNotifyTask(task, onException);
        }

        public static MvxNotifyTask Create(Func<Task> asyncAction, Action<Exception> onException = null)
        {
            return Create(asyncAction(), onException);
        }

        public static MvxNotifyTask<TResult> Create<TResult>(Task<TResult> task, Action<Exception> onException = null)
        {
            return new MvxNotifyTask<TResult>(task, onException);
        }

        /// <summary>
        /// This stub only passes a fault to the handler and raises no property change when the task
        /// ends. MvvmCross's notify task raises changes for its status properties, such as
        /// IsCompleted and IsFaulted, so that bindings update.
        /// </summary>
        private async Task Watch(Task task, Action<Exception> onException)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                onException?.Invoke(e);
            }
        }
    }

    public class MvxNotifyTask<TResult> : MvxNotifyTask
    {
        internal MvxNotifyTask(Task<TResult> task, Action<Exception> onException) : base(task, onException)
        {
            Task = task;
        }

        public new Task<TResult> Task { get; }
    }

    public interface IMvxAppStart
    {
        Task StartAsync(object hint = null);
    }

    /// <summary>Navigates to the first view model of the app.</summary>
    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        public Task StartAsync(object hint = null)
        {
            return Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<TViewModel>();
        }
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.IoCProvider.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
        }
    }
}
