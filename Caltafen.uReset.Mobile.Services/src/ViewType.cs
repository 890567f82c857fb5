/*
 * Keys pages in navigation and view-model lookup; values run from zero in declaration order.
 */
namespace Caltafen.uReset.Mobile.Services
{
    public enum ViewType
    {
        SetupView,
        GenerateCodeView,
        EnrollmentInformationView,
        LogView,
        FingerprintEnrollmentView,
        FingerprintAuthenticationView,
        FingerprintInformationView,
        FingerprintLogView
    }
}
