/*
 * Creates an RSA signing key in the Android key store that can be used only after the user
 * authenticates, and signs data after a biometric prompt. Key generation first checks biometric
 * availability, then generates the pair under the alias AndroidFingerprintConstants.KeyName, reads
 * back the key store's certificate and returns its public key as a Base64 CSP blob. Signing binds
 * the private key to a Signature and waits for the activity to be resumed. It then shows a
 * BiometricPrompt with that Signature as crypto object and returns the callback's task. The
 * _keyStore field is shared: CreateKeyAsync sets and loads it before PublicKeyInX509Cert reads it.
 * The _cancellationSignal field links CancelFingerprintAuthentication to the latest prompt.
 */
using System;
using System.Threading.Tasks;
using AndroidOsBuild = Android.OS.Build;
using Android.OS;
using Android.Security.Keystore;
using AndroidX.Biometric;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using Java.Math;
using Java.Security;
using Java.Security.Cert;
using Java.Security.Spec;
using Java.Util;
using Javax.Security.Auth.X500;
using Caltafen.uReset.Mobile.Services;
using Xamarin.Essentials;
using Platform = Xamarin.Essentials.Platform;
using Signature = Java.Security.Signature;
using KeyProperties = Android.Security.Keystore.KeyProperties;

[assembly: Xamarin.Forms.Dependency(typeof(Caltafen.uReset.Fingerprint.Android.AndroidFingerprintManager))]
namespace Caltafen.uReset.Fingerprint.Android
{
    public class AndroidFingerprintManager : IKeyPairGenerator, ISignatureCreator
    {
        /// <summary>
        /// Availability is checked against the weak biometric class in VerifyBiometricStatus.
        /// </summary>
        private const int WeakBiometricAuthenticators = BiometricManager.Authenticators.BiometricWeak;

        private global::Android.OS.CancellationSignal _cancellationSignal;
        private KeyStore _keyStore;

        public async Task<string> GenerateKeyPairReturnPublicKeyAsync()
        {
            // Runs outside the try, so the no-hardware and not-enrolled exceptions reach the
            // caller unchanged instead of being wrapped as KeyPairGeneratorException.
            VerifyBiometricStatus();
                
            try
            {
                await CreateKeyAsync();
                var x509EncodedCert = PublicKeyInX509Cert();
                return TransformPublicKeyInX509CertToRsaCspBlob(x509EncodedCert);
            }
            catch (Java.Lang.RuntimeException)
            {
                // Java runtime failures, including the wrapped KeyStoreException from GetKeystore,
                // become KeyPairGeneratorException.
                throw new KeyPairGeneratorException();
            }
            catch (KeyPairGeneratorException)
            {
                // Rethrown as is so that the general Exception clause below does not replace it
                // with a new instance.
                throw;
            }
            catch (Exception)
            {
                throw new KeyPairGeneratorException();
            }
        }

        /// <summary>
        /// Decodes a Base64 DER certificate, takes its RSA public key and exports it as a Base64
        /// CryptoAPI key blob; ExportCspBlob(false) leaves out private parameters.
        /// </summary>
        public string TransformPublicKeyInX509CertToRsaCspBlob(string x509EncodedCert)
        {
            try
            {
                var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(x509EncodedCert));
                // The as-cast yields null for any key that is not an RSACryptoServiceProvider, and
                // that case is reported as KeyPairGeneratorException.
                var publicRsaCsp = cert.PublicKey.Key as System.Security.Cryptography.RSACryptoServiceProvider;

                if (publicRsaCsp == null)
                {
                    Tracer.Instance.LogMessage("Unable to access public key as RSA CSP");
                    throw new KeyPairGeneratorException();
                }

                var publicKeyBlob = Convert.ToBase64String(publicRsaCsp.ExportCspBlob(false));
                Tracer.Instance.LogMessage("Extracted the public key from X509 certificate and exported it as a csp blob.");

                return publicKeyBlob;
            }
            catch (Exception exc) when (exc.GetType() != typeof(KeyPairGeneratorException))
            {
                // The filter lets the KeyPairGeneratorException thrown above pass untouched; other
                // failures, such as bad Base64, are logged and rethrown with their original type.
                Tracer.Instance.LogMessage($"Unable to retreive public key from certificate. Message: '{ exc.Message}'");
                throw;
            }
        }

        public void CancelFingerprintAuthentication()
        {
            // Does nothing before the first signing call. Otherwise it raises CancelEvent on the
            // latest signal, which cancels the prompt subscribed in StartBiometricAuthentication.
            _cancellationSignal?.Cancel();
        }

