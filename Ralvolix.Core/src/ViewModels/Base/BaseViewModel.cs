using MvvmCross.Localization;
using MvvmCross.ViewModels;

namespace Ralvolix.Core.ViewModels.Base
{
    /// <summary>
    /// View model with its texts looked up under its own type name.
    /// </summary>
    public abstract class BaseViewModel : MvxViewModel
    {
        public virtual IMvxLanguageBinder TextSource => new MvxLanguageBinder("Ralvolix.Core", GetType().Name);
    }

    /// <summary>
    /// View model prepared with a parameter, with its texts looked up under its own type name.
    /// </summary>
    public abstract class BaseViewModel<TParameter> : MvxViewModel<TParameter>
    {
        public virtual IMvxLanguageBinder TextSource => new MvxLanguageBinder("Ralvolix.Core", GetType().Name);
    }
}
