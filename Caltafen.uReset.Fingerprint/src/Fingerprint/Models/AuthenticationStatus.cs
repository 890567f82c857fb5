/*
 * Lists the authentication outcomes; values follow declaration order, so reordering members
 * changes their underlying numbers.
 */
namespace Caltafen.Fingerprint.Models
{
    public enum AuthenticationStatus
    {
        PendingAuthentication,
        SessionExpired,
        NoSession,
        InvalidUser,
        Authenticated,
        InvalidSignature,
        Ok, 
        DuplicateSession,
        InternalError,
        Incompatible,
        InvalidChallenge
    }
}
