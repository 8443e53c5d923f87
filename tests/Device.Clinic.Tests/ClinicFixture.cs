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
            Phone.Type("1", "clinic");
            Phone.Type("3", "clinic-pass-1");
            Phone.Tap("Log in");
            Phone.WaitFor("Create a PIN", 30);
            EnterPin(Pin);
            Phone.WaitFor("Confirm your PIN");
            EnterPin(Pin);
            await Until(() => Phone.CurrentPage is Ralvolix.UI.Pages.HomePage, 30);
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
