/*
 * Reports fingerprint hardware as available on every call, with empty additional information.
 */
namespace Caltafen.uReset.Fingerprint
{
	public class FakeFingerprintHardwareChecker : IFingerprintHardwareChecker
	{
		public bool IsFingerprintHardwareAvailable()
		{
			return true;
		}

		public string AdditionalInformation()
		{
			return "";
		}
	}
}
