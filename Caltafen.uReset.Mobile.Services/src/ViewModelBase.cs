/*
 * Base class for view models that share a service bundle and a data object of type T. It raises
 * property change notifications, and the caller's member name fills in the property name when a
 * setter calls OnPropertyChanged with no argument. OnLoad logs the view model's type name and then
 * replaces Data with the persister's result.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Caltafen.uReset.Mobile.Services;
using ZXing.Mobile;

namespace Caltafen.uReset.Mobile.Services
{
    public class ViewModelBase<T> : INotifyPropertyChanged
    {
        protected readonly MobileApplicationServices<T> Services;
        protected T Data;

        public ViewModelBase(MobileApplicationServices<T> services, T data)
        {
            Services = services;
            Data = data;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void OnLoad()
        {
            Tracer.Instance.LogMessage($"Loading {GetType().Name}");
            // This replaces the Data passed to the constructor or changed before OnLoad.
            Data = IsolatedStoragePersister.Load();
        }

        /// <summary>
        /// Settings is the data last loaded; Navigation and IsolatedStoragePersister read through
        /// Services on every access.
        /// </summary>
        protected T Settings => Data;
        protected NavigationControllerBase<T> Navigation => Services.NavigationController;
        protected IIsolatedStoragePersister<T> IsolatedStoragePersister => Services.IsolatedStoragePersister;
    }
}
