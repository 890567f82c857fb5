/*
 * Authentication outcomes for data contract serialization, each EnumMember serializing by its
 * name; it matches AuthenticationStatus in order through InternalError but lacks Incompatible and
 * InvalidChallenge.
 */
using System.Runtime.Serialization;

namespace Caltafen.uReset.Entities
{
    [DataContract]
    public enum FingerprintAuthenticationStatus
    {
        [EnumMember]
        PendingAuthentication,
        [EnumMember]
        SessionExpired,
        [EnumMember]
        NoSession,
        [EnumMember]
        InvalidUser,
        [EnumMember]
        Authenticated,
        [EnumMember]
        InvalidSignature,
        [EnumMember]
        Ok,
        [EnumMember]
        DuplicateSession,
        [EnumMember]
        InternalError
    }
}
