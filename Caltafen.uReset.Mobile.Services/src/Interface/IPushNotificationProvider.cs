/*
 * Gives the device's push token and whether push is set up.
 */
using System.Threading.Tasks;

namespace Caltafen.uReset.Mobile.Services.Interface
{
    public interface IPushNotificationProvider
    {
        Task<string> GetPushNotificationToken();

        Task<bool> IsPushNotificationEstablished();
    }
}
