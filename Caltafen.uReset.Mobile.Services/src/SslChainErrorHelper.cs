/*
 * Holds one settable flag, ContainsSslChainErrors, on a lazily created shared instance; the flag
 * starts false until a caller sets it.
 */
namespace Caltafen.uReset.Mobile.Services
{
    public class SslChainErrorHelper
    {
        private static SslChainErrorHelper _instance;

        private SslChainErrorHelper()
        {
            ContainsSslChainErrors = false;
        }

        public static SslChainErrorHelper Instance => _instance ?? (_instance = new SslChainErrorHelper());

        public bool ContainsSslChainErrors { get; set; }
    }
}
