// Starts the uReset server stand-in on the address given on the command line.
using System;
using System.Threading;

namespace Caltafen.uReset.Server
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: uResetServer.exe <address:port>, e.g. 127.0.0.1:5080");
                return 2;
            }

            var server = new UResetServer(args[0], Console.Out);
            server.Start();
            Console.WriteLine($"uReset server stand-in at {server.StsUrl}");
            Console.WriteLine($"  {server.StsUrl}/enroll                                     a new user and its enrollment QR-code and link");
            Console.WriteLine($"  {server.StsUrl}/signin?userId=<id>&challenge=None|NumberInput|Qr  a sign-in for the user");
            new ManualResetEvent(false).WaitOne();
            return 0;
        }
    }
}
