/*
 * Xamarin.Forms page bound to HealthcareViewModel through MvvmCross and shown as a content page;
 * the hardware back button is routed to the view model's BackCommand instead of default
 * navigation.
 */
using Ralvolix.Core;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Healthcare;
using MvvmCross.Forms.Views;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation]
    public partial class HealthcarePage : MvxContentPage<HealthcareViewModel>
    {
        public HealthcarePage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.BackCommand.Execute(null);
            // Returning true marks the press as handled, so the platform does not also pop the
            // page; leaving is up to BackCommand.
            return true;
        }
    }
}
