// Stand-in for the CashServer host program: each command plays the host's part for one piece of Program.
using System;

namespace Brarovo.CashServer.StandIn
{
    internal static class HostProgram
    {
        private static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "jetton": return Jetton.JettonCommand.Run(args);
                case "backup": return Backup.BackupCommand.Run(args);
                case "print": return Printers.PrintCommand.Run(args);
                case "service": return ServiceControl.CashServerService.Run(args);
                case "video": return Video.VideoAgentCommand.Run(args);
                default:
                    Console.Error.WriteLine("usage: Brarovo.CashServer.exe <command> [arguments]");
                    return 1;
            }
        }
    }
}
