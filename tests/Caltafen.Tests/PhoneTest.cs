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
        protected readonly Phone Phone = new Phone(TextWriter.Null);

        protected void Until(Func<bool> condition, int seconds = 10)
        {
            Assert.True(Phone.RunUntil(condition, TimeSpan.FromSeconds(seconds)), "Timed out; the screen shows:\n" + Phone.ShownText);
        }

        protected void Input(params string[] lines)
        {
            foreach (var line in lines)
            {
                Phone.Input(line);
            }
        }

        protected T Shown<T>() where T : Page
        {
            Until(() => Phone.ShownPage is T);
            return (T)Phone.ShownPage;
        }

        protected void Shows(string text) => Until(() => Phone.ShownText?.Contains(text) == true);
    }
}