        public async Task<string> CreateSignatureAsync(string dataToSign, Action<FingerprintCallbackResult> authCallbackVm, bool isAuthenticationSignature)
        {
            try
            {
                // The private key must be bound to the Signature before the prompt is shown,
                // because the prompt takes the initialized Signature as its crypto object.
                var signature = await InitSignatureInstanceAsync();
                // A new signal on each call replaces the field, so a later cancel reaches only the
                // most recent prompt.
                _cancellationSignal = new global::Android.OS.CancellationSignal();
                var readyToStart = await AndroidFingerprintApplicationHelper.WaitToAppIsInCorrectLifecycleState();
                if (!readyToStart)
                {
                    // An empty string, not an exception, tells the caller that the activity never
                    // reached Resumed.
                    return string.Empty;
                }

                return await StartBiometricAuthentication(dataToSign, authCallbackVm, signature, isAuthenticationSignature, _cancellationSignal);
            }
            catch (UnableToRecognizeFingerprintException)
            {
                // These five exception types pass through unchanged; any other exception is logged
                // with its stack trace and replaced by CreateSignatureException.
                throw;
            }
            catch (UserCanceledFingerprintAuthenticationException)
            {
                throw;
            }
            catch (FingerprintAuthenticationHelpException)
            {
                throw;
            }
            catch (FingerprintScannerNotDetectedException)
            {
                throw;
            }
            catch (FingerprintsNotEnrolledOnDeviceException)
            {
                throw;
            }
            catch (Exception exc)
            {
                Tracer.Instance.LogMessage($"Exception occurred while creating the signature: '{exc.Message}' ('{exc.GetType()}')\r\n\r\n{exc.StackTrace}");
                throw new CreateSignatureException();
            }
        }

        private async Task<Signature> InitSignatureInstanceAsync()
        {
            // The work runs on a pool thread and sets tcs before that task ends, so once the await
            // returns, Result is already available and does not block.
            var tcs = new TaskCompletionSource<Signature>();
            await Task.Factory.StartNew(() =>
            {
                _keyStore = GetKeystore();
                var signature = GetSignature();
                // The Android key store must be loaded before GetEntry, and it takes no stream or
                // password.
                _keyStore.Load(null);

                // A missing alias gives null from GetEntry, and that null is passed on to
                // InitSign.
                var keyEntry = (KeyStore.PrivateKeyEntry)_keyStore.GetEntry(AndroidFingerprintConstants.KeyName, null);
                signature.InitSign(keyEntry?.PrivateKey);
                tcs.SetResult(signature);
            });

            return tcs.Task.Result;
        }

        /// <summary>
        /// Returns the callback's task without awaiting it, so the caller's await finishes only
        /// when the callback sets a result or an exception.
        /// </summary>
        private static Task<string> StartBiometricAuthentication(
            string dataToSign,
            Action<FingerprintCallbackResult> authCallbackVm,
            Signature signature,
            bool isAuthenticationSignature,
            global::Android.OS.CancellationSignal cancellationSignal)
        {
            // Wrapping the Signature in a CryptoObject lets the prompt unlock the
            // authentication-bound key for this Signature once the biometric check succeeds.
            var cryptoObject = new BiometricPrompt.CryptoObject(signature);

            var biometricAuthenticationCallback = new BiometricAuthenticationCallback(dataToSign, authCallbackVm);
            var title = isAuthenticationSignature ? "Authenticate with Caltafen Fingerprint" : "Register for Caltafen Fingerprint";
            // PromptInfo.Build requires negative button text when device credentials are not
            // allowed as a fallback.
            var promptInfo = new BiometricPrompt.PromptInfo.Builder()
                .SetTitle(title)
                .SetNegativeButtonText("Decline")
                .Build();

            // Callbacks run on the main-thread executor; the cast relies on FormsAppCompatActivity
            // deriving from FragmentActivity.
            var biometricPrompt = new BiometricPrompt((FragmentActivity)MainActivity.Instance, ContextCompat.GetMainExecutor(global::Android.App.Application.Context), biometricAuthenticationCallback);
            biometricPrompt.Authenticate(promptInfo, cryptoObject);
            // Connects CancelFingerprintAuthentication to this prompt through the signal created
            // in CreateSignatureAsync.
            cancellationSignal.CancelEvent += (sender, args) => biometricPrompt.CancelAuthentication();
            return biometricAuthenticationCallback.TaskCompletionSource.Task;
        }

