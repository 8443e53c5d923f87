/*
 * Lets the user switch push and email notifications on or off and add a scheduled test event to
 * the device calendar. Preferences are copied from the session's user data when the view model is
 * built. Each toggle command sends the change to the server and writes it back into the session on
 * success. Popups are not shown directly: the view model raises interactions carrying localized
 * texts and callbacks, and the subscribing view decides what to display. IsBusy is shared by both
 * toggle handlers, so only one update runs at a time.
 */
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Requests;
using Ralvolix.Core.Data;
using Ralvolix.Core.Enums;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Microsoft.Extensions.Logging;

namespace Ralvolix.Core.ViewModels.Notifications
{
    public class NotificationsViewModel : BaseNavigationViewModel
    {
        private readonly ICalendarService _calendarService;

        private readonly ISessionService _sessionService;

        private readonly IUserClient _userClient;

        /// <summary>
        /// Raised to ask the view to let the user pick a test type; the chosen TestTypeModel comes
        /// back through ConfirmCallback.
        /// </summary>
        private MvxInteraction<CalendarConfirmAction> _saveToCalendarInteraction = new MvxInteraction<CalendarConfirmAction>();
        public IMvxInteraction<CalendarConfirmAction> SaveToCalendarInteraction => _saveToCalendarInteraction;

        private MvxInteraction<CalendarSuccessPopupAction> _saveToCalendarSuccessInteraction = new MvxInteraction<CalendarSuccessPopupAction>();
        public IMvxInteraction<CalendarSuccessPopupAction> SaveToCalendarSuccessInteraction => _saveToCalendarSuccessInteraction;

        /// <summary>
        /// Shared by the calendar flow and both toggle handlers; only the toggle handlers supply a
        /// Callback.
        /// </summary>
        private MvxInteraction<ErrorPopupAction> _errorInteraction = new MvxInteraction<ErrorPopupAction>();
        public IMvxInteraction<ErrorPopupAction> ErrorInteraction => _errorInteraction;


        public NotificationsViewModel(ILoggerFactory logFactory,
                                      IMvxNavigationService navigationService,
                                      ICalendarService calendarService,
                                      ISessionService sessionService,
                                      IUserClient userClient) : base(logFactory, navigationService)
        {
            _calendarService = calendarService;
            _sessionService = sessionService;
            _userClient = userClient;

            // Must follow the assignment of _sessionService, since LoadPreferences reads UserData
            // from it.
            LoadPreferences();

            AddToCalendarCommand = new Command(AddCalendarEvents);
            BackCommand = new AsyncCommand(Back);
            UpdatePushNotifications = new AsyncCommand<bool>(UpdatePushNotificationsAction);
            UpdateEmailNotifications = new AsyncCommand<bool>(UpdateEmailNotificationsAction);
        }

        private void AddCalendarEvents()
        {
            // The async lambda is stored as an Action<TestTypeModel>, so whoever invokes it does
            // not wait for the calendar call to finish.
            _saveToCalendarInteraction.Raise(new CalendarConfirmAction
            {
                Title = TextSource.GetText("SelectTestTypeTitle"),
                Cancel = TextSource.GetText("SelectTestTypeCancel"),
                ConfirmCallback = async (testTypeModel) =>
                {
                    // A calendar event is only created for a test type with a previous result
                    // date; without one the error popup is shown and nothing is saved.
                    if(!testTypeModel.LastResultDate.HasValue)
                    {
                        _errorInteraction.Raise(new ErrorPopupAction
                        {
                            Title = TextSource.GetText("NoPreviousTestErrorTitle"),
                            Message = TextSource.GetText("NoPreviousTestErrorBody"),
                            Confirm = TextSource.GetText("NoPreviousTestErrorButton")
                        });
                        return;
                    }

                    var response = await _calendarService.AddScheudledTestEvent(testTypeModel);

                    // Only ECalendar.Added produces feedback; any other result from the calendar
                    // service ends the flow silently.
                    if(response == ECalendar.Added)
                    {
                        _saveToCalendarSuccessInteraction.Raise(new CalendarSuccessPopupAction
                        {
                            Title = TextSource.GetText("EventSaved"),
                            Cancel = TextSource.GetText("SelectCalendarConfirm")
                        });
                    }
                }
            });
        }



        private bool _isBusy = false;
        /// <summary>
        /// Guard flag shared by UpdatePushNotificationsAction and UpdateEmailNotificationsAction; a
        /// second toggle while one update is pending is ignored.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public ICommand AddToCalendarCommand { get; }

        public ICommand BackCommand { get; }

        public IAsyncCommand<bool> UpdatePushNotifications { get; }

        public IAsyncCommand<bool> UpdateEmailNotifications { get; }

        private bool _pushNotificationsEnabled;
        public bool PushNotificationsEnabled
        {
            get => _pushNotificationsEnabled;
            set => SetProperty(ref _pushNotificationsEnabled, value);
        }

