/*
 * Drives the profile details screen, which shows the user's name, email, phone and id from the
 * session's user data together with app, portal and reader version texts. The constructor decides
 * whether editing is allowed and attaches a validation rule to each editable field. It then copies
 * the session data into those fields and starts the portal version request without awaiting it.
 * ToggleEditCommand only switches edit mode on. UpdateProfileAction validates, sends the update,
 * writes the new values back into the session and leaves edit mode only on success. BackAction
 * closes directly unless editing, in which case it asks the view to confirm first.
 */
#region

using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvolix.Core.ApiServices.Interfaces;
using Ralvolix.Core.ApiServices.Requests;
using Ralvolix.Core.Extensions;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.Services;
using Ralvolix.Core.Validation;
using Ralvolix.Core.ViewModels.Base;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using DalvoVio.Core;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials.Interfaces;

#endregion

namespace Ralvolix.Core.ViewModels.ProfileInformation
{
    public class ProfileInformationViewModel : BaseNavigationViewModel
    {
        private readonly ISessionService _sessionService;
        private readonly IAppInfo _appInfo;

        private readonly IUserClient _userClient;

        private bool _canEdit;

        private readonly MvxInteraction<BaseConfirmAction> _backInteraction = new();

        private bool _isEditable;

        private int _idNumber;

        private ValidatableObject<string> _firstName;
        private ValidatableObject<string> _lastName;
        private ValidatableObject<string> _email;
        private ValidatableObject<string> _phoneNumber;

        private readonly MvxInteraction<System.Action> _errorInteraction = new();

        private string _portalVersion;
        private bool _portalVersionVisible;

        private string _readerVersion;

        public ProfileInformationViewModel(ILoggerFactory logFactory,
                    IMvxNavigationService navigationService,
                    ISessionService sessionService,
                    IAppInfo appInfo,
                    IUserClient userClient
                    ) : base(logFactory, navigationService)
        {
            _sessionService = sessionService;
            _appInfo = appInfo;
            _userClient = userClient;
            // Example: a patient whose clinic has PatientsCanEditDetails false gets CanEdit false,
            // and any user who is not a patient always gets true.
            var isPatient = _sessionService.UserData.UserType == UserType.PATIENT_USER;
            var editRights = _sessionService.UserData.ClinicInfo.PatientsCanEditDetails;
            CanEdit = isPatient ? editRights : true;
            BackCommand = new AsyncCommand(BackAction);
            ToggleEditCommand = new MvxCommand(ToggleEditableAction);
            UpdateProfileCommand = new AsyncCommand(UpdateProfileAction);
            Email = new ValidatableObject<string>();
            PhoneNumber= new ValidatableObject<string>();
            FirstName = new ValidatableObject<string>();
            LastName = new ValidatableObject<string>();

            // Each field gets its own rule here, but the rules are only checked when
            // UpdateProfileAction calls Validate.
            Email.Validations.Add(new EmailValidationRule());
            PhoneNumber.Validations.Add(new SimplePhoneValidationRule());
            FirstName.Validations.Add(new SpecialCharacterValidationRule());
            LastName.Validations.Add(new SpecialCharacterValidationRule());
            // This must follow the creation of the four validatable fields, because
            // UpdateProfileInfo writes to their Value properties.
            UpdateProfileInfo();
            // The call is async void and not awaited, so the constructor returns before the
            // response arrives and the portal version fields are set later.
            GetPortalVersionInfo();
            
        }

        /// <summary>
        /// The reader version is re-read from the embedded resource each time the view appears.
        /// </summary>
        public override async void ViewAppearing()
        {
            base.ViewAppearing();
            
         await GetReaderVersion();
        }

        public ICommand BackCommand { get; } 

        public ICommand UpdateProfileCommand { get; }

        public IMvxCommand ToggleEditCommand { get; }

        public IMvxInteraction<BaseConfirmAction> BackInteraction => _backInteraction;

        public IMvxInteraction<System.Action> ErrorInteraction =>
            _errorInteraction;

        public bool CanEdit
        {
            get => _canEdit;
            set => this.SetProperty(ref _canEdit, value);
        }
       
        public bool IsEditable
        {
            get => _isEditable;
            set => this.SetProperty(ref _isEditable, value);
        }

        public int IdNumber
        {
            get => _idNumber;
            set => this.SetProperty(ref _idNumber, value);
        }

        public ValidatableObject<string> FirstName
        {
            get => _firstName;
            set => this.SetProperty(ref _firstName, value);
        }
        
        public ValidatableObject<string> LastName
        {
            get => _lastName;
            set => this.SetProperty(ref _lastName, value);
        }

        public ValidatableObject<string> Email
        {
            get => _email;
            set => this.SetProperty(ref _email, value);
        }
        
