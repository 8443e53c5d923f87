/*
 * Saves the in-progress test flow as JSON under one preferences key so it can be restored later,
 * and can step that saved state back or clear it. PreviousTestFlow moves the saved position back
 * one stage, using the stage list configured for the test in TestFlowConfigurations.
 * TerminateTestFlow clears the state and leaves the flow, either returning to the wrapper host or
 * going to the buffer screen.
 */
using System.Collections.Generic;
using Ralvolix.Core.Data;
using Ralvolix.Core.ErrorHandling;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Buffer;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using DalvoVio.Core;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.Services
{
    public class RestoreFlowService : IRestoreFlowService
    {
        /// <summary>
        /// There is a single slot, so each UpdateFlowState overwrites the state saved before it.
        /// </summary>
        private const string RestoreFlowKey = "RESTORE_FLOWS_KEY";
        private readonly IPreferences _preferences;
        private readonly ILogger<RestoreFlowService> _logger;
        private readonly IMvxNavigationService _navigationService;
        private readonly TestFlowConfigurations _flowConfigurationsModel;

        public RestoreFlowService(
            IPreferences preferences,
            ILogger<RestoreFlowService> logger,
            IMvxNavigationService navigationService,
            TestFlowConfigurations flowConfigurationsModel)
        {
            _preferences = preferences;
            _logger = logger;
            _navigationService = navigationService;
            _flowConfigurationsModel = flowConfigurationsModel;
        }

        public void UpdateFlowState(SavedFlowState savedFlowState)
        {
            _preferences.Set(RestoreFlowKey, JsonConvert.SerializeObject(savedFlowState));
        }

        public SavedFlowState GetSavedFlowState()
        {
            if (!_preferences.ContainsKey(RestoreFlowKey))
            {
                _logger.LogInformation("No FlowState to restore");
                return null;
            }

            var flowStateJson = _preferences.Get(RestoreFlowKey, null);
            SavedFlowState savedFlowState = null;
            try
            {
                // A value that fails to parse is logged and null is returned, just as when nothing
                // is saved. The bad value stays in preferences until ClearSavedFlowState removes
                // it.
                savedFlowState = JsonConvert.DeserializeObject<SavedFlowState>(flowStateJson);
            }
            catch (System.Exception e)
            {
                _logger.LogError(e, "Failed to restore flow state");
            }

            return savedFlowState;
        }

        public void ClearSavedFlowState()
        {
            _preferences.Remove(RestoreFlowKey);
        }

        public void TerminateTestFlow()
        {
            ClearSavedFlowState();

            //Return to the wrapper or to the buffer screen
            if (WrapperData.IsWrapper)
            {
                // The wrapper helper is resolved from the container at call time rather than
                // injected. It is told the flow was cancelled.
                var wrapperService = Mvx.IoCProvider.Resolve<IWrapperHelperService>();
                wrapperService.ReturnToWrapper(false, Enums.EWrapperError.Cancelled);
                return;
            }

            // The navigation is started but not awaited.
            _navigationService.Navigate<BufferViewModel>();
        }

        public void PreviousTestFlow()
        {
            var restoreState = GetSavedFlowState();
            if (restoreState == null)
            {
                return;
            }

            List<StageConfig> testTypeStages;
            // The test name saved in the result model must be a key in the flow configurations;
            // otherwise the step-back throws.
            if (_flowConfigurationsModel.TestConfigurations.ContainsKey(restoreState.ResultModel.TestName))
            {
                testTypeStages = _flowConfigurationsModel.TestConfigurations[restoreState.ResultModel.TestName];
            }
            else
            {
                throw new System.Exception("Test Not Found");
            }

            // need to reduce FlowIndex in order to dismiss correct number of pages
            restoreState.StageStep--;
            if (testTypeStages[restoreState.StageStep].Pages != null)
            {
                restoreState.FlowIndex -= testTypeStages[restoreState.StageStep].Pages.Count;
            }
            else
            {
                restoreState.FlowIndex--;
            }

            // Only the saved state is rewritten here; no screen is dismissed or shown by this
            // method.
            UpdateFlowState(restoreState);
        }
    }
}
