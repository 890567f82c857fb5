using System.Reflection;
using Caltafen.uReset.Authenticator.Android;
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(VersionProvider))]
namespace Caltafen.uReset.Authenticator.Android
{
    public class VersionProvider : IVersionProvider
    {
        /// <summary>
        /// The file version of the shared app assembly, or empty when it has none.
        /// </summary>
        public string GetVersion()
        {
            var version = typeof(InfoVm).GetTypeInfo().Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
            return string.IsNullOrEmpty(version) ? string.Empty : System.Version.Parse(version).ToString();
        }
    }
}
