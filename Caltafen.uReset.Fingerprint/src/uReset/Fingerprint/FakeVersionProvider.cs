/*
 * Reports the fixed text "Version" as the app version, whatever the build.
 */
using Caltafen.uReset.Mobile.Services;

namespace Caltafen.uReset.Fingerprint
{
    public class FakeVersionProvider : IVersionProvider
    {
        public string GetVersion()
        {
            return "Version";
        }
    }
}
