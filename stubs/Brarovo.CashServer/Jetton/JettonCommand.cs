// Stand-in command "jetton" of the Cash Server: starts the braratroCard card service stand-in on 127.0.0.1, loads the
// Jetton plugin as the Cash Server does, pays an order with a card of the service and prints what came back.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Brarovo.CashServer.Services;

namespace Brarovo.CashServer.StandIn.Jetton
{
    internal static class JettonCommand
    {
        public static int Run(string[] args)
        {
            var exeDir = Path.GetDirectoryName(typeof(JettonCommand).Assembly.Location);
            var dir = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(exeDir, "..", "..", "..", "..", "Brarovo.Card.Service", "bin", "Debug", "net48"));
            var home = Path.Combine(Path.GetTempPath(), "jetton-" + Guid.NewGuid().ToString("N"));
            var port = JettonHost.FreePort();
            const string track = "7770001";
            var start = Assembly.LoadFrom(Path.Combine(dir, "Brarovo.Card.Service.dll")).GetType("Brarovo.Card.Service.CardServiceHost", true).GetMethod("Start");
            using ((IDisposable)start.Invoke(null, new object[] { Path.Combine(dir, "cards.xml"), port }))
            using (var host = new JettonHost(Assembly.LoadFrom(Path.Combine(dir, "Brarovo.CashServer.PaymentSystem.Jetton.dll")), home, port))
            {
                Console.WriteLine("card service: http://127.0.0.1:" + port + "/braratroCard/POSService");
                host.Start();
                var provider = ServiceFactory.Instance.GuestInfo.Providers.Single();
                Console.WriteLine("balance before: " + Balance(provider, track));

                var order = host.NewOrder(2m);
                var item = host.Pay(order, 300m, track);
                Console.WriteLine("payment of 300.00 for order " + order.Id + " with card " + track + ": " + item.Status);
                Console.WriteLine("cheques printed: " + host.Register.Printed.Count);
                foreach (var cheque in host.Register.Printed)
                    Console.WriteLine(cheque);
                Console.WriteLine("balance after: " + Balance(provider, track));
                foreach (var block in host.Notifications.PrintCashCheque(order.Id))
                    Console.WriteLine("fiscal cheque block: " + block.BeforeCheque);
                return item.Status == PaymentSystem.PaymentItemStatus.Processed ? 0 : 1;
            }
        }

        private static string Balance(IGuestInfoProvider provider, string track)
        {
            string error;
            var balance = provider.GetGuestBalance(track, out error);
            return balance == null ? "error: " + error : string.Join(", ", balance.Select(p => p.First + " = " + p.Second));
        }
    }
}
