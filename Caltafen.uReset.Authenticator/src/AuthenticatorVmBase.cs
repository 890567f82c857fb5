/*
 * Base view model for the authenticator pages, adding back and next navigation to the shared view
 * model. The constructor wraps the virtual GoBack and GoNext in async commands, so a subclass
 * changes where the commands lead only by overriding those methods; by default both finish at once
 * and do nothing. CanGoBack and CanGoNext raise a change notice only when the value really
 * changes.
 */
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltafen.uReset.Mobile.Services;

namespace Caltafen.uReset.Authenticator
{
    /// <summary>
    /// The back and next icons every page shows; a view model turns either off, and overrides
    /// GoBack and GoNext to say where they lead.
    /// </summary>
    public abstract class AuthenticatorVmBase : ViewModelBase<AuthenticatorSettings>
    {
        /// <summary>
        /// Both start true, so both commands are enabled until a subclass sets the matching
        /// property to false.
        /// </summary>
        private bool _canGoBack = true;
        private bool _canGoNext = true;

        protected AuthenticatorVmBase(MobileApplicationServices<AuthenticatorSettings> services, AuthenticatorSettings data) : base(services, data)
        {
            GoBackCommand = new AsyncRelayCommand(GoBack);
            GoNextCommand = new AsyncRelayCommand(GoNext);
        }

        public ICommand GoBackCommand { get; }
        public ICommand GoNextCommand { get; }
        public Assembly SvgAssembly => typeof(AuthenticatorVmBase).GetTypeInfo().Assembly;
        public string BackSvgPath => "Caltafen.uReset.Authenticator.Images.back.svg";
        /// <summary>
        /// Empty by default; a subclass overrides it with the embedded resource name of its next
        /// icon.
        /// </summary>
        public virtual string NextSvgPath => string.Empty;

        public bool CanGoBack
        {
            get { return _canGoBack; }
            protected set
            {
                if (_canGoBack != value)
                {
                    _canGoBack = value;
                    OnPropertyChanged(nameof(CanGoBack));
                }
            }
        }

        public bool CanGoNext
        {
            get { return _canGoNext; }
            protected set
            {
                if (_canGoNext != value)
                {
                    _canGoNext = value;
                    OnPropertyChanged(nameof(CanGoNext));
                }
            }
        }

        protected virtual Task GoBack()
        {
            return Task.CompletedTask;
        }

        protected virtual Task GoNext()
        {
            return Task.CompletedTask;
        }
    }
}
