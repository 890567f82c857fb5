/*
 * Lists challenge kinds, with None first and so the default value.
 */
namespace Caltafen.Fingerprint.Models {
	public enum ChallengeType {
		None,
		Qr,
		NumberInput
	}
}
