/*
 * Enrollment outcomes serialized by member name, in the same order as EnrollmentStatus through
 * InternalError but without Incompatible.
 */
using System.Runtime.Serialization;

namespace Caltafen.uReset.Entities
{
    [DataContract]
    public enum FingerprintEnrollmentStatus
    {
        [EnumMember]
        Enrolled,
        [EnumMember]
        NoSession,
        [EnumMember]
        NotVerified,
        [EnumMember]
        SessionExpired,
        [EnumMember]
        InvalidSignature,
        [EnumMember]
        Ok,
        [EnumMember]
        InternalError
    }
}
