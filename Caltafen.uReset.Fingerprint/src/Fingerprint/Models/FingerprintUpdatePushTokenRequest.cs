/*
 * Request model asking the server to swap a device's push token. It carries the old and new
 * tokens, the transient user id and the device id, all settable after construction.
 */
using System;

namespace Caltafen.Fingerprint.Models
{
    public class FingerprintUpdatePushTokenRequest
    {
        public FingerprintUpdatePushTokenRequest() { }

        public FingerprintUpdatePushTokenRequest(string oldToken, string newToken, Guid transientUserId, string deviceId)
        {
            OldToken = oldToken;
            NewToken = newToken;
            TransientUserId = transientUserId;
            DeviceId = deviceId;
        }

        public string OldToken { get; set; }
        public string NewToken { get; set; }
        public Guid TransientUserId { get; set; }
        public string DeviceId { get; set; }
    }
}
