/*
 * Registers the Android persister for authenticator settings through the Xamarin.Forms Dependency
 * attribute, so shared code can resolve it by its interface. Each call is passed on to a general
 * persister.
 */
using Caltafen.uReset.Authenticator.Android;
using Caltafen.uReset.Mobile.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(AndroidAuthenticatorIsolatedStoragePersister))]
namespace Caltafen.uReset.Authenticator.Android
{
    /// <summary>
    /// Stores the authenticator's settings in one file in isolated storage.
    /// </summary>
    public class AndroidAuthenticatorIsolatedStoragePersister : IIsolatedStoragePersister<AuthenticatorSettings>
    {
        /// <summary>
        /// Save, Load and Delete all share this one instance, so all three act on the same fixed
        /// file.
        /// </summary>
        private readonly IsolatedStoragePersister _isolatedStoragePersister = new IsolatedStoragePersister("CaltafenAuthenticatorSettings.xml");

        public void Save(AuthenticatorSettings settings)
        {
            _isolatedStoragePersister.Save(settings);
        }

        public AuthenticatorSettings Load()
        {
            return _isolatedStoragePersister.Load<AuthenticatorSettings>();
        }

        public void Delete()
        {
            _isolatedStoragePersister.Delete();
        }
    }
}
