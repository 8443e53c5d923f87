/*
 * Shows an error message for a failed batch step and offers a single way back. Prepare turns the
 * incoming BatchEnum value into localized text, and the back command either hands control back to
 * the wrapper, when WrapperData reports that the app runs inside one, or navigates to
 * BufferViewModel.
 */
using Ralvolix.Core.Data;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.Buffer;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;

namespace Ralvolix.Core.ViewModels.ResultError
{
    public class ResultErrorViewModel : BaseNavigationViewModel<BatchEnum>
    {
        public ResultErrorViewModel(
            ILoggerFactory logFactory,
            IMvxNavigationService navigationService
        ) : base(logFactory, navigationService)
        {
            BackToDashboardCommand = new AsyncCommand(async () =>
            {
                if (WrapperData.IsWrapper)
                {
                    Mvx.IoCProvider.Resolve<IWrapperHelperService>().ReturnToWrapper(false, EWrapperError.Success);
                }
                else
                {
                    await NavigationService.Navigate<BufferViewModel>();
                }
            });
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public ICommand BackToDashboardCommand { get; }

        /// <summary>
        /// The enum member's name is used as the text key, so each BatchEnum value is looked up by
        /// its name.
        /// </summary>
        public override void Prepare(BatchEnum parameter)
        {
            ErrorMessage = TextSource.GetText(parameter.ToString());
        }
    }
}
