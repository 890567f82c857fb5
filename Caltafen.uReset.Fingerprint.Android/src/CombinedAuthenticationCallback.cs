/*
 * Turns biometric prompt events into progress reports for a view-model action and a final outcome
 * on a TaskCompletionSource supplied by the caller. While tries remain, failure and help events
 * report through the action with the tries left; after that they fault the task. Errors fault the
 * task at once, either as a user cancel or with the error text. Success is reported, the data's
 * Encoding.Default bytes are signed with the unlocked Signature, and the task completes with the
 * Base64 signature. Because every completion uses TrySet, only the first outcome counts.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Java.Security;
using Caltafen.uReset.Mobile.Services;

namespace Caltafen.uReset.Fingerprint.Android
{
    public class CombinedAuthenticationCallback
    {
        private const int TotalNumberOfTries = 3;
        private readonly Action<FingerprintCallbackResult> _authCallbackVm;
        private readonly string _dataToSign;
        private int _currentNumberOfTries;
        private readonly TaskCompletionSource<string> _taskCompletionSource;

        public CombinedAuthenticationCallback(
            string dataToSign,
            Action<FingerprintCallbackResult> authCallbackVm,
            TaskCompletionSource<string> taskCompletionSource)
        {
            _dataToSign = dataToSign;
            _authCallbackVm = authCallbackVm;
            _taskCompletionSource = taskCompletionSource;
        }

        /// <summary>
        /// Example: after the first failure _currentNumberOfTries is 1, so 2 tries are reported as
        /// left.
        /// </summary>
        private int NumberOfTriesLeft => TotalNumberOfTries - _currentNumberOfTries;

        public void OnAuthenticationError(bool canceledByUser, string errorString)
        {
            if (canceledByUser)
            {
                _taskCompletionSource.TrySetException(new UserCanceledFingerprintAuthenticationException());
            }
            else
            {
                _taskCompletionSource.TrySetException(new FingerprintAuthenticationErrorException(errorString));
            }
        }

        public void OnAuthenticationFailed()
        {
            // Failure and help events share one counter. Three such events are reported, with 2, 1
            // and 0 tries left, and the fourth faults the task.
            if (ShouldUserGetANewTry())
            {
                _authCallbackVm(new FingerprintCallbackResult(FingerprintAuthenticationCallbackStatus.Failed, NumberOfTriesLeft));
            }
            else
            {
                _taskCompletionSource.TrySetException(new UnableToRecognizeFingerprintException());
            }
        }

        public void OnAuthenticationHelp(string helpString)
        {
            if (ShouldUserGetANewTry())
            {
                _authCallbackVm(new FingerprintCallbackResult(FingerprintAuthenticationCallbackStatus.Error, helpString, NumberOfTriesLeft));
            }
            else
            {
                _taskCompletionSource.TrySetException(new FingerprintAuthenticationHelpException(helpString));
            }
        }

        public void OnAuthenticationSucceeded(Signature signatureInstance)
        {
            // Success is reported before signing, so the view model hears of success even if Sign
            // then throws and the task faults.
            _authCallbackVm(new FingerprintCallbackResult(FingerprintAuthenticationCallbackStatus.Success, NumberOfTriesLeft));

            try
            {
                signatureInstance.Update(Encoding.Default.GetBytes(_dataToSign));
                byte[] signature = signatureInstance.Sign();
                _taskCompletionSource.TrySetResult(Convert.ToBase64String(signature));
            }
            catch (Exception exc)
            {
                _taskCompletionSource.TrySetException(exc);
            }
        }

        private bool ShouldUserGetANewTry()
        {
            // A try is used up only when one remains; once the limit is reached the counter stays
            // at the total.
            if (_currentNumberOfTries >= TotalNumberOfTries)
            {
                return false;
            }

            _currentNumberOfTries++;
            return true;
        }
    }
}
