using Ralvolix.Core;
using Ralvolix.Core.Constants;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.PatientSelection;
using Ralvolix.UI.Effects;
using Ralvolix.UI.Pages.Components;
using MvvmCross.Commands;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Presenters;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxTabbedPagePresentation(TabbedPosition.Tab, WrapInNavigationPage = true, Title = "Results",
        Icon = "result_history_icon")]
    public partial class PatientSelectionPage : BaseContentPage<PatientSelectionViewModel>, IMvxOverridePresentationAttribute
    {
    }
}
