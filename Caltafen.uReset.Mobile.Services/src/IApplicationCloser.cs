/*
 * Declares one call that closes the application, given a URL and browser type.
 */
namespace Caltafen.uReset.Mobile.Services
{
    public interface IApplicationCloser
    {
        void CloseApplication(string url, string browserType);
    }
}
