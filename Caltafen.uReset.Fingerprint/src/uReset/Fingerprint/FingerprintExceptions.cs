/*
 * Exception types for the fingerprint app, all deriving through one abstract base from
 * CaltafenMobileException. Types whose names end in HttpException, along with a few others, take
 * their message from the caller. The rest carry a fixed message, so the type alone tells a catch
 * block which step failed.
 */
using Caltafen.uReset.Mobile.Services;

namespace Caltafen.uReset.Fingerprint
{
	/// <summary>
	/// Abstract base that lets callers catch all of the fingerprint exceptions below with one catch
	/// clause, while they remain CaltafenMobileException instances.
	/// </summary>
	public abstract class CaltafenFingerprintMobileException : CaltafenMobileException
	{
		protected CaltafenFingerprintMobileException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Carries the caller's message unchanged, unlike the fixed-text GetAuthenticationInfoException
	/// below.
	/// </summary>
	public class GetAuthenticationInfoHttpException : CaltafenFingerprintMobileException
	{
		public GetAuthenticationInfoHttpException(string message) : base(message)
		{
		}
	}
	
	public class RejectAuthenticationHttpException : CaltafenFingerprintMobileException
	{
		public RejectAuthenticationHttpException(string message) : base(message)
		{
		}
	}

	public class GetAuthenticationInfoException : CaltafenFingerprintMobileException
	{
		public GetAuthenticationInfoException() : base("Unable to get the Fingerprint authentication information, please try again")
		{
		}
	}


	public class RejectAuthenticationException : CaltafenFingerprintMobileException
	{
		public RejectAuthenticationException() : base("Unable to reject the Fingerprint authentication session, please try again")
		{
		}
	}

	public class CompleteAuthenticationHttpException : CaltafenFingerprintMobileException
	{
		public CompleteAuthenticationHttpException(string message) : base(message)
		{
		}
	}

	public class CompleteAuthenticationInfoException : CaltafenFingerprintMobileException
	{
		public CompleteAuthenticationInfoException() : base("Unable to complete the authentication for the Fingerprint identity service")
		{
		}
	}

	public class UnableToSaveKeyPair : CaltafenFingerprintMobileException
	{
		public UnableToSaveKeyPair() : base("Unable to save the key pair to the key chain")
		{
		}
	}

	/// <summary>
	/// Has a fixed message about the connection and carries no details from the underlying failure.
	/// </summary>
	public class NoInternetConnectionException : CaltafenFingerprintMobileException
	{
		public NoInternetConnectionException() : base("Failed to connect to the server, please check your internet connection")
		{
		}
	}

	/// <summary>
	/// The message ends with the URL that could not be pinged. A null URL leaves only the prefix,
	/// because string concatenation treats null as empty.
	/// </summary>
	public class UnableToPingFingerprintException : CaltafenFingerprintMobileException
	{
		public UnableToPingFingerprintException(string pingUrl) : base("Unable to ping the url: " + pingUrl)
		{
		}
	}
	
	public class FingerprintPingHttpException : CaltafenFingerprintMobileException
	{
		public FingerprintPingHttpException(string message) : base(message)
		{
		}
	}

	public class GetEnrollInfoHttpException : CaltafenFingerprintMobileException
	{
		public GetEnrollInfoHttpException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Has a fixed message with no certificate details attached.
	/// </summary>
	public class SslCertificateNotTrustedException : CaltafenFingerprintMobileException
	{
		public SslCertificateNotTrustedException() : base("The remote certificate is invalid according to the validation procedure.")
		{
		}
	}

	public class CompleteEnrollHttpException : CaltafenFingerprintMobileException
	{
		public CompleteEnrollHttpException(string message) : base(message)
		{
		}
	}

	public class CompleteEnrollException : CaltafenFingerprintMobileException
	{
		public CompleteEnrollException() : base("Unable to complete the enrollment for the Fingerprint identity service")
		{
		}
	}

	public class GetEnrollInfoException : CaltafenFingerprintMobileException
	{
		public GetEnrollInfoException() : base("Unable to get the Fingerprint enrollment information, please try again")
		{
		}
	}

