namespace Caltafen.uReset.Fingerprint.Android
{
    /// <summary>
    /// The request codes of the permissions the app asks for.
    /// </summary>
    public enum PermissionRequestCode
    {
        CameraScan = 0
    }
}
