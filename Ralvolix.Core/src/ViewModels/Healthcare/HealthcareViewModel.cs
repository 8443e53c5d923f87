/*
 * Shows the physician name and the clinic data, read once from the session's user data when the
 * view model is built, and offers Essentials actions to phone, e-mail or locate the clinic. Both
 * values are null when there is no user data, and they don't change afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.Base;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;

namespace Ralvolix.Core.ViewModels.Healthcare
{
    /// <summary>
    /// The user's treating physician and clinic, with actions to call, e-mail or locate the clinic.
    /// </summary>
    public class HealthcareViewModel : BaseNavigationViewModel
    {
        private readonly IPhoneDialer _phoneDialer;
        private readonly IEmail _email;
        private readonly ILauncher _launcher;

        public HealthcareViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService, ISessionService sessionService,
            IPhoneDialer phoneDialer, IEmail email, ILauncher launcher)
            : base(logFactory, navigationService)
        {
            _phoneDialer = phoneDialer;
            _email = email;
            _launcher = launcher;

            PhysicianName = sessionService.UserData?.TreatingPhysicianName;
            ClinicData = sessionService.UserData?.ClinicInfo;

            BackCommand = new MvxAsyncCommand(async () => await NavigationService.Close(this));
            // Each action's can-execute needs its clinic field to be non-blank, so the actions
            // below read ClinicData without a null check.
            PhoneClinicCommand = new MvxCommand(() => _phoneDialer.Open(ClinicData.ClinicNumber), () => !string.IsNullOrWhiteSpace(ClinicData?.ClinicNumber));
            EmailClinicCommand = new MvxAsyncCommand(EmailClinic, () => !string.IsNullOrWhiteSpace(ClinicData?.ClinicEmail));
            LocationClinicCommand = new MvxAsyncCommand(LocateClinic, () => !string.IsNullOrWhiteSpace(ClinicData?.ClinicAddress));
        }

        public ICommand BackCommand { get; }
        public ICommand PhoneClinicCommand { get; }
        public ICommand EmailClinicCommand { get; }
        public ICommand LocationClinicCommand { get; }

        public string PhysicianName { get; }
        public ClinicData ClinicData { get; }
        public bool HasClinicInfo => ClinicData != null;

        private Task EmailClinic()
        {
            // Opens the mail composer with the clinic as the only recipient and no subject or
            // body.
            return _email.ComposeAsync(new EmailMessage { To = new List<string> { ClinicData.ClinicEmail } });
        }

        private Task LocateClinic()
        {
            // A geo URI with 0,0 and a query asks the map app to search for the address. Escaping
            // keeps spaces and commas intact, so "1 Main St" becomes "1%20Main%20St".
            return _launcher.OpenAsync("geo:0,0?q=" + Uri.EscapeDataString(ClinicData.ClinicAddress));
        }
    }
}
