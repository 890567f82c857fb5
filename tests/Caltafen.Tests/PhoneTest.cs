using System;
using System.IO;
using Android.StandIn;
using Xamarin.Forms;
using Xunit;

namespace Caltafen.Tests
{
    /// <summary>
    /// A new phone for each test, driven as a user would, with the main thread run until what the
    /// test waits for holds.
    /// </summary>
    public abstract class PhoneTest
    {
        private readonly StringWriter _screen = new StringWriter();
        private readonly TextWriter _output;

        protected PhoneTest()
        {
            _output = TextWriter.Synchronized(_screen);
            Phone = new Phone(_output);
        }

        /// <summary>
        /// All the phone has printed, pages and notifications.
        /// </summary>
        protected string Printed
        {
            get
            {
                lock (_output)
                {
                    return _screen.ToString();
                }
            }
        }

        protected Phone Phone { get; private set; }

        /// <summary>
        /// The phone is switched off and on again: a new process, with the app's storage kept.
        /// </summary>
        protected void Restart() => Phone = new Phone(_output);

        protected void Until(Func<bool> condition, int seconds = 15)
        {
            Assert.True(Phone.RunUntil(condition, TimeSpan.FromSeconds(seconds)), "Timed out; the phone printed:\n" + Printed);
        }

        protected void Input(params string[] lines)
        {
            foreach (var line in lines)
            {
                Phone.Input(line);
            }
        }

        /// <summary>
        /// The line answers the camera or the prompt, once it is open.
        /// </summary>
        protected void Answer(string line)
        {
            Until(() => Phone.IsAsking);
            Input(line);
            var answered = false;
            Phone.MainThread.PostInput(() => answered = true);
            Until(() => answered);
        }

        protected T Shown<T>() where T : Page
        {
            Until(() => Phone.ShownPage is T);
            return (T)Phone.ShownPage;
        }

        protected void Shows(string text) => Until(() => Phone.ShownText?.Contains(text) == true);
    }
}
