// Stand-in for the ValdaTro loyalty provider: starts the loopback server with the settings in
// App.config and runs until it is stopped.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace ValdaTroProvider
{
    static class Program
    {
        static void Main()
        {
            var settings = ConfigurationManager.AppSettings;
            var server = new ProviderServer(settings["Prefix"], settings["AppToken"],
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings["AccountsFile"]));
            server.Start();
            Console.WriteLine("ValdaTro provider stand-in listening on " + settings["Prefix"]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
