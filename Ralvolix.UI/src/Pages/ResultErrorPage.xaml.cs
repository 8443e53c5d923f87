/*
 * Binds this page to ResultErrorViewModel and sends the device back button to its
 * return-to-dashboard command.
 */
using Ralvolix.Core.ViewModels.ResultError;
using MvvmCross.Forms.Views;

namespace Ralvolix.UI.Pages
{
    public partial class ResultErrorPage : MvxContentPage<ResultErrorViewModel>
    {
        public ResultErrorPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.BackToDashboardCommand.Execute(null);
            // Returning true marks the press handled, so the default page pop doesn't also run.
            return true;
        }
    }
}
