// Stands in for AndroidX.Biometric, AndroidX.Lifecycle and the main executor: the phone has a fingerprint sensor with an
// enrolled finger, and its prompt takes the user's answer from the next line.
using System;
using Android.Content;
using Android.StandIn;
using AndroidX.Fragment.App;
using Java.Util.Concurrent;

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    public interface IRunnable
    {
        void Run();
    }

    /// <summary>
    /// A Java string: ToString gives its text.
    /// </summary>
    internal sealed class JavaString : Object, ICharSequence
    {
        private readonly string _text;

        public JavaString(string text)
        {
            _text = text;
        }

        public override string ToString() => _text;
    }
}

namespace Java.Util.Concurrent
{
    public interface IExecutor
    {
        void Execute(Java.Lang.IRunnable command);
    }
}

namespace AndroidX.Core.Content
{
    using Android.App;

    public static partial class ContextCompat
    {
        public static IExecutor GetMainExecutor(Context context) => Phone.Current.MainExecutor;
    }
}

namespace AndroidX.Lifecycle
{
    public abstract class Lifecycle : Java.Lang.Object
    {
        public abstract State CurrentState { get; }

        public sealed class State : Java.Lang.Object
        {
            public static readonly State Created = new State("CREATED");
            public static readonly State Started = new State("STARTED");
            public static readonly State Resumed = new State("RESUMED");
            public static readonly State Destroyed = new State("DESTROYED");

            private readonly string _name;

            private State(string name)
            {
                _name = name;
            }

            public override string ToString() => _name;
        }
    }

    internal sealed class ActivityLifecycle : Lifecycle
    {
        private readonly Android.App.Activity _activity;

        public ActivityLifecycle(Android.App.Activity activity)
        {
            _activity = activity;
        }

        public override State CurrentState => _activity.IsFinishing ? State.Destroyed : _activity.IsResumed ? State.Resumed : State.Started;
    }
}

namespace AndroidX.Biometric
{
    public class BiometricManager : Java.Lang.Object
    {
        public const int BiometricSuccess = 0;
        public const int BiometricErrorHwUnavailable = 1;
        public const int BiometricErrorNoneEnrolled = 11;
        public const int BiometricErrorNoHardware = 12;

        private BiometricManager()
        {
        }

        public static BiometricManager From(Context context) => new BiometricManager();

        /// <summary>
        /// The phone has a sensor and an enrolled finger.
        /// </summary>
        public int CanAuthenticate(int authenticators) => BiometricSuccess;

        public static class Authenticators
        {
            public const int BiometricStrong = 15;
            public const int BiometricWeak = 255;
        }
    }

    public class BiometricPrompt : Java.Lang.Object
    {
        public const int ErrorCanceled = 5;
        public const int ErrorLockout = 7;
        public const int ErrorUserCanceled = 10;
        public const int ErrorNegativeButton = 13;

        private readonly IExecutor _executor;
        private readonly AuthenticationCallback _callback;

        /// <summary>
        /// The activity is not kept, unlike AndroidX, which ties the prompt to it.
        /// </summary>
        public BiometricPrompt(FragmentActivity activity, IExecutor executor, AuthenticationCallback callback)
        {
            _executor = executor;
            _callback = callback;
        }

        public void Authenticate(PromptInfo info, CryptoObject crypto) => Phone.Current.ShowBiometricPrompt(this, info, crypto);

        public void CancelAuthentication() => Phone.Current.CancelBiometricPrompt(this);

        internal void Report(Action<AuthenticationCallback> report) => _executor.Execute(new Runnable(() => report(_callback)));

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationError(int errorCode, Java.Lang.ICharSequence errString)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }
        }

        public class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult(CryptoObject cryptoObject)
            {
                CryptoObject = cryptoObject;
            }

            public CryptoObject CryptoObject { get; }
        }

        public class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(Java.Security.Signature signature)
            {
                Signature = signature;
            }

            public Java.Security.Signature Signature { get; }
        }

        public class PromptInfo : Java.Lang.Object
        {
            private PromptInfo()
            {
            }

            public string Title { get; private set; }

            public string NegativeButtonText { get; private set; }

            public class Builder : Java.Lang.Object
            {
                private readonly PromptInfo _info = new PromptInfo();

                public Builder SetTitle(string title)
                {
                    _info.Title = title;
                    return this;
                }

                public Builder SetNegativeButtonText(string text)
                {
                    _info.NegativeButtonText = text;
                    return this;
                }

                /// <summary>
                /// Builds without checks, where AndroidX throws if the title or the negative button
                /// text is missing or empty.
                /// </summary>
                public PromptInfo Build() => _info;
            }
        }

        private sealed class Runnable : Java.Lang.Object, Java.Lang.IRunnable
        {
            private readonly Action _run;

            public Runnable(Action run)
            {
                _run = run;
            }

            public void Run() => _run();
        }
    }
}
