/*
 * Gives screen height and width; QrCodeScannerOptions treats zero as unknown.
 */
namespace Caltafen.uReset.Mobile.Services.Interface
{
    public interface IDeviceSizeProvider
    {
        int GetDeviceHeight();

        int GetDeviceWidth();
    }
}
