// Stand-in for the Cash Server Windows service as the tray control sees it: a ServiceBase (run here by
// mono-service) that publishes CashServerHost over .NET Remoting on 127.0.0.1 only.
// Command: Brarovo.CashServer.exe service [-ResetTerminalSynchronization]
//          Brarovo.CashServer.exe service send notify <text> [ms] | join | restart <reason> <arguments> | shutdown <reason>
// Settings: CASHSERVER_URL (tcp://127.0.0.1:<port>/CashServer), CASHSERVER_STATE (the data file).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.ServiceProcess;
using System.Threading;
using Brarovo.CashServer.Services;

namespace Brarovo.CashServer.StandIn.ServiceControl
{
    public class CashServerService : ServiceBase
    {
        private TcpServerChannel channel;
        private CashServerHost host;

        public CashServerService()
        {
            ServiceName = "BrarovoCashServer";
        }

        public static string Url
        {
            get { return Environment.GetEnvironmentVariable("CASHSERVER_URL") ?? "tcp://127.0.0.1:8765/CashServer"; }
        }

        public static string StatePath
        {
            get { return Environment.GetEnvironmentVariable("CASHSERVER_STATE") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cashserver-state.xml"); }
        }

        public static int Run(string[] args)
        {
            if (args.Length < 2 || args[1] != "send")
            {
                ServiceBase.Run(new CashServerService());
                return 0;
            }
            var remoteHost = Connect();
            try
            {
                switch (args.Length > 2 ? args[2] : string.Empty)
                {
                    case "notify": remoteHost.Queue("notify", args[3], null, null, args.Length > 4 ? int.Parse(args[4]) : 1); return 0;
                    case "join": remoteHost.Queue("notify", null, null, ServerState.Joining, 0); return 0;
                    case "restart": remoteHost.Queue("restart", args[3], args.Length > 4 ? args[4] : string.Empty, null, 0); return 0;
                    case "shutdown": remoteHost.Queue("shutdown", args[3], null, null, 0); return 0;
                }
            }
            catch (RemotingException ex)
            {
                Console.Error.WriteLine("no Cash Server at " + Url + ": " + ex.Message);
                return 2;
            }
            Console.Error.WriteLine("usage: Brarovo.CashServer.exe service send notify <text> [ms] | join | restart <reason> <arguments> | shutdown <reason>");
            return 1;
        }

        public static CashServerHost Connect()
        {
            lock (typeof(CashServerService))
            {
                if (ChannelServices.GetChannel("cashserver-client") == null)
                {
                    ChannelServices.RegisterChannel(new TcpClientChannel("cashserver-client", new BinaryClientFormatterSinkProvider()), false);
                }
            }
            return (CashServerHost)Activator.GetObject(typeof(CashServerHost), Url);
        }

        public void Start(bool resetTerminalSynchronization)
        {
            var uri = new Uri(Url);
            host = new CashServerHost(StatePath, resetTerminalSynchronization);
            var properties = new Hashtable { ["name"] = "cashserver-" + uri.Port, ["port"] = uri.Port, ["bindTo"] = "127.0.0.1" };
            channel = new TcpServerChannel(properties, new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full });
            ChannelServices.RegisterChannel(channel, false);
            RemotingServices.Marshal(host, uri.AbsolutePath.TrimStart('/'));
        }

        /// <summary>
        /// Hides ServiceBase.Stop instead of overriding it. Called on a CashServerService, it only
        /// disconnects the host and stops and unregisters the channel, skipping OnStop and its
        /// Terminated notification. A call through a ServiceBase reference still runs the base
        /// Stop, which stops the service and invokes OnStop.
        /// </summary>
        public new void Stop()
        {
            RemotingServices.Disconnect(host);
            channel.StopListening(null);
            ChannelServices.UnregisterChannel(channel);
        }

        protected override void OnStart(string[] args)
        {
            Start(args.Contains("-ResetTerminalSynchronization"));
        }

        protected override void OnStop()
        {
            host.Queue("notify", null, null, ServerState.Terminated, 0);
            Thread.Sleep(2000);
            Stop();
        }
    }
}
