/*
 * Declares saving, loading and deleting one stored value of type T.
 */
namespace Caltafen.uReset.Mobile.Services
{
    public interface IIsolatedStoragePersister<T>
    {
        void Save(T settings);

        T Load();

        void Delete();
    }
}
