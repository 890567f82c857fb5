using System;
using OtpNet;

namespace Caltafen.uReset.Authenticator
{
    /// <summary>
    /// Time-based one-time passwords (RFC 6238): HMAC-SHA1 over the number of 30-second intervals
    /// since the Unix epoch, cut to 6 digits as RFC 4226 describes.
    /// </summary>
    public class OneTimePasswordGenerator
    {
        private const int IntervalSeconds = 30;
        private const int Digits = 6;
        private readonly IHmacSha1Hasher _hasher;

        public OneTimePasswordGenerator(IHmacSha1Hasher hasher)
        {
            _hasher = hasher;
        }

        /// <summary>
        /// The secret is Base32; an empty one throws ArgumentNullException and one with a character
        /// outside Base32 throws ArgumentException.
        /// </summary>
        public string GenerateTOTP(string secret)
        {
            var key = Base32Encoding.ToBytes(secret);
            var counter = BitConverter.GetBytes((long)GetTimeIntervalIndex());
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(counter);
            }

            var hash = _hasher.ComputeHash(key, counter);
            var offset = hash[hash.Length - 1] & 0x0f;
            var binary = ((hash[offset] & 0x7f) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            return (binary % 1000000).ToString("D" + Digits);
        }

        public static int GetTimeIntervalIndex()
        {
            return (int)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / IntervalSeconds);
        }

        /// <summary>
        /// How much of the current interval has gone, from 0 to 1.
        /// </summary>
        public static double GetPartOfIntervalEllapsed()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % (IntervalSeconds * 1000) / (IntervalSeconds * 1000d);
        }
    }
}
