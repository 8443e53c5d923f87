/*
 * Runs a six-digit PIN pad that either creates a new PIN in two steps or checks the stored one
 * before opening the tabbed root view. Prepare reads the stored PIN and picks the mode: Create
 * when none is stored, Entry otherwise. Every key press goes through PinNumberTap, which edits the
 * Pin collection and calls PinFinishedCheck on the sixth digit to act on the complete entry. In
 * Create mode the first entry must pass ValidatePin and is kept in _pinToCreate; Confirm mode then
 * asks for it again and stores it only if the two entries match. Logout, the support email and the
 * easy-PIN warning are offered through commands and interactions that the view handles.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Ralvolix.Core.ApiServices;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.ViewModels.Base;
using Ralvolix.Core.ViewModels.Tabbed;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;

namespace Ralvolix.Core.ViewModels.PinEntry
{
    public class PinEntryViewModel : BaseViewModel
    {
        private readonly ILogger<PinEntryViewModel> _logger;
        private readonly IMvxNavigationService _navigationService;
        private readonly ISessionService _sessionService;
        private readonly IHapticFeedback _hapticFeedback;
        
        public IMvxInteraction<BaseConfirmAction> EasyPinInteraction => _easyPinInteraction;
        private readonly MvxInteraction<BaseConfirmAction> _easyPinInteraction = new MvxInteraction<BaseConfirmAction>();

        /// <summary>
        /// This is the stored PIN read in Prepare, which the entry is compared with in Entry mode.
        /// </summary>
        private string _expectedPin;
        /// <summary>
        /// This holds the first entry in Create mode until the Confirm entry matches it.
        /// </summary>
        private string _pinToCreate;
        
        /// <summary>
        /// This is cleared while a complete entry is checked, so NumberTappedCommand cannot take a
        /// seventh digit during that time.
        /// </summary>
        private bool _canExecute = true;

        #region ViewProperties  - COMMAND INTERACTIONS

        public IAsyncCommand<String> NumberTappedCommand { get; set; }
        public IAsyncCommand EmailSupportCommand { get; set; }
        public System.Windows.Input.ICommand LogoutCommand { get; }
        public IMvxInteraction<BaseConfirmAction> LogoutInteraction => _logoutInteraction;
        private readonly MvxInteraction<BaseConfirmAction> _logoutInteraction = new MvxInteraction<BaseConfirmAction>();
        #endregion
        #region ViewProperties

        private PinMode _mode;

        private PinError _error;

        private ObservableCollection<string> _pin;
        
        #endregion

        public PinEntryViewModel(
            ILogger<PinEntryViewModel> logger,
            IMvxNavigationService navigationService,
            ISessionService sessionService,
            IHapticFeedback hapticFeedback)
        {
            _logger = logger;
            _navigationService = navigationService;
            NumberTappedCommand = new AsyncCommand<string>(PinNumberTap, () => _canExecute);
            EmailSupportCommand = new AsyncCommand(SupportAction);
            _sessionService = sessionService;
            _hapticFeedback = hapticFeedback;

            LogoutCommand = new Xamarin.Forms.Command(LogoutAction);
            Pin = new ObservableCollection<string>();
            // PropertyChanged for Pin is raised on every add, remove or clear, because changing
            // the collection's contents does not change the property itself.
            Pin.CollectionChanged += delegate(object _, NotifyCollectionChangedEventArgs _)
            {
                RaisePropertyChanged(() => Pin);
            };
        }

        /// <summary>
        /// A null or empty stored PIN means none has been set, so the user has to create one.
        /// </summary>
        public override void Prepare()
        {
            _expectedPin = _sessionService.GetSecurityPin();
            Mode = string.IsNullOrEmpty(_expectedPin) ? PinMode.Create : PinMode.Entry;
        }

        /// <summary>
        /// Any exception from opening the mail composer is logged and not rethrown.
        /// </summary>
        async Task SupportAction()
        {
            var recipients = new List<string>
            {
                "support@app.example",
            };
            try
            {
                var message = new EmailMessage
                {
                    To = recipients
                };
                await Email.ComposeAsync(message);
            }
            catch (Exception ex)
            {
                // Some other exception occurred
                _logger.LogError(ex, "Support error");
            }
        }

        /// <summary>
        /// Only the ten digits and "c" are accepted; anything else is logged and ignored without
        /// haptic feedback.
        /// </summary>
        private async Task PinNumberTap(string character)
        {
            var options = new[]
            {
                "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "c"
            };
            if (!options.Contains(character))
            {
                _logger.LogError("PinNumberTap - unexpected input: {Character}", character);
                return;
            }
            _hapticFeedback.Click();
            // "c" deletes the last digit; on an empty entry in Confirm mode it goes back to Create
            // so the user can pick a different PIN.
            if (character == "c")
            {
                if (Pin.Count > 0)
                    Pin.RemoveAt(Pin.Count - 1);
                else
                {
                    if (Mode == PinMode.Confirm)
                    {
                        ClearPin();
                        Mode = PinMode.Create;
                    }
                }
                return;
            }

            Pin.Add(character);

            // The first digit of a new attempt clears the error left by the previous attempt.
            if (Pin.Count == 1)
            {
                Error = PinError.NoError;
            }

            // The short delay lets the sixth digit show before the entry is checked or cleared;
            // the command is disabled for that time and enabled again afterwards.
            if (Pin.Count == 6)
            {
                _canExecute = false;
                NumberTappedCommand.RaiseCanExecuteChanged();
                await Task.Delay(500);
                await PinFinishedCheck();
                _canExecute = true;
                NumberTappedCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Returns false when the PIN uses at most two distinct digits or is a run of consecutive
        /// digits, and true otherwise; "112211" and "654321" give false, while "283917" gives true.
        /// </summary>
        public bool ValidatePin(string fullPin)
        {
            var repeats = fullPin.GroupBy(x => x).Distinct().Count() <= 2;
            // Both directions are checked, since a run that wraps through 9 to 0 ("567890") is
            // not in sorted order.
            var hasConsecutives = ValidateConsecutiveSequence(fullPin, true) || ValidateConsecutiveSequence(fullPin, false);
            var isValid = (repeats || hasConsecutives);
            if (isValid)
                return false;
            return true;
        }
        
        /// <summary>
        /// Returns true when the digits form a run with a step of one. Increasing means each
        /// character minus its index gives one single value, as in "234567"; an ending of "90"
        /// drops the final 0, so "56789" is checked. Decreasing means each character plus its index
        /// gives one single value, as in "765432"; a leading "09" drops the 0. The Length test runs
        /// first, so the Substring calls never get a string that is too short.
        /// </summary>
        private bool ValidateConsecutiveSequence(string sequence, bool isIncreasing)
        {
            return (
                sequence.Length >= 3 
                && ( isIncreasing 
                    ? !(!sequence.Substring((sequence.Length - 2), sequence.Length - ((sequence.Length - 2))).Equals("90") 
                        ? sequence.Select((i, j) => (int)i - j).Distinct().Skip(1).Any()
                        : sequence.Substring(0, (sequence.Length - 1) - 0).Select((i, j) => (int)i - j).Distinct().Skip(1).Any())
                    : !(!sequence.Substring(0, 2 - 0).Equals("09") 
                        ? sequence.Select((i, j) => (int)i + j).Distinct().Skip(1).Any() 
                        : sequence.Substring(1, sequence.Length - 1).Select((i, j) => (int)i + j).Distinct().Skip(1).Any()))
                );
        }


        /// <summary>
        /// In Create mode a rejected PIN stays on the pad until the user dismisses the easy-PIN
        /// alert, whose callback clears it. In Confirm and Entry modes a mismatch sets Error and
        /// clears the entry but keeps the mode, so the user retries the same step.
        /// </summary>
        async Task PinFinishedCheck()
        {
            if (Mode == PinMode.Create)
            {
                if (ValidatePin(CompletePin))
                {
                    _hapticFeedback.Success();
                    _pinToCreate = CompletePin;
                    ClearPin();
                    Mode = PinMode.Confirm;
                }
                else
                {
                    _hapticFeedback.Error();
                    RaiseEasyPinAction();
                }
            }
            else if (Mode == PinMode.Confirm)
            {
                if (CompletePin == _pinToCreate)
                {
                    _hapticFeedback.Success();
                    // The PIN is saved only after the second entry matches the first.
                    _sessionService.UpdateSecurityPin(_pinToCreate);
                    await _navigationService.Navigate<TabbedRootViewModel>();
                }
                else
                {
                    _hapticFeedback.Error();
                    Error = PinError.NoMatch;
                    ClearPin();
                }
            }
            else if (Mode == PinMode.Entry)
            {
                if (CompletePin == _expectedPin)
                {
                    _hapticFeedback.Success();
                    await _navigationService.Navigate<TabbedRootViewModel>();
                }
                else
                {
                    _hapticFeedback.Error();
                    Error = PinError.NotRecognised;
                    ClearPin();
                }
            }
        }

        void ClearPin()
        {
            Pin.Clear();
        }

        #region ViewProperties

        public PinMode Mode
        {
            get => _mode;
            set => SetProperty(ref _mode, value);
        }

        public PinError Error
        {
            get => _error;
            set => SetProperty(ref _error, value);
        }

        public ObservableCollection<string> Pin
        {
            get => _pin;
            set => SetProperty(ref _pin, value);
        }

        /// <summary>
        /// The digits are joined in the order they were entered, so "1", "2", "3" give "123".
        /// </summary>
        public string CompletePin => string.Join(string.Empty, Pin);
        #endregion

        /// <summary>
        /// The alert has no cancel text, and whatever answer the view passes, the callback clears
        /// the entry for a new attempt.
        /// </summary>
        void RaiseEasyPinAction()
        {
            var title = TextSource.GetText("EasyPinAlertTitle");
            var message = TextSource.GetText("EasyPinAlertMessage") ?? string.Empty;
            var confirm = TextSource.GetText("EasyPinAlertConfirm");
            
            var thr = new BaseConfirmAction()
                      {
                          Title = title,
                          Message = message,
                          Confirm = confirm,
                          ConfirmCallback = (_) =>
                                            {
                                                ClearPin();
                                            },
                      };
            
            _easyPinInteraction.Raise(thr);
        }

        /// <summary>
        /// The session ends only when the view calls back with true.
        /// </summary>
        void LogoutAction()
        {
            string? title = TextSource.GetText("LogoutPopupTitle");
            string? message = TextSource.GetText("LogoutConfirmMsg");
            string? confirm = TextSource.GetText("LogoutConfirm");
            string? cancel = TextSource.GetText("LogoutCancel");
            var thr = new BaseConfirmAction()
                      {
                          ConfirmCallback = async ok =>
                                            {
                                                if (ok)
                                                    await _sessionService.EndSessionAndGoToLogin();
                                            },
                          Title = title,
                          Message = message,
                          Confirm = confirm,
                          Cancel = cancel
                      };
            _logoutInteraction.Raise(thr);
        }
    }
}
