/*
 * Saves, loads and deletes a list of strings for certificate pinning in one fixed storage file.
 * Each call is passed straight to a single IsolatedStoragePersister created for that file name.
 */
using System.Collections.Generic;
using Caltafen.uReset.Mobile.Services;

[assembly: Xamarin.Forms.Dependency(typeof(Caltafen.uReset.Fingerprint.Android.AndroidCertificatePinningPersister))]
namespace Caltafen.uReset.Fingerprint.Android
{
    public class AndroidCertificatePinningPersister : ICertifcatePinningPersister
    {
        private const string FileName = "CertificatePinning.conf";
        private readonly IsolatedStoragePersister _isolatedStoragePersister;

        public AndroidCertificatePinningPersister()
        {
            _isolatedStoragePersister = new IsolatedStoragePersister(FileName);
        }
        
        public void Save(List<string> settings)
        {
            _isolatedStoragePersister.Save(settings);
        }

        public List<string> Load()
        {
            // Load asks for List<string>, the same type Save writes, so both calls must stay on
            // that type to read back what was stored.
            return _isolatedStoragePersister.Load<List<string>>();
        }

        public void Delete()
        {
            _isolatedStoragePersister.Delete();
        }
    }
}
