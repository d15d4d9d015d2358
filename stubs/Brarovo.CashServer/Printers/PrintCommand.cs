// Stand-in for the Cash Server's device layer, which hands print jobs to the printer port writers (part 003):
// `print com|lpt|tcp ...` encodes a text for the printer's code page (WideCharToBytes), writes it to a COM or
// LPT port (PortWriterHelper.WriteToPort) or to a network printer (TcpWriterHelper.WriteToPort) and prints
// the PortWriterResult.
using System;
using Brarovo.CashServer.Devices.Printers;
using Brarovo.Data;

namespace Brarovo.CashServer.StandIn.Printers
{
    internal static class PrintCommand
    {
        private const string Usage =
            "usage: Brarovo.CashServer.exe print com <n> <baud> <NONE|HARDWARE> <javaDriver> <codePage> <text> [<replyLen> <timeoutMs>]\n" +
            "       Brarovo.CashServer.exe print lpt <n> <codePage> <text> [<replyLen> <timeoutMs>]\n" +
            "       Brarovo.CashServer.exe print tcp <host> <port> <codePage> <text> [<replyLen> <timeoutMs>]";

        public static int Run(string[] args)
        {
            var kind = args.Length > 1 ? args[1] : string.Empty;
            var codePageAt = kind == "com" ? 6 : kind == "lpt" ? 3 : kind == "tcp" ? 4 : -1;
            if (codePageAt < 0 || (args.Length != codePageAt + 2 && args.Length != codePageAt + 4))
            {
                Console.Error.WriteLine(Usage);
                return 1;
            }

            var data = PortWriterHelper.WideCharToBytes(args[codePageAt + 1], args[codePageAt]);
            Console.WriteLine("job ({0}): {1}", args[codePageAt], BitConverter.ToString(data));
            var waitResponse = args.Length == codePageAt + 4;
            var replyLength = waitResponse ? uint.Parse(args[codePageAt + 2]) : 0;
            var timeout = waitResponse ? uint.Parse(args[codePageAt + 3]) : 0;

            PortWriterResult result;
            if (kind == "tcp")
            {
                result = TcpWriterHelper.WriteToPort(args[2], int.Parse(args[3]), data, 0, 0, (int)replyLength, (int)timeout);
            }
            else
            {
                var settings = new PortWriterDriverSettings { PortType = kind.ToUpperInvariant(), PortNumber = int.Parse(args[2]) };
                if (kind == "com")
                {
                    settings.BaudRate = int.Parse(args[3]);
                    settings.FlowControl = args[4] == "HARDWARE" ? SerialPortFlowControl.HARDWARE : SerialPortFlowControl.NONE;
                    settings.JavaDriver = args[5];
                }
                result = PortWriterHelper.WriteToPort(settings, data, waitResponse, replyLength, timeout);
            }

            Console.WriteLine("Success={0} ErrMsg=\"{1}\" ResponseData={2}", result.Success, result.ErrMsg, BitConverter.ToString(result.ResponseData));
            return result.Success ? 0 : 2;
        }
    }
}