        public ValidatableObject<string> PhoneNumber
        {
            get => _phoneNumber;
            set => this.SetProperty(ref _phoneNumber, value);
        }

        public string PortalVersion
        {
            get => _portalVersion;
            set => this.SetProperty(ref _portalVersion, value);
        }

        public bool PortalVersionVisible
        {
            get => _portalVersionVisible;
            set => this.SetProperty(ref _portalVersionVisible, value);
        }

        public string AppVersion => _appInfo.VersionString;

        public string ReaderVersion
        {
            get => _readerVersion;
            set => this.SetProperty(ref _readerVersion, value);
        }
        
        /// <summary>
        /// Only turns edit mode on; it is switched off only by a successful save in
        /// UpdateProfileAction.
        /// </summary>
        public void ToggleEditableAction()
        {
            IsEditable = true;
        }

        public async Task UpdateProfileAction()
        {
            
            // All four fields are validated before any result is checked, so each field shows its
            // own error state instead of stopping at the first invalid one.
            Email.Validate();
            PhoneNumber.Validate();
            FirstName.Validate();
            LastName.Validate();

            if (!Email.IsValid || 
                !PhoneNumber.IsValid ||
                !FirstName.IsValid ||
                !LastName.IsValid)
            {
                // Stays in edit mode so the user can correct the invalid fields; nothing is sent.
                IsEditable = true;
                return;
            }

            // All four values are sent on every save, whether or not they changed.
            var response = await _userClient.UpdateUserData(new UserDataUpdateRequest
            {
                Email = Email.Value,
                FirstName = FirstName.Value,
                LastName = LastName.Value,
                Telephone = PhoneNumber.Value
            });
            

            if (!response.IsError)
            {
                // The session's user object is changed in place and then persisted.
                // UpdateProfileInfo then reloads the fields from the session, so the screen shows
                // what was stored.
                var user = _sessionService.UserData;
                user.FirstName = FirstName.Value;
                user.LastName = LastName.Value;
                user.Email = Email.Value;
                user.Telephone = PhoneNumber.Value;
                await _sessionService.UpdateUserData(user);
                UpdateProfileInfo();
                IsEditable = false;
            }
            else
            {
                // Passes UpdateProfileInfo as the callback, so the view can reset the fields to
                // the session's values and drop the unsaved edits; edit mode stays on.
                _errorInteraction.Raise(UpdateProfileInfo);
            }
        }
        
        public async Task BackAction()
        {
            // Outside edit mode there is nothing to lose, so the screen closes without asking.
            if (!IsEditable)
            {
                await NavigationService.Close(this);
                return;
            }
            
            var title = TextSource.GetText("BackAlertTitle");
            var message = TextSource.GetText("BackAlertMessage");
            var confirm = TextSource.GetText("BackAlertConfrim");
            var cancel = TextSource.GetText("BackAlertCancel");

            // The screen closes only when the view reports a confirmed answer; a cancel keeps the
            // user editing.
            var request = new BaseConfirmAction
            {
                ConfirmCallback = async (ok) =>
                {
                    if (ok)
                    {
                        await NavigationService.Close(this);
                    }
                },
                Title = title,
                Message = message,
                Confirm = confirm,
                Cancel = cancel
            };

            _backInteraction.Raise(request);
        }

        public async void GetPortalVersionInfo()
        {
            // On success the version is shown; on error the portal version row is hidden and
            // PortalVersion keeps its previous value.
            var response = await _userClient.GetPortalVersion();
            if (!response.IsError)
            {
                PortalVersionVisible = true;
                PortalVersion = response.PortalVersion;
            }
            else
            {
                PortalVersionVisible = false;
            }
        }

        public async Task GetReaderVersion()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var assemblyName = assembly.GetName().Name;
            // The resource name is the assembly name followed by the file path, e.g.
            // "Ralvolix.Core.Resources.multitest_info.json" for an assembly named Ralvolix.Core.
            var json = await assembly.GetManifestResourceAsync(assemblyName+".Resources.multitest_info.json");
            // Only the Version property of the deserialized model is exposed to the view.
            var versionModel = JsonConvert.DeserializeObject<ReaderVersionModel>(json) ;
            ReaderVersion = versionModel.Version;
        }

        /// <summary>
        /// Copies the session's stored values into the bound fields. It is used at construction,
        /// after a successful save and as the error callback that discards edits.
        /// </summary>
        private void UpdateProfileInfo()
        {
            IdNumber = _sessionService.UserData.Id;
            FirstName.Value = _sessionService.UserData.FirstName;
            LastName.Value = _sessionService.UserData.LastName;
            Email.Value = _sessionService.UserData.Email;
            PhoneNumber.Value = _sessionService.UserData.Telephone;
        }
    }
}
