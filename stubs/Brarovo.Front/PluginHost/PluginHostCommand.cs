// Stand-in for the Front's plugin hosting: serves the Front services over IPC on this machine, starts the plugin
// host process for one plugin class, asks it to stop after a while and reports its exit code.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Brarovo.Front.Api.Ipc;

namespace Brarovo.Front.StandIn.PluginHost
{
    internal static class PluginHostCommand
    {
        private const string Usage = "usage: Brarovo.Front.exe host <host exe> <plugin assembly> <plugin class> <log file> <stop after ms> <culture> [--console]";

        public static int Run(string[] args)
        {
            if (args.Length < 7)
            {
                Console.Error.WriteLine(Usage);
                return 1;
            }

            var portName = "Brarovo.Front." + Process.GetCurrentProcess().Id;
            ChannelServices.RegisterChannel(new IpcChannel(portName), false);
            var configsDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs");
            RemotingServices.Marshal(new FrontServices(CultureInfo.GetCultureInfo(args[6]), configsDirectory), "Services");

            var pluginName = args[3].Substring(args[3].LastIndexOf('.') + 1);
            var hostArgs = new[] { pluginName, args[2], args[3], $"ipc://{portName}/Services", args[4] }.Concat(args.Skip(7));
            var startInfo = new ProcessStartInfo(Path.GetFullPath(args[1]), string.Join(" ", hostArgs.Select(a => "\"" + a + "\""))) { UseShellExecute = false };
            using (var host = Process.Start(startInfo))
            {
                var stopAfter = int.Parse(args[5]);
                while (!host.WaitForExit(stopAfter))
                {
                    try
                    {
                        var signal = (IShutdownSignal)Activator.GetObject(typeof(IShutdownSignal), $"ipc://Brarovo.Front.Api.Host.{host.Id}/ShutdownSignal");
                        signal.Shutdown();
                        Console.WriteLine("Front: asked the plugin host to stop.");
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Front: the plugin host did not take the stop request: " + e.Message);
                    }
                }
                Console.WriteLine($"Front: plugin host exited with code {host.ExitCode}.");
                return host.ExitCode;
            }
        }
    }
}