        /// <summary>
        /// Maps CanAuthenticate results to outcomes. Success returns, no hardware and nothing
        /// enrolled each get their own exception, and any other status, such as hardware
        /// unavailable, is reported as scanner not detected.
        /// </summary>
        private static void VerifyBiometricStatus()
        {
            var biometricManager = BiometricManager.From(global::Android.App.Application.Context);
            var status = biometricManager.CanAuthenticate(WeakBiometricAuthenticators);

            switch (status)
            {
                case BiometricManager.BiometricSuccess:
                    break;

                case BiometricManager.BiometricErrorNoHardware:
                    throw new FingerprintScannerNotDetectedException("No fingerprint hardware detected on your device.");

                case BiometricManager.BiometricErrorNoneEnrolled:
                    throw new FingerprintsNotEnrolledOnDeviceException();

                default:
                    throw new FingerprintScannerNotDetectedException("Biometric features are currently unavailable");
            }
        }

        /// <summary>
        /// A KeyStoreException is wrapped in a Java RuntimeException, which the public entry points
        /// then convert to their own exception types.
        /// </summary>
        private static Signature GetSignature()
        {
            try
            {
                return Signature.GetInstance(AndroidFingerprintConstants.Sha256WithRsa);
            }
            catch (KeyStoreException e)
            {
                throw new Java.Lang.RuntimeException("Failed to get an instance of Signature", e);
            }
        }

        private static KeyStore GetKeystore()
        {
            try
            {
                return KeyStore.GetInstance("AndroidKeyStore");
            }
            catch (KeyStoreException e)
            {
                throw new Java.Lang.RuntimeException("Failed to get an instance of KeyStore", e);
            }
        }

        /// <summary>
        /// Generating under the same alias replaces any earlier key pair in the store, so a public
        /// key exported before no longer matches.
        /// </summary>
        private async Task CreateKeyAsync()
        {
            var tcs = new TaskCompletionSource<object>();
            await Task.Factory.StartNew(() =>
            {
                _keyStore = GetKeystore();
                _keyStore.Load(null);

                var now = DateTime.UtcNow;
                var calendarStart = Calendar.GetInstance(Java.Util.TimeZone.Default);
                // Calendar months are zero-based, hence Month - 1. Day - 1 backdates the start by
                // one day; Java's lenient Calendar rolls a day of 0 back to the last day of the
                // previous month, so the 1st of a month yields the last day of the month before.
                calendarStart.Set(now.Year, now.Month - 1, now.Day - 1);
                var startTime = calendarStart.Time;
                var calendarEnd = Calendar.GetInstance(Java.Util.TimeZone.Default);
                // Validity ends ten years later on the same month and day.
                calendarEnd.Set(now.Year + 10, now.Month - 1, now.Day);
                var expireTime = calendarEnd.Time;

                var builder = new KeyGenParameterSpec.Builder(AndroidFingerprintConstants.KeyName, KeyStorePurpose.Sign)
                    .SetDigests(KeyProperties.DigestSha256, KeyProperties.DigestSha512)
                    .SetUserAuthenticationRequired(true)
                    .SetSignaturePaddings(KeyProperties.SignaturePaddingRsaPkcs1)
                    .SetCertificateNotAfter(expireTime)
                    .SetCertificateNotBefore(startTime)
                    .SetCertificateSerialNumber(BigInteger.One)
                    .SetCertificateSubject(new X500Principal("CN = Caltafen"))
                    .SetKeySize(FingerprintCertificateConstants.KeySize);

                var keyGenParameterSpec = builder.Build();

                // Generating through the AndroidKeyStore provider keeps the private key inside the
                // store; only the certificate is read back later.
                var generator = KeyPairGenerator.GetInstance(KeyProperties.KeyAlgorithmRsa, "AndroidKeyStore");
                generator.Initialize(keyGenParameterSpec);
                generator.GenerateKeyPair();

                tcs.SetResult(null);
            });

            await tcs.Task;
        }

        /// <summary>
        /// Reads the self-signed certificate the key store issued for the alias; _keyStore must
        /// already be set and loaded by CreateKeyAsync.
        /// </summary>
        private string PublicKeyInX509Cert()
        {
            var rootCert = _keyStore.GetCertificate(AndroidFingerprintConstants.KeyName);
            return Convert.ToBase64String(rootCert.GetEncoded());
        }
    }
}
