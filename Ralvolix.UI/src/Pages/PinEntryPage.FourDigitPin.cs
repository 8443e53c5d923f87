/*
 * Page code-behind that enables submitting only while the view model's Pin has four characters and
 * no emergency login is active; taps on submit run the view model's asynchronous submit command.
 */
using System;
using Ralvolix.Core.ViewModels.PinEntry;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralvolix.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [MvxContentPagePresentation(NoHistory = true)]
    public partial class PinEntryPage : MvxContentPage<PinEntryViewModel>
    {
        public PinEntryPage()
        {
            InitializeComponent();

            TxtPin.TextChanged += CodeBox_TextChanged;
        }

        /// <summary>
        /// Reads ViewModel.Pin rather than the event's new text; a null Pin makes the comparison
        /// false, so the button stays disabled.
        /// </summary>
        private void CodeBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // PIN is always 4 digits long.
            BtnSubmit.IsEnabled = (ViewModel.Pin?.Length == 4) && !ViewModel.EmergencyLogin;
        }

        private async void OnSubmitClicked(object sender, EventArgs e)
        {
            await ViewModel.SubmitPinCommand.ExecuteAsync();
        }
    }
}
