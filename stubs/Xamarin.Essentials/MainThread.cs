// Stand-in for Xamarin.Essentials (not usable off Android): the main thread is the main loop that the
// host (the Device program standing in for the phone) hands over through MainThread.MainLoop.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        private static SynchronizationContext _mainLoop;

        /// <summary>
        /// The host's hook: the main loop of the device. The host sets it once its loop runs (and that
        /// loop should be SynchronizationContext.Current on its own thread). Work for the main thread is
        /// posted to it; while it is null, that work runs at once on the calling thread.
        /// </summary>
        public static SynchronizationContext MainLoop
        {
            get => Volatile.Read(ref _mainLoop);
            set => Volatile.Write(ref _mainLoop, value);
        }

        /// <summary>
        /// True when no main loop is set, or when the caller runs on the main loop.
        /// </summary>
        public static bool IsMainThread
        {
            get
            {
                var loop = MainLoop;
                return loop == null || SynchronizationContext.Current == loop;
            }
        }

        /// <summary>
        /// Runs the action at once when on the main thread, else posts it to the main loop.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var loop = MainLoop;
            if (loop == null || SynchronizationContext.Current == loop)
            {
                action();
            }
            else
            {
                loop.Post(_ => action(), null);
            }
        }

        /// <summary>
        /// Runs the action on the main thread; the task ends when it has run (faulted if it threw).
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            return InvokeOnMainThreadAsync(() =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Starts the function on the main thread; the task ends when the task it returned has ended.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Func<Task> function)
        {
            if (function == null)
            {
                throw new ArgumentNullException(nameof(function));
            }

            var loop = MainLoop;
            if (loop == null || SynchronizationContext.Current == loop)
            {
                try
                {
                    return function() ?? Task.CompletedTask;
                }
                catch (Exception ex)
                {
                    return Task.FromException(ex);
                }
            }

            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            loop.Post(async _ =>
            {
                try
                {
                    await (function() ?? Task.CompletedTask);
                    completion.TrySetResult(true);
                }
                catch (OperationCanceledException)
                {
                    completion.TrySetCanceled();
                }
                catch (Exception ex)
                {
                    completion.TrySetException(ex);
                }
            }, null);
            return completion.Task;
        }
    }
}