        private bool _emailNotificationsEnabled;
        public bool EmailNotificationsEnabled
        {
            get => _emailNotificationsEnabled;
            set => SetProperty(ref _emailNotificationsEnabled, value);
        }

        private List<TestTypeModel> _testTypes;
        public List<TestTypeModel> TestTypes
        {
            get => _testTypes;
            set => SetProperty(ref _testTypes, value);
        }

        /// <summary>
        /// Evaluated from the session on every read and raises no change notification of its own.
        /// </summary>
        public bool IsPatient => _sessionService.IsPatientUser();

        #region Private Methods

        /// <summary>
        /// Assumes UserData is set when the view model is created; TestTypes receives the session's
        /// list reference, not a new list.
        /// </summary>
        private void LoadPreferences()
        {
            var model = _sessionService.UserData;

            PushNotificationsEnabled = model.PushNotifications;
            EmailNotificationsEnabled = model.EmailNotifications;
            TestTypes = model.TestTypes;
        }

        private async Task Back()
        {
            await NavigationService.Close(this);
        }

        /// <summary>
        /// Sets IsBusy, skips when the stored value already equals the bound property, sends only
        /// the push field to the server, then updates the session copy. On error IsBusy stays true
        /// until the user confirms the error popup, whose callback flips the switch back. Example:
        /// stored false, user switches on, server fails: after the popup, PushNotificationsEnabled
        /// returns to false and IsBusy to false.
        /// </summary>
        private async Task UpdatePushNotificationsAction(bool notifications)
        {
            if (IsBusy) return;
            else IsBusy = true;

            var model = _sessionService.UserData;

            // Compares the session value with the bound property, not with the notifications
            // argument; when they already match, no request is sent.
            if (model.PushNotifications == PushNotificationsEnabled)
            {
                IsBusy = false;
                return;
            }

            // Only PushNotifications is set in the request, so the email preference is not part of
            // this update.
            var response = await _userClient.UpdateUserData(new UserDataUpdateRequest
            {
                PushNotifications = notifications
            });

            if (!response.IsError)
            {
                // The session is written only after the server accepted the change, keeping local
                // data in step with the server.
                var userData = _sessionService.UserData;
                userData.PushNotifications = notifications;
                await _sessionService.UpdateUserData(userData);

                IsBusy = false;
            }
            else
            {
                _errorInteraction.Raise(new ErrorPopupAction
                {
                    Title = TextSource.GetText("UpdateErrorTitle"),
                    Message = TextSource.GetText("UpdateErrorMessage"),
                    Confirm = TextSource.GetText("UpdateErrorButton"),
                    Callback = () =>
                    {
                        // Reverts the toggle to its value before the failed request, since the
                        // session value was never changed.
                        PushNotificationsEnabled = !PushNotificationsEnabled;
                        IsBusy = false;
                    }
                });
            }
        }

        /// <summary>
        /// Mirrors UpdatePushNotificationsAction for the email preference, sharing the same IsBusy
        /// guard and error interaction.
        /// </summary>
        private async Task UpdateEmailNotificationsAction(bool emailNotifications)
        {
            if (IsBusy) return;
            else IsBusy = true;

            var model = _sessionService.UserData;

            if (model.EmailNotifications == EmailNotificationsEnabled)
            {
                IsBusy = false;
                return;
            }

            var response = await _userClient.UpdateUserData(new UserDataUpdateRequest
            {
                EmailNotifications = emailNotifications
            });

            if (!response.IsError)
            {
                var userData = _sessionService.UserData;
                userData.EmailNotifications = emailNotifications;
                await _sessionService.UpdateUserData(userData);

                IsBusy = false;
            }
            else
            {
                _errorInteraction.Raise(new ErrorPopupAction
                {
                    Title = TextSource.GetText("UpdateErrorTitle"),
                    Message = TextSource.GetText("UpdateErrorMessage"),
                    Confirm = TextSource.GetText("UpdateErrorButton"),
                    Callback = () =>
                    {
                        EmailNotificationsEnabled = !EmailNotificationsEnabled;
                        IsBusy = false;
                    }
                });
            }
        }

        #endregion
    }

    /// <summary>
    /// Payload for SaveToCalendarInteraction: the view shows Title and Cancel and calls
    /// ConfirmCallback with the test type the user picks.
    /// </summary>
    public class CalendarConfirmAction
    {
        public Action<TestTypeModel> ConfirmCallback { get; set; }
        public string Title { get; set; }
        public string Cancel { get; set; }
    }

    public class CalendarSuccessPopupAction
    {
        public string Title { get; set; }
        public string Cancel { get; set; }
    }

    /// <summary>
    /// Callback carries the action to run when the popup is confirmed; the toggle handlers rely on
    /// it to revert the switch and clear IsBusy.
    /// </summary>
    public class ErrorPopupAction : BasePopupAction
    {
        public Action Callback { get; set; }
    }
}
