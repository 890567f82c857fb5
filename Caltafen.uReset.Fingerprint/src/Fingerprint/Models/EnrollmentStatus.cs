/*
 * Lists enrollment outcomes; reordering members changes their underlying integer values.
 */
namespace Caltafen.Fingerprint.Models
{
    public enum EnrollmentStatus
    {
        Enrolled, 
        NoSession,
        NotVerified,
        SessionExpired,
        InvalidSignature,
        Ok,
        InternalError,
        Incompatible
    }
}
