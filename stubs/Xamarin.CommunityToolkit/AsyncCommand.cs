// Stand-in for Xamarin.CommunityToolkit (not served): commands that run a task.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
        void RaiseCanExecuteChanged();
    }

    public interface IAsyncCommand<in T> : ICommand
    {
        Task ExecuteAsync(T parameter);
        void RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Runs its task on Execute; unless multiple executions are allowed, it cannot execute while a
    /// run is in progress. An exception goes to onException, or is thrown when there is none.
    /// </summary>
    public abstract class BaseAsyncCommand<T> : ICommand
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<object, bool> _canExecute;
        private readonly Action<Exception> _onException;
        private readonly bool _allowsMultipleExecutions;
        private int _executions;

        protected BaseAsyncCommand(Func<T, Task> execute, Func<object, bool> canExecute, Action<Exception> onException, bool allowsMultipleExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute ?? (_ => true);
            _onException = onException;
            _allowsMultipleExecutions = allowsMultipleExecutions;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsExecuting => _executions > 0;

        public bool CanExecute(object parameter) => (_allowsMultipleExecutions || !IsExecuting) && _canExecute(parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        public async void Execute(object parameter)
        {
            try
            {
                // A parameter that is not a T runs the task with default(T) in this stub, whereas
                // the toolkit's generic command throws InvalidCommandParameterException for a
                // parameter of the wrong type.
                await Run(parameter is T value ? value : default(T));
            }
            catch (Exception e) when (_onException != null)
            {
                _onException(e);
            }
        }

        /// <summary>Only a command that runs once at a time changes its CanExecute as a run starts and ends.</summary>
        protected async Task Run(T parameter)
        {
            Interlocked.Increment(ref _executions);
            if (!_allowsMultipleExecutions)
                RaiseCanExecuteChanged();
            try
            {
                await _execute(parameter);
            }
            finally
            {
                Interlocked.Decrement(ref _executions);
                if (!_allowsMultipleExecutions)
                    RaiseCanExecuteChanged();
            }
        }
    }

    public class AsyncCommand : BaseAsyncCommand<object>, IAsyncCommand
    {
        /// <summary>
        /// continueOnCapturedContext is accepted but ignored here and in the other three
        /// constructors, unlike the toolkit, which uses it to choose whether the awaited task
        /// resumes on the captured context.
        /// </summary>
        public AsyncCommand(Func<Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null,
            bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
            : base(_ => execute(), canExecute, onException, allowsMultipleExecutions)
        {
        }

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute, Action<Exception> onException = null,
            bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
            : this(execute, _ => canExecute(), onException, continueOnCapturedContext, allowsMultipleExecutions)
        {
        }

        public Task ExecuteAsync() => Run(null);
    }

    public class AsyncCommand<T> : BaseAsyncCommand<T>, IAsyncCommand<T>
    {
        public AsyncCommand(Func<T, Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null,
            bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
            : base(execute, canExecute, onException, allowsMultipleExecutions)
        {
        }

        public AsyncCommand(Func<T, Task> execute, Func<bool> canExecute, Action<Exception> onException = null,
            bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
            : this(execute, _ => canExecute(), onException, continueOnCapturedContext, allowsMultipleExecutions)
        {
        }

        public Task ExecuteAsync(T parameter) => Run(parameter);
    }
}

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        /// <summary>Nothing to set up off device.</summary>
        public static void Init()
        {
        }
    }
}
