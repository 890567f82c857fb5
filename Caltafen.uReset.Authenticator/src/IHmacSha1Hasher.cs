/*
 * HMAC-SHA1 for shared code, which the one-time password generator uses.
 */
namespace Caltafen.uReset.Authenticator
{
    public interface IHmacSha1Hasher
    {
        byte[] ComputeHash(byte[] key, byte[] data);
    }
}
