/*
 * Maps a view type to the view model its page binds to.
 */
namespace Caltafen.uReset.Mobile.Services
{
    public interface IViewModelResolver<T>
    {
        ViewModelBase<T> GetViewModel(ViewType view);
    }
}
