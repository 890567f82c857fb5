/*
 * Declares one call that returns the version as display text.
 */
namespace Caltafen.uReset.Mobile.Services
{
    public interface IVersionProvider
    {
        string GetVersion();
    }
}
