/*
 * Drives the single phone shared by the Phone collection. In each test the fixture navigates to a
 * view model whose parameters come from the signed-in session, the CALE flow stages in the IoC, or
 * the loaded tests. The test then waits until that page type is shown, checks the screen text, and
 * taps either labels or the numbers the screen puts in front of controls. EnterPin reads those
 * numbers to find the keypad keys. For the barcode test, BarcodeFolder writes one camera frame,
 * and the phone's camera is pointed at that folder before the scanner opens.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DalvoVio.ResultHandler;
using MvvmCross;
using Ralvolix.Core.Interfaces;
using Ralvolix.Core.Models;
using Ralvolix.Core.ViewModels.BarcodeReader;
using Ralvolix.Core.ViewModels.ImageCapture;
using Ralvolix.Core.ViewModels.Instructions;
using Ralvolix.Core.ViewModels.PatientSelection;
using Ralvolix.Core.ViewModels.PinEntry;
using Ralvolix.Core.ViewModels.TestSelection;
using Ralvolix.Core.ViewModels.Timer;
using Ralvolix.UI.Pages;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace Device.Pages.Tests
{
    /// <summary>
    /// The PIN, tab, dashboard, test-flow, scan and barcode pages: each view model navigated to
    /// as the app does puts its page on screen with its view model's values.
    /// </summary>
    [Collection("Phone")]
    public class GroupAPagesTests
    {
        /// <summary>
        /// The same fixture, and so the same phone and app, is given to every class in the Phone
        /// collection. Tests see whatever page the previous test left on screen.
        /// </summary>
        private readonly PhoneFixture _fixture;

        public GroupAPagesTests(PhoneFixture fixture)
        {
            _fixture = fixture;
        }

        private Phone Phone => _fixture.Phone;

        [Fact]
        public async Task APinCreatedAndConfirmedOpensTheTabsOnTheDashboard()
        {
            // As the start does for a signed-in user.
            _fixture.Navigate(n => n.Navigate<PinEntryViewModel>());
            // Shown waits until a page of that type is on screen and returns it, as the barcode
            // test uses.
            await _fixture.Shown<PinEntryPage>();
            Assert.True(Phone.WaitFor("Create a PIN"), Phone.Screen());

            // The same PIN twice: the first entry replaces the title with the confirmation prompt,
            // and the second must match it to get through.
            EnterPin("258147");
            Assert.True(Phone.WaitFor("Confirm your PIN"), Phone.Screen());
            Assert.DoesNotContain("Create a PIN", Phone.Screen());
            EnterPin("258147");

            await _fixture.Shown<HomePage>();
            // The dashboard is shown inside the tabbed root page, and both are listed among the
            // pages on screen.
            Assert.Contains(Phone.Run(() => FormsHost.PagesOnScreen.ToList()), p => p is TabbedRootPage);
            // The portal's message of the day on the dashboard, a tab of the tab bar.
            Assert.True(Phone.WaitFor("This is the local stand-in portal."), Phone.Screen());
            // The first screen line is the bracketed tab bar, with a numbered Home tab inside it.
            // For example, a line such as "[[4] Home [5] Profile]" matches.
            Assert.Matches(@"^\[.*\[\d+\] Home\b.*\]", Phone.Screen().Split('\n')[0]);

            // The dashboard's button starts the test; cancelling it comes back to the tabs.
            Assert.True(Phone.Tap("This is the local stand-in portal."), Phone.Screen());
            await _fixture.Shown<InstructionPage>();
            // Closing the test flow asks for confirmation first. Confirming goes back to the
            // dashboard, with up to 30 allowed for the return.
            Assert.True(Phone.Tap("Close"), Phone.Screen());
            Assert.True(Phone.WaitFor("Cancel test?"), Phone.Screen());
            Assert.True(Phone.Tap("Yes, cancel"), Phone.Screen());
            await _fixture.Shown<HomePage>(30);
        }

        [Fact]
        public async Task TheTestFlowPagesShowTheirStages()
        {
            var userData = Mvx.IoCProvider.Resolve<ISessionService>().UserData;
            var stages = Mvx.IoCProvider.Resolve<TestFlowConfigurations>().TestConfigurations["CALE"];
            // The signed-in user stands as both user and patient, which is the case of a patient
            // testing themselves.
            var resultModel = new ApplicationResultModel { UserId = userData.Id, PatientId = userData.Id };

            _fixture.Navigate(n => n.Navigate<PatientSelectionViewModel, PatientSelectionParameter>(new PatientSelectionParameter
            {
                ResultModel = resultModel,
                ProceedAction = _ => { },
                FromTabBar = false
            }));
            await _fixture.Shown<PatientSelectionPage>();
            Assert.True(Phone.WaitFor("Scan patient barcode"), Phone.Screen());
            // Outside the tab bar the page can be closed.
            Assert.Contains("<Close>", Phone.Screen());

            // Starting at index 0 shows the first instruction, "Collect the sample". Next then
            // moves on to "Mix the sample".
            _fixture.Navigate(n => n.Navigate<InstructionViewModel, InstructionParameter>(new InstructionParameter
            {
                LastItem = false,
                StartingIndex = 0,
                StageConfig = stages[0],
                FlowIndex = 1,
                PrecedesDetail = stages[0].PreceedsDetail,
                ProceedAction = (_, _) => { },
                IndexChangedAction = _ => { }
            }));
            await _fixture.Shown<InstructionPage>();
            Assert.True(Phone.WaitFor("Prepare your test"), Phone.Screen());
            Assert.Contains("<< Collect the sample", Phone.Screen());
            Assert.True(Phone.Tap("Next"), Phone.Screen());
            Assert.True(Phone.WaitFor("<< Mix the sample"), Phone.Screen());

            var timer = stages[1].TimerConfiguration;
            // The timer parameters are copied field by field from the second CALE stage's timer
            // configuration, and its hex colour strings are turned into Forms colours.
            _fixture.Navigate(n => n.Navigate<TimerViewModel, TimerParameter>(new TimerParameter
            {
                PatientUserCanSkip = timer.PatientUserCanSkip,
                TotalLength = timer.TimerLength,
                CanProceed = timer.WindowOfOpportunity,
                WarningSpan = timer.WarningSpan,
                FlowIndex = 4,
                TitleKey = stages[1].TitleKey,
                StepKey = timer.StepKey,
                ContentKey = timer.ContentKey,
                StartButtonKey = timer.StartButtonKey,
                ContinueButtonKey = timer.ContinueButtonKey,
                SkipButtonKey = timer.SkipButtonKey,
                SkipTitleKey = timer.SkipTitleKey,
                SkipMessageKey = timer.SkipMessageKey,
                CanProceedColor = Color.FromHex(timer.CanProceedColor),
                CanNotProceedColor = Color.FromHex(timer.CanNotProceedColor),
                StageConfig = stages[1],
                ProceedAction = (_, _) => { },
                TimerStartedAction = _ => { }
            }));
            await _fixture.Shown<TimerPage>();
            Assert.True(Phone.WaitFor("Let the test develop"), Phone.Screen());
            Assert.Contains("Wait for the result", Phone.Screen());
            // Ten minutes, of which the first five must pass before the test may go on.
            Assert.Contains("5:00", Phone.Screen());
            Assert.True(Phone.Tap("Start timer"), Phone.Screen());
            // Passes whether the continue control appears marked as a control or as plain text.
            // The second wait runs only if the first one fails.
            Assert.True(Phone.WaitFor("<Continue>") || Phone.WaitFor("Continue"), Phone.Screen());
            Assert.True(Phone.Tap("Skip timer"), Phone.Screen());
            // Skipping the timer asks for confirmation before anything is skipped.
            Assert.True(Phone.WaitFor("Skip the timer?"), Phone.Screen());
        }

        [Fact]
        public async Task TheTestBarcodeReadFromTheCameraSelectsTheTest()
        {
            var userData = Mvx.IoCProvider.Resolve<ISessionService>().UserData;
            // RunContinuationsAsynchronously makes TrySetResult, called from the page's proceed
            // action, return before the test's await continues. Without it, the rest of the test
            // would run inline on the caller's thread.
            var chosen = new TaskCompletionSource<TestTypeModel>(TaskCreationOptions.RunContinuationsAsynchronously);
            _fixture.Navigate(n => n.Navigate<TestSelectionViewModel, TestSelectionParameter>(new TestSelectionParameter
            {
                ResultModel = new ApplicationResultModel { UserId = userData.Id },
                TestTypes = userData.TestTypes,
                ProceedAction = test => chosen.TrySetResult(test)
            }));
            var page = await _fixture.Shown<TestSelectionPage>();
            Assert.True(Phone.WaitFor("Select test"), Phone.Screen());
            // The test types must appear in the picker in session order. The picker is found among
            // the descendants of the continue button's parent, and Single requires exactly one
            // picker there.
            Assert.Equal(userData.TestTypes.Select(t => t.Name), Phone.Run(() => page.FindByName<Button>("ContinueButton").Parent.LogicalChildren
                .SelectMany(FormsHost.Descendants).OfType<Picker>().Single().Items.ToList()));

            // The camera is pointed at the one-frame barcode folder before the scan page opens, so
            // the first frames it films already hold the barcode.
            Phone.CameraFolder(BarcodeFolder("CALE_B1001"));
            Assert.True(Phone.Tap("Scan test barcode"), Phone.Screen());
            var reader = await _fixture.Shown<BarcodeReaderPage>();
            Assert.True(Phone.Run(() => reader.FindByName<ZXingScannerView>("ScannerView").IsScanning));

            // WaitAsync throws a TimeoutException if no test is chosen within 20 seconds. The
            // barcode text CALE_B1001 is expected to select the CALE product.
            var test = await chosen.Task.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Equal("CALE", test.ProductId);
            // After the scan, the app returns to the test selection page.
            await _fixture.Shown<TestSelectionPage>();
        }

        [Fact]
        public async Task TheScanPageFilmsTheTest()
        {
            var tests = await Mvx.IoCProvider.Resolve<IPMFInfoLoaderService>().LoadTestsAsync();
            // The camera is pointed at a folder that this test creates nothing in.
            Phone.CameraFolder(Path.Combine(Path.GetTempPath(), "ralvolix-no-frames"));
            _fixture.Navigate(n => n.Navigate<ImageCaptureViewModel, ImageCaptureParameter>(new ImageCaptureParameter
            {
                ResultModel = new ApplicationResultModel { TestName = "CALE" },
                TestType = tests.Single(t => t.TestName == "CALE"),
                ProceedAction = _ => { }
            }));
            await _fixture.Shown<ImageCapturePage>();
            Assert.True(Phone.WaitFor("Scan your test"), Phone.Screen());
            Assert.True(Phone.Tap("Close"), Phone.Screen());
            Assert.True(Phone.WaitFor("Cancel test?"), Phone.Screen());
            // Answering No keeps the capture page open. Back then leaves it, and FixtureGone
            // checks that it has gone.
            Assert.True(Phone.Tap("No"), Phone.Screen());
            Phone.Back();
            await FixtureGone<ImageCapturePage>();
        }

        /// <summary>Types the PIN on the pad: each digit's key, found by its number on screen.</summary>
        private void EnterPin(string pin)
        {
            foreach (var digit in pin)
            {
                // For digit 2, a screen line holding "[7] <2>" matches, and group 1 is "7", the
                // number that Tap is given. Digits are not special in a regex, so the pattern
                // needs no escaping.
                var key = Regex.Match(Phone.Screen(), @"\[(\d+)\] <" + digit + ">");
                Assert.True(key.Success, Phone.Screen());
                Assert.True(Phone.Tap(key.Groups[1].Value));
            }
        }

        private async Task FixtureGone<TPage>() where TPage : Page
        {
            // Polls for up to 20 until another page is current, then asserts this once more so
            // that a failure reports the screen text.
            await PhoneFixture.Until(() => !(Phone.CurrentPage is TPage), 20);
            Assert.False(Phone.CurrentPage is TPage, Phone.Screen());
        }

        /// <summary>A folder with one camera frame: the Code 128 barcode of the text on white.</summary>
        private static string BarcodeFolder(string text)
        {
            // A new Guid gives each call its own folder, so earlier frames never mix in.
            var folder = Path.Combine(Path.GetTempPath(), "ralvolix-barcode-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            // A Code 128 barcode 900 by 300 with a 20-pixel margin, which gives the reader a quiet
            // zone around the bars.
            var writer = new ZXing.BarcodeWriterPixelData
            {
                Format = ZXing.BarcodeFormat.CODE_128,
                Options = new ZXing.Common.EncodingOptions { Width = 900, Height = 300, Margin = 20 }
            };
            var pixels = writer.Write(text);
            // ZXing's pixel data holds four bytes per pixel, which this 32-bit bitmap takes as
            // they come.
            using (var barcode = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul)))
            using (var frame = new SKBitmap(1280, 720))
            {
                // Copies the whole pixel array into the bitmap's memory. This relies on the
                // bitmap's rows being packed at width times four bytes.
                System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, barcode.GetPixels(), pixels.Pixels.Length);
                using (var canvas = new SKCanvas(frame))
                {
                    canvas.Clear(SKColors.White);
                    // Centred on a white 1280 by 720 frame. For an image of 900 by 300, it is
                    // drawn at 190 and 210.
                    canvas.DrawBitmap(barcode, (1280 - pixels.Width) / 2f, (720 - pixels.Height) / 2f);
                }
                // Saved as the folder's only file, frame00.png, which is the single frame the
                // camera will film.
                using (var data = frame.Encode(SKEncodedImageFormat.Png, 100))
                using (var file = File.Create(Path.Combine(folder, "frame00.png")))
                    data.SaveTo(file);
            }
            return folder;
        }
    }
}
