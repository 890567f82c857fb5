/*
 * Wraps an asynchronous delegate as an ICommand so UI bindings can start it. Execute awaits the
 * delegate and catches every exception, writing it to the shared Tracer log so nothing escapes the
 * async void method. ChangeCanExecute raises CanExecuteChanged so bound controls query CanExecute
 * again.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltafen.uReset.Mobile.Services;

namespace Caltafen.uReset.Mobile.Services
{
    public class AsyncRelayCommand : ICommand
    {
        private readonly Func<Task> _asyncExecute;

        public AsyncRelayCommand(Func<Task> asyncExecute, Expression<Func<bool>> canExecutePropertyExpression = null)
        {
            _asyncExecute = asyncExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public async void Execute(object parameter)
        {
            try
            {
                await _asyncExecute();
            }
            catch (Exception ex)
            {
                // An AggregateException is unwrapped to its first inner exception, so the log
                // shows the underlying error's type, message and stack trace.
                var exFinal = (ex as AggregateException)?.InnerException ?? ex;
                Tracer.Instance.LogMessage($"An unhandled exception occurred on Execute in Command. '{exFinal.GetType()}':'{exFinal.Message}'\r\n\r\n{exFinal.StackTrace}");
            }
        }

        public void ChangeCanExecute()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
