/*
 * Xunit tests that drive the Authenticator app on the phone through the PhoneTest helpers. Each
 * test launches MainActivity, optionally with a link or extras, and feeds it taps, typed text and
 * scan results. The tests then check three things: which view is shown, what secret the
 * isolated-storage persister holds, and that the displayed codes are TOTP codes of that secret,
 * recomputed with OtpNet. The constructor deletes the stored settings before each test, and tests
 * that need a secret save one before launching. Call runs an App entry point on the main thread
 * and waits for the page and navigation stack it should leave.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Caltafen.uReset.Authenticator;
using Caltafen.uReset.Authenticator.Android;
using Caltafen.uReset.Mobile.Services;
using OtpNet;
using Xamarin.Forms;
using Xunit;

namespace Caltafen.Tests
{
    public class AuthenticatorTests : PhoneTest
    {
        /// <summary>
        /// The secret the tests save or type. At 467 it is typed in groups of four with spaces, and
        /// the test expects it to be stored as this unspaced form.
        /// </summary>
        private const string Secret = "JBFHX9CSUMMI2IFV";
        private readonly AndroidAuthenticatorIsolatedStoragePersister _persister = new AndroidAuthenticatorIsolatedStoragePersister();

        public AuthenticatorTests()
        {
            // xUnit builds a new instance for each test, so every test starts with no stored
            // secret; the Assert.Null(Saved) checks depend on this.
            _persister.Delete();
        }

        private void Start(string link = null, Bundle extras = null) => Phone.Launch(typeof(MainActivity).Assembly, link, extras);

        /// <summary>
        /// Loads from storage on every read rather than caching, so Until conditions can poll it
        /// while the app saves in the background.
        /// </summary>
        private string Saved => _persister.Load().Secret;

        private App App => (App)Xamarin.Forms.Application.Current;

        private NavigationControllerBase<AuthenticatorSettings> Navigation => MobileApplicationServices<AuthenticatorSettings>.Instance.NavigationController;

        private void StartWithSavedSecret()
        {
            // Saving before the launch makes the app open straight on the code view instead of the
            // setup view.
            _persister.Save(new AuthenticatorSettings { Secret = Secret });
            Start();
            Shown<GenerateCodeView>();
        }

        private static void AssertIsACodeOf(string secret, string code)
        {
            var totp = new Totp(Base32Encoding.ToBytes(secret));
            // Spaces are stripped because the view shows codes as "123 456". Both the current code
            // and the code of one second earlier are accepted, so a code shown just before a TOTP
            // step boundary still matches when checked just after it.
            Assert.Contains(code.Replace(" ", string.Empty), new[] { totp.ComputeTotp(DateTime.UtcNow.AddSeconds(-1)), totp.ComputeTotp() });
        }

        [Fact]
        public void TypedSecretIsSavedAndItsCodesShown()
        {
            Start();
            Shown<SetupSecretView>();

            Input("tap Enter secret", "type Secret=JBSW Y3DP EHPK 3PXP", "tap Save");

            var code = (CodeVm)Shown<GenerateCodeView>().BindingContext;
            Assert.Equal(Secret, Saved);
            // The code starts as an empty string and is filled in later by the view, so the test
            // waits before checking it.
            Until(() => code.Code != string.Empty);
            AssertIsACodeOf(Secret, code.Code);
            Assert.Matches("^[0-9]{3} [0-9]{3}$", code.Code);
            // The elapsed part of the current code's interval is a fraction, so it must lie
            // between 0 and 1.
            Assert.InRange(code.PartOfIntervalEllapsed, 0, 1);
        }

        [Fact]
        public void EmptyAndIllegalSecretsAreRefusedAndTheWorkingOneStays()
        {
            StartWithSavedSecret();
            Input("tap Next");
            Shown<SetupSecretView>();

            Input("tap Enter secret", "tap Save");
            Shows("The secret cannot be empty");

            Input("type Secret=ABC1!", "tap Save");
            Shows("The secret contains illegal characters");
            // Both refused inputs leave the secret saved by StartWithSavedSecret in place.
            Assert.Equal(Secret, Saved);

            Input("tap Back");
            var code = (CodeVm)Shown<GenerateCodeView>().BindingContext;
            Until(() => code.Code != string.Empty);
            AssertIsACodeOf(Secret, code.Code);
        }

        [Fact]
        public void ScannedOtpauthCodeSetsUpTheSecret()
        {
            Start();
            Shown<SetupSecretView>();

            // The scan result is an otpauth URI, and the secret is expected to be taken from its
            // secret parameter.
            Input("tap Scan QR-code", "otpauth://totp/Caltafen:user?secret=" + Secret + "&issuer=Caltafen");

            Shown<GenerateCodeView>();
            Assert.Equal(Secret, Saved);
        }

        [Fact]
        public void UnreadableScanAndCodeWithoutSecretAreRefused()
        {
            Start();
            Shown<SetupSecretView>();

            Input("tap Scan QR-code", string.Empty);
            Shows("Unable to read the QR-code.");

            Input("tap Scan QR-code", "otpauth://totp/Caltafen:user?issuer=Caltafen");
            // The flag is set by a posted action and waited for, so the checks below run only
            // after the main thread has handled that post following the second scan.
            var scanned = false;
            Phone.Post(() => scanned = true);
            Until(() => scanned);
            Shows("Unable to read the QR-code.");
            Assert.IsType<SetupSecretView>(Phone.ShownPage);
            Assert.Null(Saved);
        }

        [Fact]
        public void RefusedCameraPermissionIsExplained()
        {
            // Denying the camera permission before launch makes the scan fail on permission.
            Phone.RefusedPermissions.Add(global::Android.Manifest.Permission.Camera);
            Start();
            Shown<SetupSecretView>();

            Input("tap Scan QR-code");

            Shows("grant permission for Caltafen Authenticator to access your device's camera");
        }

        [Fact]
        public void CopyPutsTheCodeOnTheClipboardForAWhile()
        {
            StartWithSavedSecret();
            var code = (CodeVm)Phone.ShownPage.BindingContext;
            Until(() => code.Code != string.Empty);

            Input("tap Copy code");

            Shows("The code has been copied");
            // The copied text is read back from the Android clipboard service and must have the
            // same grouped form as the shown code.
            var clipboard = (ClipboardManager)global::Android.App.Application.Context.GetSystemService(Context.ClipboardService);
            Assert.Matches("^[0-9]{3} [0-9]{3}$", clipboard.PrimaryClip.GetItemAt(0).Text);
            Assert.True(code.WasCodeCopiedRecently);
        }

        [Fact]
        public void PagesLeadFromCodeToSetupToInformationToTheHiddenLogAndBack()
        {
            StartWithSavedSecret();
            var code = (CodeVm)Phone.ShownPage.BindingContext;
            var ticks = 0;
            // Counts property changes of the code view model as ticks of its timer.
            code.PropertyChanged += (sender, args) => ticks++;

            Input("tap Next");
            Shown<SetupSecretView>();
            // The code page's timer stops once it is left, at its next tick.
            Phone.RunUntil(() => false, TimeSpan.FromMilliseconds(300));
            ticks = 0;
            // The assert expects the 500 ms wait to time out with no tick at all while the code
            // page is left.
            Assert.False(Phone.RunUntil(() => ticks > 0, TimeSpan.FromMilliseconds(500)));
            Input("tap Next");
            var information = (InfoVm)Shown<InformationView>().BindingContext;
            Assert.Equal("1.0.0.0", information.VersionNumber);
            Assert.False(information.CanGoNext);

            // Tapping Version is what turns on CanGoNext, which leads on to the hidden log view.
            Input("tap Version");
            Until(() => information.CanGoNext);
            Input("tap Next");
            var log = (LogVm)Shown<AuthenticatorLogView>().BindingContext;
            Assert.Contains("Moving next from InfoVm", log.LogMessage);

            Input("tap Back");
            Shown<InformationView>();
            Input("tap Back");
            Shown<SetupSecretView>();
            Input("tap Back");
            Shown<GenerateCodeView>();
            Assert.Equal(new[] { ViewType.GenerateCodeView }, Navigation.PageStack.ToArray());
            Until(() => ticks > 0);
        }

        /// <summary>
        /// Runs start on the main thread with the running App. It then waits until the call has
        /// returned, the page registered for shown is displayed and the stack depth equals stack's
        /// length. Only then does it check the stack's contents, so a transient stack of the right
        /// depth is still caught by the final assert.
        /// </summary>
        private void Call(Action<App> start, ViewType shown, params ViewType[] stack)
        {
            var done = false;
            Phone.Post(() =>
            {
                start(App);
                done = true;
            });
            Until(() => done && Phone.ShownPage == Navigation.Views[shown] && Navigation.PageStack.Count == stack.Length);
            Assert.Equal(stack, Navigation.PageStack.ToArray());
        }

        [Fact]
        public void AppSwitchesToCodesOrSetupFromEachStartAndCurrentPage()
        {
            const ViewType Code = ViewType.GenerateCodeView, Setup = ViewType.SetupView;
            StartWithSavedSecret();

            // Started on codes and showing them: nothing to switch.
            Call(app => app.StartAuthentication(), Code, Code);
            // Started on codes, showing setup: back to codes alone.
            Input("tap Next");
            Shown<SetupSecretView>();
            Call(app => app.StartAuthentication(), Code, Code);
            // Started on codes, showing codes: setup takes the new secret and leads to codes.
            Call(app => app.StartEnrollment(new ParameterizedEnrollmentInformation("GEZDGNBVGY3TQOJQ")), Code, Setup, Code);
            Assert.Equal("GEZDGNBVGY3TQOJQ", Saved);
            // Started on setup, showing codes: codes stay; setup starts again for the next secret.
            Call(app => app.StartAuthentication(), Code, Setup, Code);
            Call(app => app.StartEnrollment(new ParameterizedEnrollmentInformation(Secret)), Code, Setup, Code);
            Assert.Equal(Secret, Saved);
            // Started on setup and showing it: setup stays, the secret waits for its next load.
            Input("back");
            Shown<SetupSecretView>();
            Call(app => app.StartEnrollment(new ParameterizedEnrollmentInformation("GEZDGNBVGY3TQOJQ")), Setup, Setup);
            Assert.Equal(Secret, Saved);
            // Started on setup, showing setup: codes start again.
            Call(app => app.StartAuthentication(), Code, Code);
            // Setup's next load saves the waiting secret.
            Input("tap Next");
            Until(() => Saved == "GEZDGNBVGY3TQOJQ" && Phone.ShownPage is GenerateCodeView);
            // Started on codes, showing setup: setup stays.
            Input("tap Next");
            Shown<SetupSecretView>();
            Call(app => app.StartEnrollment(new ParameterizedEnrollmentInformation(Secret)), Setup, Code, Setup);
            Assert.Equal("GEZDGNBVGY3TQOJQ", Saved);
        }

        [Fact]
        public void EnrollLinkSavesItsSecretAndTheExtraWins()
        {
            // The enroll link's secret query value is saved and the code view opens.
            Start("caltafenauthenticator://enroll?secret=" + Secret);
            Shown<GenerateCodeView>();
            Assert.Equal(Secret, Saved);

            var extras = new Bundle();
            extras.PutString("secret", "GEZDGNBVGY3TQOJQ");
            // The second launch carries the same link plus a secret extra; the extra's value is
            // the one that ends up saved.
            Start("caltafenauthenticator://enroll?secret=" + Secret, extras);
            Until(() => Saved == "GEZDGNBVGY3TQOJQ");
            Shown<GenerateCodeView>();
        }

        [Fact]
        public void LinksWithoutASecretToEnrollStartPlainly()
        {
            // An authenticate link is not an enrollment, so its secret is ignored and setup is
            // shown.
            Start("caltafenauthenticator://authenticate?secret=" + Secret);
            Shown<SetupSecretView>();

            Input("link caltafenauthenticator://enroll?issuer=Caltafen");
            // A link opened while running comes in through a second ParameterizedStartActivity in
            // the foreground; the wait checks that its data is this link and that setup is still
            // shown.
            Until(() => Phone.Foreground is ParameterizedStartActivity second && second.Intent.DataString.EndsWith("issuer=Caltafen") && Phone.ShownPage is SetupSecretView);
            Assert.Null(Saved);
        }

        [Fact]
        public void UnhandledExceptionOnTheMainThreadIsLoggedAndHandled()
        {
            Start();
            Shown<SetupSecretView>();

            Phone.Post(() => throw new InvalidOperationException("Broken on the main thread"));

            // The exception thrown inside the posted action must reach the Tracer log, and
            // Phone.IsOff staying false shows that the app kept running.
            Until(() => Tracer.Instance.PrintLogMessages.Contains("Broken on the main thread"));
            Assert.False(Phone.IsOff);
        }
    }
}
