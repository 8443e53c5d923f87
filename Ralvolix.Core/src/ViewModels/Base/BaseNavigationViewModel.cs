/*
 * Three abstract bases for view models built with a logger factory and a navigation service: one
 * without a parameter, one prepared with a parameter, and one that also returns a result. Each
 * adds only the same TextSource.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Ralvolix.Core.ViewModels.Base
{
    /// <summary>
    /// View model that navigates and logs, with its texts looked up under its own type name.
    /// </summary>
    public abstract class BaseNavigationViewModel : MvxNavigationViewModel
    {
        protected BaseNavigationViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService)
            : base(logFactory, navigationService)
        {
        }

        /// <summary>
        /// A new binder is made on each read. It looks texts up in the Ralvolix.Core namespace
        /// under the concrete subclass's name, so HomeViewModel reads its texts from the
        /// HomeViewModel section.
        /// </summary>
        public virtual IMvxLanguageBinder TextSource => new MvxLanguageBinder("Ralvolix.Core", GetType().Name);
    }

    public abstract class BaseNavigationViewModel<TParameter> : MvxNavigationViewModel<TParameter>
    {
        protected BaseNavigationViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService)
            : base(logFactory, navigationService)
        {
        }

        public virtual IMvxLanguageBinder TextSource => new MvxLanguageBinder("Ralvolix.Core", GetType().Name);
    }

    public abstract class BaseNavigationViewModel<TParameter, TResult> : MvxNavigationViewModel<TParameter, TResult>
    {
        protected BaseNavigationViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService)
            : base(logFactory, navigationService)
        {
        }

        public virtual IMvxLanguageBinder TextSource => new MvxLanguageBinder("Ralvolix.Core", GetType().Name);
    }
}
