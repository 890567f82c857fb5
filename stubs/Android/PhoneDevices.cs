// Stands in for the phone's parts the apps use: its fingerprint prompt, screen power, system services (clipboard,
// notifications, power), the main executor, and Firebase messaging (its token and the messages pushed to the app).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidX.Biometric;
using Firebase.Messaging;

namespace Android.StandIn
{
    public sealed partial class Phone
    {
        private const int PromptAttempts = 5;
        private readonly ClipboardManager _clipboard = new ClipboardManager();
        private readonly NotificationManager _notificationManager = new NotificationManager();
        private readonly Android.OS.PowerManager _powerManager = new Android.OS.PowerManager();
        private BiometricPrompt _prompt;
        private Action<string> _promptReader;

        public bool IsScreenOn { get; private set; } = true;

        /// <summary>
        /// The installed app's package, which owns its storage.
        /// </summary>
        public string PackageName => (_app ?? Foreground?.GetType().Assembly)?.GetName().Name ?? "android";

        internal List<Firebase.FirebaseApp> FirebaseApps { get; } = new List<Firebase.FirebaseApp>();

        internal FirebaseMessaging Messaging { get; set; }

        internal Java.Util.Concurrent.IExecutor MainExecutor => new Executor(MainThread);

        /// <summary>
        /// The messaging token of this install: made once and kept in the app's storage.
        /// </summary>
        internal string PushToken => ReadPushToken() ?? NewToken();

        internal void TurnScreenOn()
        {
            if (!IsScreenOn)
            {
                IsScreenOn = true;
                Print("(the screen turns on)");
            }
        }

        /// <summary>
        /// A new token replaces the old, and the app's messaging service hears of it.
        /// </summary>
        internal void NewPushToken()
        {
            var token = NewToken();
            OnService(service => service.OnNewToken(token));
        }

        internal void ShowBiometricPrompt(BiometricPrompt prompt, BiometricPrompt.PromptInfo info, BiometricPrompt.CryptoObject crypto)
        {
            MainThread.Post(() =>
            {
                _prompt = prompt;
                var failures = 0;
                Print($"(fingerprint prompt \"{info.Title}\": y = an enrolled finger, n = a finger it does not know, c = {info.NegativeButtonText})");
                _promptReader = answer =>
                {
                    switch (answer.Trim())
                    {
                        case "y":
                            ClosePrompt();
                            crypto.Signature.IsUserAuthenticated = true;
                            prompt.Report(callback => callback.OnAuthenticationSucceeded(new BiometricPrompt.AuthenticationResult(crypto)));
                            return;
                        case "c":
                            ClosePrompt();
                            prompt.Report(callback => callback.OnAuthenticationError(BiometricPrompt.ErrorNegativeButton, new Java.Lang.JavaString(info.NegativeButtonText)));
                            return;
                        // After the fifth unknown finger the prompt closes with Android's lockout
                        // error, but the count belongs to this one prompt, so the next prompt
                        // starts again at zero, with none of Android's timed lockout.
                        case "n" when ++failures >= PromptAttempts:
                            ClosePrompt();
                            prompt.Report(callback => callback.OnAuthenticationError(BiometricPrompt.ErrorLockout, new Java.Lang.JavaString("Too many attempts. Try again later.")));
                            return;
                        case "n":
                            Print("(not recognized)");
                            prompt.Report(callback => callback.OnAuthenticationFailed());
                            break;
                        default:
                            Print("(the prompt takes y, n or c)");
                            break;
                    }

                    ReadLine(_promptReader);
                };
                ReadLine(_promptReader);
            });
        }

        internal void CancelBiometricPrompt(BiometricPrompt prompt)
        {
            MainThread.Post(() =>
            {
                if (_prompt != prompt)
                {
                    return;
                }

                ClosePrompt();
                Print("(the fingerprint prompt is cancelled)");
                prompt.Report(callback => callback.OnAuthenticationError(BiometricPrompt.ErrorCanceled, new Java.Lang.JavaString("Fingerprint operation canceled.")));
            });
        }

        private void ClosePrompt()
        {
            if (_lineWaiter == _promptReader)
            {
                _lineWaiter = null;
            }

            _prompt = null;
            _promptReader = null;
        }

        /// <summary>
        /// push title|body: a data message for the app's messaging service.
        /// </summary>
        private void Push(string argument)
        {
            var separator = argument.IndexOf('|');
            var intent = new Intent(FirebaseMessagingService.MessagingEvent)
                .PutExtra("title", separator < 0 ? argument : argument.Substring(0, separator))
                .PutExtra("body", separator < 0 ? string.Empty : argument.Substring(separator + 1));
            OnService(service => service.HandleIntent(intent));
        }

        /// <summary>
        /// Services run on a worker thread; what they throw crashes the app as on Android.
        /// </summary>
        private void OnService(Action<FirebaseMessagingService> call)
        {
            var type = (_app ?? Foreground?.GetType().Assembly)?.GetTypes().FirstOrDefault(t =>
                typeof(FirebaseMessagingService).IsAssignableFrom(t) &&
                t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(FirebaseMessagingService.MessagingEvent)));
            if (type == null)
            {
                return;
            }

            Task.Run(() =>
            {
                try
                {
                    call((FirebaseMessagingService)Activator.CreateInstance(type));
                }
                catch (Exception e)
                {
                    var failure = ExceptionDispatchInfo.Capture(e);
                    MainThread.Post(failure.Throw);
                }
            });
        }

        internal Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case Context.ClipboardService:
                    return _clipboard;
                case Context.NotificationService:
                    return _notificationManager;
                case Context.PowerService:
                    return _powerManager;
                // Every other service name, such as the connectivity or vibrator service, gives
                // null here, where Android hands back the manager of each system service it has.
                default:
                    return null;
            }
        }

        private string ReadPushToken()
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                if (!storage.FileExists(PushTokenFile))
                {
                    return null;
                }

                using (var reader = new StreamReader(new IsolatedStorageFileStream(PushTokenFile, FileMode.Open, storage)))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private string NewToken()
        {
            var bytes = new byte[48];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            // Forty-eight random bytes give a 64-character URL-safe Base64 token with no padding;
            // Firebase's real token comes from its servers, while this one is made on the phone
            // and kept only in the isolated store.
            var token = Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_');
            using (var storage = IsolatedStorageFile.GetUserStoreForAssembly())
            using (var writer = new StreamWriter(new IsolatedStorageFileStream(PushTokenFile, FileMode.Create, storage)))
            {
                writer.Write(token);
            }

            return token;
        }

        private string PushTokenFile => PackageName + ".push-token";

        private sealed class Executor : Java.Lang.Object, Java.Util.Concurrent.IExecutor
        {
            private readonly MainThread _mainThread;

            public Executor(MainThread mainThread)
            {
                _mainThread = mainThread;
            }

            public void Execute(Java.Lang.IRunnable command) => _mainThread.Post(command.Run);
        }
    }
}
