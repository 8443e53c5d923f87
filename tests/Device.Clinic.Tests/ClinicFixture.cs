using System.Threading.Tasks;
using Device.Pages.Tests;
using Xunit;

namespace Device.Clinic.Tests
{
    /// <summary>
    /// The Portal and the app on the Device, signed in as the clinic user, whose PIN is set on
    /// first entry and confirmed.
    /// </summary>
    public class ClinicFixture : PhoneFixture
    {
        public const string Pin = "135246";

        protected override async Task SignIn()
        {
            LogIn("clinic", "clinic-pass-1");
            Phone.WaitFor("Create a PIN", 30);
            EnterPin(Pin);
            Phone.WaitFor("Confirm your PIN");
            EnterPin(Pin);
            await Until(() => Phone.CurrentPage is Ralvolix.UI.Pages.HomePage, 30);
        }

        /// <summary>Logs out from the profile tab and logs in on the login page as the user.</summary>
        public void SwitchTo(string username, string password)
        {
            Assert.True(Phone.Tap("Profile"), Phone.Screen());
            Assert.True(Phone.WaitFor("<Log out>"), Phone.Screen());
            Assert.True(Phone.Tap("Log out"), Phone.Screen());
            Assert.True(Phone.WaitFor("Are you sure you want to log out?"), Phone.Screen());
            Assert.True(Phone.Tap(NumberOf("<Log out>", last: true)), Phone.Screen());
            Assert.True(Phone.WaitFor("Forgot password?"), Phone.Screen());
            LogIn(username, password);
        }

        /// <summary>Asked for the PIN after signing in, enters the clinic user's and waits for the dashboard.</summary>
        public async Task EnterTheClinicPin()
        {
            Assert.True(Phone.WaitFor("Enter your PIN", 30), Phone.Screen());
            EnterPin(Pin);
            await Shown<Ralvolix.UI.Pages.HomePage>(30);
        }

        /// <summary>Taps the PIN's digits on the keypad.</summary>
        public void EnterPin(string pin)
        {
            foreach (var digit in pin)
                Phone.Tap(NumberOf("<" + digit + ">"));
        }
    }

    [CollectionDefinition("Clinic")]
    public class ClinicCollection : ICollectionFixture<ClinicFixture>
    {
    }
}
