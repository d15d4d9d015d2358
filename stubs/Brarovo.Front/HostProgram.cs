// Stand-in for the Front host program: each command plays the host's part for one piece of Program.
using System;

namespace Brarovo.Front.StandIn
{
    internal static class HostProgram
    {
        private static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "delivery": return Delivery.DeliveryCommand.Run(args);
                case "host": return PluginHost.PluginHostCommand.Run(args);
                default:
                    Console.Error.WriteLine("usage: Brarovo.Front.exe <command> [arguments]");
                    return 1;
            }
        }
    }
}
