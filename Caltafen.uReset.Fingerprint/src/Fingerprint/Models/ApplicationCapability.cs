/*
 * Lists the challenge kinds an application can support.
 */
namespace Caltafen.Fingerprint.Models {
	public enum ApplicationCapability {
		QrChallenge,
		NumberInputChallenge
	}
}
