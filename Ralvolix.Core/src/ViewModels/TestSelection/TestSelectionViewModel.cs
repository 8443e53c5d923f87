/*
 * Lets the user pick a test type for a result, either from the list or by scanning a barcode, and
 * hands the choice back through the parameter's ProceedAction. Prepare must run first, because it
 * stores the result model, the parameter and the options that the commands read. Continue writes
 * the chosen type's product id and id into the shared result model before calling ProceedAction.
 * Previous clears the test name and closes the screen. Abort asks the view for confirmation on the
 * main thread and ends the test flow only when the user confirms.
 */
using Ralvolix.Core.ViewModels.Base;
using MvvmCross.Commands;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials.Interfaces;
using System.Collections.Generic;
using Ralvolix.Core.Models;
using Ralvolix.Core.Interfaces;
using Xamarin.Essentials;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;
using Ralvolix.Core.ViewModels.BarcodeReader;

namespace Ralvolix.Core.ViewModels.TestSelection
{
    /// <summary>
    /// Supplied by the caller: ResultModel is the shared object this screen writes into, and
    /// ProceedAction receives the selected type.
    /// </summary>
    public class TestSelectionParameter
    {
        public ApplicationResultModel ResultModel { get; set; }
        public List<TestTypeModel> TestTypes { get; set; }
        public Action<TestTypeModel> ProceedAction { get; set; }
    }
    public class TestSelectionViewModel : BaseNavigationViewModel<TestSelectionParameter>
    {
        /// <summary>
        /// The view answers with true to confirm aborting.
        /// </summary>
        readonly MvxInteraction<Action<bool>> _abortInteraction = new MvxInteraction<Action<bool>>();
        private List<TestTypeModel> _testTypeOptions;
        private TestTypeModel _selectedTestType;
        private readonly IRestoreFlowService _restoreFlowService;
        private ApplicationResultModel _resultModel;
        private TestSelectionParameter _parameter;

        public TestSelectionViewModel(
            IMainThread mainThread,
            ILoggerFactory logFactory,
            IMvxNavigationService navigationService,
            IRestoreFlowService restoreFlowService
        ) : base(logFactory, navigationService)
        {
            ContinueCommand = new MvxCommand(Continue);
            ScanTestBarcodeCommand = new MvxCommand(ScanTestBarcode);
            _restoreFlowService = restoreFlowService;
            
            // Raising is posted to the main thread before the view is asked to confirm.
            AbortCommand = new MvxCommand(() =>
            {
                mainThread.BeginInvokeOnMainThread(() =>
                {
                    _abortInteraction.Raise(ok =>
                    {
                        if (!ok) return;
                        _restoreFlowService.TerminateTestFlow();
                    });
                });
            });
            
            // Clearing TestName undoes what Continue wrote before the screen closes.
            PreviousCommand = new MvxCommand(() =>
            {
                ResultModel.TestName = null;
                NavigationService.Close(this);
            });
        }

        public List<TestTypeModel> TestTypeOptions
        {
            get => _testTypeOptions;
            set => SetProperty(ref _testTypeOptions, value);
        }

        public TestTypeModel SelectedTestType
        {
            get => _selectedTestType;
            set => SetProperty(ref _selectedTestType, value);
        }
            
        public IMvxCommand ContinueCommand { get; }
        public IMvxCommand AbortCommand { get; }
        public IMvxCommand PreviousCommand { get; }
        public IMvxCommand SkipCommand { get; }
        public ICommand ScanTestBarcodeCommand { get; }

        public IMvxInteraction<Action<bool>> AbortInteraction => _abortInteraction;

        /// <summary>
        /// Camera permission is requested and then re-checked; any status other than Granted ends
        /// the scan silently.
        /// </summary>
        public async void ScanTestBarcode()
        {
            await Permissions.RequestAsync<Permissions.Camera>();
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
                return;
            
            // The product ids of the offered types are passed as the strings the reader should
            // accept.
            var testTypeStrings = TestTypeOptions.Select(x => x.ProductId).ToList();
            
            var barcodeResult = await NavigationService
                .Navigate<BarcodeReaderViewModel, BarcodeReaderParameter, string>(
                    new BarcodeReaderParameter
                    {
                        ValidStrings = testTypeStrings
                    });
            var barcodeValue = barcodeResult;
            
            // A null or empty result leaves the current selection unchanged.
            if (String.IsNullOrEmpty(barcodeValue))
            {
                return;                
            }
            
            // Matching is by substring, and the first listed option whose ProductId occurs in the
            // scan wins. With ids "A1" and "A12" listed in that order, a scan of "A12" picks "A1".
            // If nothing matches, the selection becomes null, which clears any earlier manual
            // choice.
            SelectedTestType = TestTypeOptions.FirstOrDefault(x => barcodeValue.Contains(x.ProductId));

            if (SelectedTestType != null)
            {
                Continue();
            }
        }

        public ApplicationResultModel ResultModel
        {
            get => _resultModel;
            set => SetProperty(ref _resultModel, value);
        }

        public TestSelectionParameter Parameter
        {
            get => _parameter;
            set => SetProperty(ref _parameter, value);
        }
        
        /// <summary>
        /// Must run before any command, since Continue, Previous and ScanTestBarcode dereference
        /// what it stores.
        /// </summary>
        public override void Prepare(TestSelectionParameter parameter)
        {
            ResultModel = parameter.ResultModel;
            Parameter = parameter;
            TestTypeOptions = parameter.TestTypes;
        }
        
        /// <summary>
        /// Without a selection, Continue does nothing.
        /// </summary>
        private void Continue()
        {
            if (SelectedTestType == null)
                return;
            ResultModel.TestName = SelectedTestType.ProductId;
            ResultModel.TestTypeId = SelectedTestType.Id;
            
            // ProceedAction decides where the flow goes next; this screen does not navigate onward
            // itself.
            Parameter?.ProceedAction?.Invoke(SelectedTestType);
        }
    }
}
