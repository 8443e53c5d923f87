// Stand-in for Xamarin.Essentials.Interfaces (not served): IMainThread and its implementation over Xamarin.Essentials.MainThread
// (whose MainLoop the host sets).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    public interface IMainThread
    {
        void BeginInvokeOnMainThread(Action action);

        Task InvokeOnMainThreadAsync(Action action);
    }

    public class MainThreadImplementation : IEssentialsImplementation, IMainThread
    {
        public void BeginInvokeOnMainThread(Action action) => MainThread.BeginInvokeOnMainThread(action);

        public Task InvokeOnMainThreadAsync(Action action) => MainThread.InvokeOnMainThreadAsync(action);
    }
}
