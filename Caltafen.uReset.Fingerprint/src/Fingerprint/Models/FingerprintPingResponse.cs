/*
 * Response model holding the server's reply text to a ping.
 */
namespace Caltafen.Fingerprint.Models
{
    public class FingerprintPingResponse
    {
        public string Result { get; set; }
    }
}
