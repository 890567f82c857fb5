/*
 * Persists FingerprintSettings in a fixed-name file through one IsolatedStoragePersister; Save,
 * Load and Delete forward to it.
 */
using Caltafen.uReset.Mobile.Services;

[assembly: Xamarin.Forms.Dependency(typeof(Caltafen.uReset.Fingerprint.Android.AndroidFingerprintIsolatedStoragePersister))]
namespace Caltafen.uReset.Fingerprint.Android
{
    public class AndroidFingerprintIsolatedStoragePersister : IIsolatedStoragePersister<FingerprintSettings>
    {
        private readonly IsolatedStoragePersister _isolatedStoragePersister;

        public AndroidFingerprintIsolatedStoragePersister()
        {
            // FileName returns a constant, so the storage file is bound once here for the life of
            // the instance.
            _isolatedStoragePersister = new IsolatedStoragePersister(FileName);
        }

        protected string FileName => "CaltafenFingerprintSettings.xml";

        public void Save(FingerprintSettings settings)
        {
            _isolatedStoragePersister.Save(settings);
        }

        public FingerprintSettings Load()
        {
            // Reads with the same type that Save writes, so both calls stay paired on
            // FingerprintSettings.
            return _isolatedStoragePersister.Load<FingerprintSettings>();
        }

        public void Delete()
        {
            _isolatedStoragePersister.Delete();
        }
    }
}
