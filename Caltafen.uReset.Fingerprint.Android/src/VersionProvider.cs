/*
 * Gives the shared code the app version: the file version of the shared view model's assembly,
 * normalized by System.Version, or an empty string when that attribute is absent or empty.
 */
using System.Reflection;
using Caltafen.uReset.Mobile.Services;

[assembly: Xamarin.Forms.Dependency(typeof(Caltafen.uReset.Fingerprint.Android.VersionProvider))]
namespace Caltafen.uReset.Fingerprint.Android
{
    public class VersionProvider : IVersionProvider
    {
        public string GetVersion()
        {
            // Reads the file version of the assembly containing the shared view model, not of this
            // platform assembly.
            var assembly = typeof(FingerprintInformationViewModel).GetTypeInfo().Assembly;
            var attribs = assembly.GetCustomAttributes();

            AssemblyFileVersionAttribute version = null;

            // The first file version attribute found is the one used.
            foreach (var attrib in attribs)
            {
                if (attrib is AssemblyFileVersionAttribute assemblyFileVersionAttribute)
                {
                    version = assemblyFileVersionAttribute;
                    break;
                }
            }

            if (version == null) return string.Empty;

            var versionString = version.Version;

            // Parsing drops leading zeros, e.g. "01.2.0" becomes "1.2.0"; a text that is not a
            // version makes Parse throw.
            return string.IsNullOrEmpty(versionString) ? string.Empty : System.Version.Parse(versionString).ToString();
        }
    }
}
