/*
 * Defines an empty view model on the shared base, with no state or commands of its own.
 */
using Ralvolix.Core.ViewModels.Base;

namespace Ralvolix.Core.ViewModels.Main
{
    public class MainViewModel : BaseViewModel
    {
        public MainViewModel()
        {
        }
    }
}
