// Does the phone's part: starts an app's activity on the phone stand-in and hands it the console.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.StandIn;

internal static class Program
{
    /// <summary>
    /// Maps the first argument to the assembly holding that app's main activity; keys match
    /// case-sensitively.
    /// </summary>
    private static readonly Dictionary<string, Assembly> Apps = new Dictionary<string, Assembly>
    {
        ["authenticator"] = typeof(Caltafen.uReset.Authenticator.Android.MainActivity).Assembly,
        ["fingerprint"] = typeof(Caltafen.uReset.Fingerprint.Android.MainActivity).Assembly
    };

    private static int Main(string[] args)
    {
        if (args.Length == 0 || !Apps.TryGetValue(args[0], out var app))
        {
            Console.Error.WriteLine("usage: Phone.exe " + string.Join("|", Apps.Keys) + " [link]");
            // Exit code 2 is bad usage, 1 means Run threw InvalidOperationException, and 0 a
            // normal end.
            return 2;
        }

        var phone = new Phone();
        // A second argument is passed on as the link to open; without one the app gets null.
        phone.Launch(app, args.Length > 1 ? args[1] : null);
        try
        {
            phone.Run();
            return 0;
        }
        catch (InvalidOperationException)
        {
            return 1;
        }
    }
}
