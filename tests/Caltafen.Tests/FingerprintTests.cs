/*
 * Xunit tests that run the Fingerprint app on the phone against a UResetServer created for each
 * test on a free loopback port. The constructor starts the server with a log of every request it
 * handles and clears the app's stored settings; Dispose closes the server's listener. Tests set
 * state up on the server side: Enroll makes users and OpenSignIn opens pending sign-ins. They
 * drive the app with links, taps and answers to its prompts, then check the app's saved settings
 * and view models against the server's record. That record is IsEnrolled, DeviceToken and
 * SignInOutcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.OS;
using Caltafen.Fingerprint.Models;
using Caltafen.uReset.Fingerprint;
using Caltafen.uReset.Fingerprint.Android;
using Caltafen.uReset.Fingerprint.View;
using Caltafen.uReset.Mobile.Services;
using Caltafen.uReset.Server;
using Xunit;

namespace Caltafen.Tests
{
    /// <summary>
    /// The Fingerprint app from its activity on the phone, with its own web client, against the
    /// server stand-in on a free loopback port.
    /// </summary>
    public class FingerprintTests : PhoneTest, IDisposable
    {
        private readonly StringWriter _serverRequests = new StringWriter();
        /// <summary>
        /// The server writes its request log from its handler threads through this synchronized
        /// wrapper of _serverRequests.
        /// </summary>
        private readonly TextWriter _serverLog;
        private readonly UResetServer _server;
        private readonly AndroidFingerprintIsolatedStoragePersister _persister = new AndroidFingerprintIsolatedStoragePersister();

        public FingerprintTests()
        {
            _serverLog = TextWriter.Synchronized(_serverRequests);
            _server = new UResetServer("127.0.0.1:" + FreePort(), _serverLog);
            _server.Start();
            _persister.Delete();
        }

        public void Dispose() => _server.Dispose();

        private static int FreePort()
        {
            // Port 0 lets the OS pick an unused loopback port. The listener is stopped right away
            // so that the server, or a test that needs a closed port, can use the number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private FingerprintSettings Settings => _persister.Load();

        private int UpdatePushTokenRequests()
        {
            lock (_serverLog)
            {
                // The log is read under a lock on _serverLog, the writer the server logs through.
                // Splitting on the action name yields one more piece than it has occurrences; a
                // log that names it twice splits into 3 pieces, giving 2.
                return _serverRequests.ToString().Split(new[] { FingerprintEndpointConstants.V2.Actions.UpdatePushToken }, StringSplitOptions.None).Length - 1;
            }
        }

        /// <summary>
        /// Read fresh from the shown page each time; the cast throws InvalidCastException when a
        /// page with another binding context is shown.
        /// </summary>
        private FingerprintAuthenticationViewModel Authentication => (FingerprintAuthenticationViewModel)Phone.ShownPage.BindingContext;

        private void Start(string link = null, Bundle extras = null) => Phone.Launch(typeof(MainActivity).Assembly, link, extras);

        /// <summary>
        /// Enrolls by scanning; a sign-in asked for is opened first, so the first poll finds it.
        /// </summary>
        private Guid Enroll(ChallengeType? challengeType, out SignIn signIn)
        {
            var enrollment = _server.Enroll();
            signIn = challengeType == null ? null : _server.OpenSignIn(enrollment.UserId, challengeType.Value);
            Start();
            Shown<FingerprintEnrollmentView>();
            Input("tap Scan QR-code");
            // The scanner is answered with the enrollment QR text, and the following prompt is
            // answered with y.
            Answer(enrollment.QrText);
            Answer("y");
            Shown<FingerprintAuthenticationView>();
            return enrollment.UserId;
        }

        private Guid Enroll() => Enroll(null, out _);

        /// <summary>
        /// Waits until the shown authentication view model holds a pending request for the user to
        /// decide.
        /// </summary>
        private void Decides() => Until(() => Authentication.HasPendingAuthenticationRequestDecision);

        [Fact]
        public void EnrollsByAScannedQrCode()
        {
            var userId = Enroll();

            Assert.True(_server.IsEnrolled(userId));
            // The saved URL is the stsUrl plus /Authentication, the prefix under which the server
            // serves its actions.
            Assert.Equal(_server.StsUrl + "/Authentication", Settings.Url);
            Assert.Equal(userId, Settings.UserId);
            Assert.False(string.IsNullOrEmpty(Settings.DevicePushNotificationToken));
            // The server stores the device token sent with CompleteEnrollment, so it must equal
            // the token the app saved.
            Assert.Equal(_server.DeviceToken(userId), Settings.DevicePushNotificationToken);
        }

        [Fact]
        public void EnrollsFromALinkAtStartAndWhileRunning()
        {
            var first = _server.Enroll();
            Start(first.Link);
            Answer("y");
            Shown<FingerprintAuthenticationView>();
            Assert.True(_server.IsEnrolled(first.UserId));
            var second = _server.Enroll();

            // A second enrollment link arriving while the app runs enrolls the new user and
            // replaces the saved UserId.
            Input("link " + second.Link);
            Answer("y");

            Until(() => _server.IsEnrolled(second.UserId) && Settings.UserId == second.UserId);
            Shown<FingerprintAuthenticationView>();
        }

        [Theory]
        [InlineData(ChallengeType.None)]
        [InlineData(ChallengeType.NumberInput)]
        [InlineData(ChallengeType.Qr)]
        public void ApprovesASignIn(ChallengeType challengeType)
        {
            var userId = Enroll(challengeType, out var signIn);

            // A NumberInput challenge is answered by typing the six-digit number before approving.
            // A Qr challenge is answered by approving and then scanning the QR text. A None
            // challenge needs neither step. Every case ends with a y at the fingerprint prompt.
            if (challengeType == ChallengeType.NumberInput)
            {
                Decides();
                Input("type Number=" + signIn.Number, "tap Approve");
            }
            else if (challengeType == ChallengeType.Qr)
            {
                Decides();
                Input("tap Approve");
                Answer(signIn.QrText);
            }

            Answer("y");
            Shows("Successfully authenticated!");
            // The server records Authenticated only after it has checked both the challenge and
            // the signature against the enrolled public key.
            Assert.Equal("Authenticated", _server.SignInOutcome(userId));
        }

        [Fact]
        public void RejectsByTheRejectButtonByDeclineOnThePromptAndByCancel()
        {
            var userId = Enroll(ChallengeType.NumberInput, out _);
            Decides();
            Input("tap Reject");
            Shows("You have rejected the authentication request.");
            Assert.Equal("Rejected", _server.SignInOutcome(userId));

            // Each new sign-in is opened on the server before tapping Back, so the app finds it on
            // its next poll.
            _server.OpenSignIn(userId, ChallengeType.None);
            Input("tap Back");
            Answer("c");
            Shows("You have rejected the authentication request.");
            Assert.Equal("Rejected", _server.SignInOutcome(userId));

            _server.OpenSignIn(userId, ChallengeType.None);
            Input("tap Back");
            Until(() => Phone.IsAsking);
            // The cancel command is run on the main thread while the prompt is open. The wait then
            // expects the prompt to close and the server to record the rejection.
            Phone.Post(() => Authentication.CancelAuthenticationCommand.Execute(null));
            Until(() => !Phone.IsAsking && _server.SignInOutcome(userId) == "Rejected");
        }

        [Fact]
        public void BrowserLinkWithoutItsChallengeIsRefusedAndWithItSignsInAndCloses()
        {
            var userId = Enroll();
            var signIn = _server.OpenSignIn(userId, ChallengeType.NumberInput);

            // Removing the challenge parameter leaves a browser link the app refuses, since this
            // sign-in expects a number.
            Input("link " + signIn.Link.Replace("&challenge=" + signIn.Number, string.Empty));
            Shows("Unable to complete the authentication request.");

            Input("link " + signIn.Link);
            Answer("y");
            // With the full link and an approved fingerprint, the app signs in and then closes.
            Until(() => Phone.IsOff);
            Assert.Equal("Authenticated", _server.SignInOutcome(userId));
        }

        [Fact]
        public void ScanOfAnotherCodeOrNoneIsRefused()
        {
            Start();
            Shown<FingerprintEnrollmentView>();

            Input("tap Scan QR-code");
            Answer("https://example.test/not-an-enrollment");
            Shows("The scanned code is not intended for Fingerprint registration");

            Input("tap Scan QR-code");
            Answer(string.Empty);
            Shows("Unable to read the QR-code.");
        }

        [Fact]
        public void EnrollmentShowsWhyTheServerOrTheNetworkRefusedIt()
        {
            // The server has no user with a fresh random userId, so StartEnrollment answers
            // NoSession, and the app shows that code.
            Start($"caltafenfingerprint://enroll?stsUrl={Uri.EscapeDataString(_server.StsUrl)}&userId={Guid.NewGuid()}");
            Shows("The server responded with the following error code: NoSession.");

            // Nothing listens on the new free port, so the request fails to connect and nothing is
            // saved.
            Input($"link caltafenfingerprint://enroll?stsUrl=http%3A%2F%2F127.0.0.1%3A{FreePort()}&userId={Guid.NewGuid()}");
            Shows("Failed to connect to the server, please check your internet connection");
            Assert.False(Settings.IsEnrolled());
        }

        [Fact]
        public void ChallengesOfTheWrongLengthAreRefused()
        {
            var userId = Enroll(ChallengeType.NumberInput, out _);
            Decides();
            // The server's number challenge has six digits and its QR challenge 64 characters, so
            // "12" and "tooShort" are refused before anything is sent. The null outcome at 888
            // confirms that no sign-in ended.
            Input("type Number=12", "tap Approve");
            Shows("Invalid number challenge.");

            _server.OpenSignIn(userId, ChallengeType.Qr);
            Input("tap Back");
            Decides();
            Input("tap Approve");
            Answer("caltafenfingerprint://authenticate?challenge=tooShort");
            Shows("Invalid QR-code for authentication.");
            Assert.Null(_server.SignInOutcome(userId));
        }

        [Fact]
        public void FailedFingerprintsCountDownAndTheFourthEndsTheSignIn()
        {
            Enroll(ChallengeType.None, out _);
            // Each n is a fingerprint that does not match; three failures bring the count to 0
            // tries left and stop the fingerprint process.
            Answer("n");
            Answer("n");
            Answer("n");
            Shows("Unable to recognize fingerprint, please try again. 0 tries left.");
            Assert.False(Authentication.IsFingerprintAuthenticationProcess);

            Answer("n");
            Shows("Unable to recognize the provided fingerprint");
        }

        [Fact]
        public void CombinedCallbackSharesThreeTriesBetweenFailuresAndHelp()
        {
            var source = new TaskCompletionSource<string>();
            var results = new List<FingerprintCallbackResult>();
            var callback = new CombinedAuthenticationCallback("data", results.Add, source);

            // Failures and help messages count against the same three tries. The first three calls
            // report 2, 1 and 0 tries left, and help is reported with Error status and its
            // message. The fourth call, a help message with no tries left, adds no result and
            // instead faults the task with FingerprintAuthenticationHelpException.
            callback.OnAuthenticationFailed();
            callback.OnAuthenticationHelp("Move your finger");
            callback.OnAuthenticationFailed();
            Assert.False(source.Task.IsCompleted);
            callback.OnAuthenticationHelp("Move your finger");

            Assert.Equal(new[] { FingerprintAuthenticationCallbackStatus.Failed, FingerprintAuthenticationCallbackStatus.Error, FingerprintAuthenticationCallbackStatus.Failed },
                results.ConvertAll(r => r.Status).ToArray());
            Assert.Equal(new[] { 2, 1, 0 }, results.ConvertAll(r => r.NumberOfTriesLeft).ToArray());
            Assert.Equal("Move your finger", results[1].ErrorMessage);
            Assert.IsType<FingerprintAuthenticationHelpException>(source.Task.Exception.InnerException);
        }

        [Fact]
        public void PushTokenRefreshIsSavedOnlyWhenTheServerTakesIt()
        {
            var userId = Enroll();
            var old = Settings.DevicePushNotificationToken;

            Input("newtoken");
            // The first refresh sends the token the server holds as the old one, so the server
            // accepts it and the app saves the new token.
            Until(() => Settings.DevicePushNotificationToken is string token && token != old && token == _server.DeviceToken(userId));

            // Saving "stale" makes the old token sent by the next refresh differ from the
            // server's, so the server refuses it. The test waits for the second UpdatePushToken
            // request to reach the server's log before checking that the app kept "stale".
            _persister.Save(new FingerprintSettings(Settings.Url, userId, "stale"));
            Input("newtoken");
            Until(() => UpdatePushTokenRequests() == 2);
            Assert.Equal("stale", Settings.DevicePushNotificationToken);
            Assert.NotEqual("stale", _server.DeviceToken(userId));
        }

        [Fact]
        public void PushedMessageIsShownAsANotification()
        {
            Start();
            Shown<FingerprintEnrollmentView>();

            // The pushed text before the bar becomes the notification's title and the text after
            // it its body.
            Input("push Sign-in|Approve the sign-in to uReset");

            Until(() => Printed.Contains("(notification: Sign-in - Approve the sign-in to uReset)"));
        }

        [Fact]
        public void UnhandledExceptionOpensTheLogView()
        {
            Start();
            Shown<FingerprintEnrollmentView>();

            Phone.Post(() => throw new InvalidOperationException("Broken on the main thread"));

            var log = (FingerprintLogViewModel)Shown<FingerprintLogView>().BindingContext;
            Assert.Contains("Broken on the main thread", log.LogMessage);
        }

        [Fact]
        public void SleepStopsPollingAndResumeStartsItAgain()
        {
            var userId = Enroll();
            var authentication = Authentication;
            // Polling shows as IsWorking; it must be on before sleep so that its stopping is
            // observed.
            Until(() => authentication.IsWorking);

            Input("sleep");
            Until(() => !authentication.IsWorking);
            // The sign-in is opened while the app sleeps, so it can only be found by the polling
            // that resume restarts.
            _server.OpenSignIn(userId, ChallengeType.NumberInput);
            Input("resume");

            Decides();
        }

        [Fact]
        public void OldFingerprintAddressIsMigratedAtStartAndAnAddressNotServedFailsThePoll()
        {
            var userId = Enroll(ChallengeType.NumberInput, out _);
            // Stores an older-style address ending in /fingerprint, which the next start should
            // migrate to /Authentication.
            _persister.Save(new FingerprintSettings(_server.StsUrl + "/fingerprint", userId, Settings.DevicePushNotificationToken));

            Restart();
            Start();

            Shown<FingerprintAuthenticationView>();
            Assert.Equal(_server.StsUrl + "/Authentication", Settings.Url);
            Decides();

            // Migration turns this address into /fingerprintapp/Authentication. The server serves
            // actions only under /Authentication/ and answers other paths with 404, so the poll
            // fails and the app shows its error.
            _persister.Save(new FingerprintSettings(_server.StsUrl + "/fingerprintapp/fingerprint", userId, Settings.DevicePushNotificationToken));
            Restart();
            Start();

            Shows("Unable to get the Fingerprint authentication information, please try again");
            Assert.Equal(_server.StsUrl + "/fingerprintapp/Authentication", Settings.Url);
        }

        [Fact]
        public void InformationShowsTheVersionAndUnhidesTheLog()
        {
            Start();
            Shown<FingerprintEnrollmentView>();

            Input("tap Information");
            var information = (FingerprintInformationViewModel)Shown<FingerprintInformationView>().BindingContext;
            Assert.Equal("1.0.0.0", information.VersionNumber);
            // The log view stays disabled until Version is tapped, and the log then shows the push
            // token.
            Assert.False(information.IsLogViewEnabled);
            Input("tap Version", "tap Log");

            var log = (FingerprintLogViewModel)Shown<FingerprintLogView>().BindingContext;
            Until(() => log.PushNotificationToken?.StartsWith("Push token: ") == true);
            Assert.Contains("Moving next from FingerprintInformationViewModel", log.LogMessage);
            Input("tap Back");
            Shown<FingerprintInformationView>();
        }

        [Fact]
        public void LinkExtrasWinOverItsQueryOrKeepItAndALinkMissingKeysStartsPlainly()
        {
            // The link has a stsUrl but no userId, so the app starts on enrollment without working
            // on it. The posted flag lets the main thread get past the launch before IsWorking is
            // checked.
            Start("caltafenfingerprint://enroll?stsUrl=" + Uri.EscapeDataString(_server.StsUrl));
            var enrollment = (FingerprintEnrollmentViewModel)Shown<FingerprintEnrollmentView>().BindingContext;
            var settled = false;
            Phone.Post(() => settled = true);
            Until(() => settled);
            Assert.False(enrollment.IsWorking);

            var user = _server.Enroll();
            var extras = new Bundle();
            extras.PutString("stsUrl", _server.StsUrl);
            extras.PutString("userId", user.UserId.ToString());
            // The link's query points at a closed port and an unknown user, while the extras name
            // the real server and user; enrollment succeeding shows that the extras win.
            Start($"caltafenfingerprint://enroll?stsUrl=http%3A%2F%2F127.0.0.1%3A{FreePort()}&userId={Guid.NewGuid()}", extras);
            Answer("y");
            Until(() => _server.IsEnrolled(user.UserId));
            Shown<FingerprintAuthenticationView>();

            var next = _server.Enroll();
            var browserExtras = new Bundle();
            // This extra names the calling browser and carries no enrollment keys, so the link's
            // own query is used and enrolls the next user.
            browserExtras.PutString("com.android.browser.application_id", "com.android.chrome");
            Start(next.Link, browserExtras);
            Answer("y");
            Until(() => _server.IsEnrolled(next.UserId));
        }
    }
}
