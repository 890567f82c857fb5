using System;

namespace Caltafen.uReset.Mobile.Services
{
    /// <summary>
    /// An error whose message is shown to the user as written.
    /// </summary>
    public class CaltafenMobileException : Exception
    {
        public CaltafenMobileException(string message) : base(message)
        {
        }
    }

    public class CameraPermissionException : CaltafenMobileException
    {
        public CameraPermissionException() : base("Permission to use the camera was not granted")
        {
        }
    }
}
