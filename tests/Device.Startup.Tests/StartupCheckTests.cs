/*
 * Checks what start and sign-in fetch, using a fixture of its own. TextsFixture puts a one-entry
 * English text table into the Portal under its Gate lock, then runs the normal sign-in, so the
 * table is in place when the app downloads texts. The fixture sits in its own "Texts" collection,
 * so the altered text stays away from the "Phone" collection's app and Portal. The tests then
 * check the downloaded text beside the app's own texts, a refusal for an unsupported phone model,
 * and the reader configuration and device parameters held for the phone's model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Device.Pages.Tests;
using MvvmCross;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Services;
using Ralvolix.Core.Enums;
using Ralvolix.Core.ViewModels.Login;
using Ralvolix.Core.ViewModels.ResultError;
using Ralvolix.UI.Pages;
using Xunit;

namespace Device.Startup.Tests
{
    /// <summary>
    /// The Portal, which serves the app's English texts with a text of its own, and the app on the
    /// Device, signed in as alice.
    /// </summary>
    public class TextsFixture : PhoneFixture
    {
        protected override Task SignIn()
        {
            // The lock matches the Portal's other uses of Gate. The entry must be set before
            // base.SignIn, since sign-in is when the texts are fetched.
            lock (Portal.State.Gate)
                Portal.State.Data.Translations["en"] = new Dictionary<string, string> { ["ResultErrorViewModel.Title"] = "Test not read" };
            return base.SignIn();
        }
    }

    [CollectionDefinition("Texts")]
    public class TextsCollection : ICollectionFixture<TextsFixture>
    {
    }

    /// <summary>
    /// What start and sign-in fetch and check: the Portal's texts, whether the phone is supported,
    /// and the phone's reader configuration and device parameters.
    /// </summary>
    [Collection("Texts")]
    public class StartupCheckTests
    {
        private readonly TextsFixture _fixture;

        public StartupCheckTests(TextsFixture fixture)
        {
            _fixture = fixture;
        }

        private Phone Phone => _fixture.Phone;

        [Fact]
        public async Task TheTranslationsDownloadedAtSignInAreShownWithTheAppsOwnTextsForTheRest()
        {
            // Only the title has a Portal text, so the title shows "Test not read" while the
            // message keeps the app's own wording.
            _fixture.Navigate(n => n.Navigate<ResultErrorViewModel, BatchEnum>(BatchEnum.Expired));
            await _fixture.Shown<ResultErrorPage>();
            Assert.True(Phone.WaitFor("Test not read"), Phone.Screen());
            Assert.Contains("This test batch has expired.", Phone.Screen());
        }

        [Fact]
        public async Task APhoneThatIsNotOnTheSupportedListIsRefusedAtSignIn()
        {
            _fixture.Navigate(n => n.Navigate<LoginViewModel>());
            Assert.True(Phone.WaitFor("Forgot password?"), Phone.Screen());
            // The device reports this model while the variable is set. The finally clears it, so
            // the sign-in after it, and later tests, see the usual model.
            Environment.SetEnvironmentVariable("ESSENTIALS_DEVICE_MODEL", "Moto G 5G");
            try
            {
                _fixture.LogIn("alice", "alice-pass-1");
                Assert.True(Phone.WaitFor("This device is not supported."), Phone.Screen());
                Assert.IsType<LoginPage>(Phone.CurrentPage);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ESSENTIALS_DEVICE_MODEL", null);
            }
            // Signing in again with the model cleared reaches the dashboard, so the refusal did
            // not block later sign-ins.
            _fixture.LogIn("alice", "alice-pass-1");
            await _fixture.Shown<HomePage>(30);
        }

        [Fact]
        public async Task TheReaderConfigurationAndDeviceParametersOfThePhoneAreFetchedAtSignInAndKept()
        {
            // A model of "Pixel 6" and a factor of 1.5 are expected back for the calprotectin
            // reader.
            var configuration = await Mvx.IoCProvider.Resolve<IReaderConfigurationService>().GetReaderConfiguration("Ralvolix_Calprotectin");
            Assert.Equal("Pixel 6", configuration?.DeviceModel);
            Assert.Equal(1.5, configuration.InitialHFactor);

            // Read on the main thread through Phone.Run, for patient 1, after sign-in has fetched
            // and kept the parameters.
            var parameters = Phone.Run(() => Mvx.IoCProvider.Resolve<IDeviceParameterService>().GetDeviceParameters(1));
            Assert.Equal("Pixel 6", parameters?.DeviceModel);
            Assert.Equal((0.0, 1.0, 0.0), (parameters.A, parameters.B, parameters.C));
        }
    }
}
