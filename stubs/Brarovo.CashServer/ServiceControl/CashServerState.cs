// Stand-in for the Cash Server's own data (registration, users, cash sessions, orders, order locks, settings,
// plugins): one XML file that the stand-in service reads at start and writes after every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Brarovo.CashServer.StandIn.ServiceControl
{
    public class CashServerState
    {
        public string Role = "Main";
        public bool Registered = true;
        public string TerminalCode = "";
        public string RegistrationCode = "1234";
        public bool EditOrderWithFiscalizationError;
        public string CardAddress = "https://127.0.0.1/braratrocard";
        public DateTime? LastCardSyncRequest;
        public DateTime? LastReset;
        public List<User> Users = new List<User>();
        public List<Session> Sessions = new List<Session>();
        public List<Order> Orders = new List<Order>();
        public List<TerminalLock> Locks = new List<TerminalLock>();
        public List<Plugin> Plugins = new List<Plugin>();

        public class User { public string Name; public string Pin; }
        public class Session { public Guid Id; public int Number; public DateTime OpenedAt; public string Cashier; public DateTime? ClosedAt; }
        public class TerminalLock { public Guid TerminalId; public string TerminalName; public List<Guid> OrderIds = new List<Guid>(); }
        public class Plugin { public string Name; public string Version; public string Status; }

        public class Order
        {
            public Guid Id;
            public string Source;
            public string ExternalNumber;
            public int Number;
            public DateTime CreatedAt;
            public DateTime? ClosedAt;
            public decimal Sum;
            public string Status;
            public bool IsDelivery;
            public string DeliveryType;
            public string DeliveryStatus;
        }

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(CashServerState));

        public static CashServerState Load(string path)
        {
            if (!File.Exists(path))
            {
                var seed = Seed();
                seed.Save(path);
                return seed;
            }
            using (var stream = File.OpenRead(path))
            {
                return (CashServerState)Serializer.Deserialize(stream);
            }
        }

        public void Save(string path)
        {
            using (var stream = File.Create(path))
            {
                Serializer.Serialize(stream, this);
            }
        }

        public static CashServerState Seed()
        {
            var day = DateTime.Today;
            Guid Id(int n) => new Guid(n, 0, 0, new byte[8]);
            var state = new CashServerState();
            state.Users.Add(new User { Name = "Администратор", Pin = "1111" });
            state.Users.Add(new User { Name = "Кассир", Pin = "2222" });
            state.Sessions.Add(new Session { Id = Id(1), Number = 41, OpenedAt = day.AddDays(-1).AddHours(9), Cashier = "Кассир", ClosedAt = day.AddDays(-1).AddHours(23) });
            state.Sessions.Add(new Session { Id = Id(2), Number = 42, OpenedAt = day.AddHours(9), Cashier = "Кассир" });
            state.Orders.Add(new Order { Id = Id(11), Source = "Касса", ExternalNumber = "", Number = 101, CreatedAt = day.AddHours(10), Sum = 350m, Status = "Новый" });
            state.Orders.Add(new Order { Id = Id(12), Source = "Сайт", ExternalNumber = "W-7; \"срочно\"", Number = 102, CreatedAt = day.AddHours(11), Sum = 1280.5m, Status = "Готовится" });
            state.Orders.Add(new Order { Id = Id(13), Source = "Касса", ExternalNumber = "", Number = 99, CreatedAt = day.AddHours(9.5), ClosedAt = day.AddHours(9.75), Sum = 210m, Status = "Закрыт" });
            state.Orders.Add(new Order { Id = Id(14), Source = "Колл-центр", ExternalNumber = "D-15", Number = 103, CreatedAt = day.AddHours(12), Sum = 990m, Status = "Новый", IsDelivery = true, DeliveryType = "Курьер", DeliveryStatus = "В пути" });
            state.Orders.Add(new Order { Id = Id(15), Source = "Колл-центр", ExternalNumber = "D-12", Number = 100, CreatedAt = day.AddHours(10), ClosedAt = day.AddHours(11), Sum = 640m, Status = "Закрыт", IsDelivery = true, DeliveryType = "Самовывоз", DeliveryStatus = "Доставлен" });
            state.Locks.Add(new TerminalLock { TerminalId = Id(21), TerminalName = "Терминал 2", OrderIds = { Id(11), Id(12) } });
            state.Plugins.Add(new Plugin { Name = "Brarovo.Front.PaymentSystem.Jetton", Version = "5.1", Status = "Запущен" });
            return state;
        }
    }
}