	public class KeyPairGeneratorException : CaltafenFingerprintMobileException
	{
		public KeyPairGeneratorException() : base("Unable to generate the key pair, please try again")
		{
		}
	}

	/// <summary>
	/// Takes its message from the caller, unlike the two fixed-message exceptions that follow.
	/// </summary>
	public class FingerprintScannerNotDetectedException : CaltafenFingerprintMobileException
	{
		public FingerprintScannerNotDetectedException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Its message tells the user to enroll a fingerprint with the device.
	/// NoEnrolledFingerprintsException below has the same shape with different wording.
	/// </summary>
	public class FingerprintsNotEnrolledOnDeviceException : CaltafenFingerprintMobileException
	{
		public FingerprintsNotEnrolledOnDeviceException()
			: base("You must first enroll at least one fingerprint with the device.")
		{
		}	
	}

	public class NoEnrolledFingerprintsException : CaltafenFingerprintMobileException
	{
		public NoEnrolledFingerprintsException()
			: base("You do not have any enrolled fingerprints, you need to enroll fingerprint in order to use this app")
		{
		}
	}

	public class UnableToRecognizeFingerprintException : CaltafenFingerprintMobileException
	{
		public UnableToRecognizeFingerprintException() : base("Unable to recognize the provided fingerprint")
		{
		}
	}

	public class UserCanceledFingerprintAuthenticationException : CaltafenFingerprintMobileException
	{
		public UserCanceledFingerprintAuthenticationException() : base("You have to authenticate to complete the action towards uReset")
		{
		}
	}

	/// <summary>
	/// Prepends a fixed lead-in to the help text. For example, help text "Sensor dirty" gives a
	/// message ending in "Additional information: Sensor dirty".
	/// </summary>
	public class FingerprintAuthenticationHelpException : CaltafenFingerprintMobileException
	{
		public FingerprintAuthenticationHelpException(string helpMessage) : base("Something went wrong during fingerprint authentication. Additional information: " + helpMessage)
		{

		}
	}

	/// <summary>
	/// Passes the text through unchanged, with no lead-in, unlike the help exception above.
	/// </summary>
	public class FingerprintAuthenticationErrorException : CaltafenFingerprintMobileException
	{
		public FingerprintAuthenticationErrorException(string helpMessage) : base(helpMessage)
		{

		}
	}

	public class CreateSignatureException : CaltafenFingerprintMobileException
	{
		public CreateSignatureException() : base("Unable to create the signature of the provided data")
		{
		}
	}

	public class QrCodeScannerException : CaltafenFingerprintMobileException
	{
		public QrCodeScannerException() : base("Unable to scan the QR-code, please try again")
		{
		}
	}

	public class EnrollmentQrCodeParserException : CaltafenFingerprintMobileException
	{
		public EnrollmentQrCodeParserException() : base("The scanned code is not intended for Fingerprint registration")
		{
		}
	}

	/// <summary>
	/// The parameterless form uses a fixed message, and the string form lets the caller replace it.
	/// The two challenge validation exceptions below follow the same pattern.
	/// </summary>
	public class AuthenticationQrCodeParserException : CaltafenFingerprintMobileException
	{
		public AuthenticationQrCodeParserException() : base("The scanned code is not intended for Fingerprint authentication")
		{
		}
		public AuthenticationQrCodeParserException(string message) : base(message)
		{
		}
	}

	public class AuthenticationNumberChallengeValidationException : CaltafenFingerprintMobileException
	{
		public AuthenticationNumberChallengeValidationException() : base("Invalid number challenge. Provided number challenge is not intended for Fingerprint authentication")
		{
		}
		public AuthenticationNumberChallengeValidationException(string message) : base(message)
		{
		}
	}

	public class AuthenticationQrCodeChallengeValidationException : CaltafenFingerprintMobileException
	{
		public AuthenticationQrCodeChallengeValidationException() : base("Invalid QR-Code challenge. Provided challenge is not intended for Fingerprint authentication")
		{
		}
		public AuthenticationQrCodeChallengeValidationException(string message) : base(message)
		{
		}
	}
}
