/*
 * Gives shared code HMAC-SHA1 through the .NET cryptography class; each call builds, keys and
 * disposes a new HMACSHA1.
 */
using System.Security.Cryptography;
using Caltafen.uReset.Authenticator.Android;
using Xamarin.Forms;

[assembly: Dependency(typeof(AndroidHmacSha1Hasher))]
namespace Caltafen.uReset.Authenticator.Android
{
    public class AndroidHmacSha1Hasher : IHmacSha1Hasher
    {
        public byte[] ComputeHash(byte[] key, byte[] data)
        {
            using (var hmac = new HMACSHA1(key))
            {
                return hmac.ComputeHash(data);
            }
        }
    }
}
