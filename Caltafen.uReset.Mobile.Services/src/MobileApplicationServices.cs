namespace Caltafen.uReset.Mobile.Services
{
    /// <summary>
    /// The services one app shares with its view models. Initialize replaces the instance, so each
    /// new App starts from its own persister.
    /// </summary>
    public class MobileApplicationServices<T>
    {
        private MobileApplicationServices(IIsolatedStoragePersister<T> isolatedStoragePersister)
        {
            IsolatedStoragePersister = isolatedStoragePersister;
        }

        public static MobileApplicationServices<T> Instance { get; private set; }

        public static void Initialize(IIsolatedStoragePersister<T> isolatedStoragePersister)
        {
            Instance = new MobileApplicationServices<T>(isolatedStoragePersister);
        }

        public IIsolatedStoragePersister<T> IsolatedStoragePersister { get; }

        public NavigationControllerBase<T> NavigationController { get; set; }

        public IViewModelResolver<T> ViewModelResolver { get; set; }
    }
}
