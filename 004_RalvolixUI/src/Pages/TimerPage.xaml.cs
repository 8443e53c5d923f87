using Ralvolix.Core.ViewModels.Timer;
using MvvmCross.UI;
using Xamarin.CommunityToolkit.Core;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    public partial class TimerPage : BaseContentPage<TimerViewModel>
    {
    }
}
