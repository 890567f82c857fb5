using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Caltafen.uReset.Mobile.Services
{
    /// <summary>
    /// Keeps the app's pages by view type and the types on the navigation stack, in step with the
    /// NavigationPage, whether a page is popped here or by the back button.
    /// </summary>
    public abstract class NavigationControllerBase<T>
    {
        private NavigationPage _navigator;

        public Dictionary<ViewType, ContentPage> Views { get; } = new Dictionary<ViewType, ContentPage>();

        public List<ViewType> PageStack { get; protected set; } = new List<ViewType>();

        public NavigationPage Navigator
        {
            get => _navigator;
            protected set
            {
                if (_navigator != null)
                {
                    _navigator.Popped -= NavigatorPopped;
                }

                _navigator = value;
                _navigator.Popped += NavigatorPopped;
            }
        }

        public abstract void Initialize(T data, IViewModelResolver<T> viewModelResolver);

        public NavigationPage GetNavigationPage()
        {
            return Navigator;
        }

        /// <summary>
        /// Pushes the view's page. Xamarin.Forms refuses a page that is already on the stack, so a
        /// view that is there already is popped back to instead.
        /// </summary>
        public async Task Navigate(ViewType view)
        {
            var index = PageStack.IndexOf(view);
            if (index < 0)
            {
                PageStack.Add(view);
                await Navigator.PushAsync(Views[view]);
                return;
            }

            while (PageStack.Count > index + 1)
            {
                await MoveBack();
            }
        }

        public async Task MoveBack()
        {
            await Navigator.PopAsync();
        }

        private void NavigatorPopped(object sender, NavigationEventArgs e)
        {
            PageStack.RemoveAt(PageStack.Count - 1);
        }
    }
}
