/*
 * Serializable list of URLs. The list is null until a caller or the serializer sets it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Caltafen.uReset.Entities
{
    [DataContract]
    public class FingerprintAlternateUrls
    {
        [DataMember]
        public List<string> Urls { get; set; }
    }
}
