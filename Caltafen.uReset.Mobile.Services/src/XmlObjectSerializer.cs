using System.IO;
using System.Runtime.Serialization;

namespace Caltafen.uReset.Mobile.Services
{
    /// <summary>
    /// Writes and reads [DataContract] objects as XML with the DataContractSerializer, which also
    /// fills private setters.
    /// </summary>
    public class XmlObjectSerializer
    {
        public void SerializeToStream<T>(T data, Stream stream)
        {
            new DataContractSerializer(typeof(T)).WriteObject(stream, data);
        }

        public T DeserializeFromStream<T>(Stream stream)
        {
            return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
        }
    }
}
