/*
 * Persisted settings holding the shared secret, marked for data-contract serialization.
 */
using System.Runtime.Serialization;

namespace Caltafen.uReset.Authenticator
{

    [DataContract]
    public class AuthenticatorSettings
    {
        [DataMember]
        public string Secret { get; set; }
    }
}
