// Stand-in for the Cash Server's loading of the braratroCard (Jetton) payment-system plugin: sets up the host's
// entities (payment system "jetton" with its products, a braratroCard payment type, a dish, an open cafe session),
// points the plugin's card service client at the card service on 127.0.0.1, loads the plugin by reflection and calls
// its hooks in host order (InitContext, AfterServerStarted, AfterModelsCreated, Dispose), and pays orders with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Brarovo.CashServer.Data;
using Brarovo.CashServer.PaymentSystem;
using Brarovo.CashServer.Plugins;
using Brarovo.CashServer.Services;
using Brarovo.CashServer.Services.Data;
using Brarovo.CashServer.Services.Data.LockInfo;
using Brarovo.CashServer.Services.Data.Orders;
using Brarovo.CashServer.Services.Helpers;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.V7.EventArgs;

namespace Brarovo.CashServer.StandIn.Jetton
{
    public sealed class JettonHost : IDisposable
    {
        // Ids the card service's data (cards.xml) maps its services to.
        public static readonly Guid PaymentTypeId = new Guid("6a1b0c55-0000-4000-8000-000000000001");
        public static readonly Guid ReplenishProductId = new Guid("6a1b0c55-0000-4000-8000-000000000002");
        public static readonly Guid ActivationProductId = new Guid("6a1b0c55-0000-4000-8000-000000000003");
        public const string DepartmentCode = "DEP-1";

        private readonly Assembly plugin;
        private object context;

        public JettonHost(Assembly plugin, string homePath, int cardServicePort)
        {
            this.plugin = plugin;
            ServiceFactory.Reset();
            LocalTransactionManager.Reset();
            Environment.SetEnvironmentVariable("BRAROVO_HOME", homePath);
            Directory.CreateDirectory(homePath);
            // The plugin's settings point it at this machine.
            File.WriteAllText(Path.Combine(homePath, "braratroCard.front.config.xml"),
                "<Config><ConnectionPosServer>127.0.0.1</ConnectionPosServer><BraratroCardInfoInCashCheque>true</BraratroCardInfoInCashCheque></Config>");
            plugin.GetType("Brarovo.Card.Presentation.POSServiceClient", true)
                .GetProperty("DefaultAddress").SetValue(null, "http://localhost:" + cardServicePort + "/braratroCard/POSService");
            FrontCorporatedProperties.Instance.DepartmentCode = DepartmentCode;
            FrontCorporatedProperties.Instance.CompanyName = "ООО Браровo";

            var entities = ServiceFactory.Instance.ServerEntities;
            var cookingPlaceType = new CookingPlaceType(Guid.NewGuid(), "Бар");
            Category = new ProductCategory(Guid.NewGuid(), "Напитки");
            PaymentSystem = new PaymentSystem.PaymentSystem(Guid.NewGuid(), "jetton")
            {
                ReplenishProduct = new Product(ReplenishProductId, "Пополнение braratroCard", 100m, cookingPlaceType, Category),
            };
            PaymentSystem.ActivationProducts.Add(new Product(ActivationProductId, "Активация braratroCard", 50m, cookingPlaceType, Category));
            PaymentType = new NonCashPaymentType(PaymentTypeId, "braratroCard", PaymentSystem) { ChecksNumber = 1, PrintErrorMessages = true };
            Dish = new Product(Guid.NewGuid(), "Капучино", 150m, cookingPlaceType, Category);
            foreach (var entity in new ServerEntity[] { cookingPlaceType, Category, PaymentSystem, PaymentSystem.ReplenishProduct, PaymentSystem.ActivationProducts[0], PaymentType, Dish })
                entities.Update(entity);
            Register = (CashRegister)ServiceFactory.Instance.LocalDevices.DefaultCashRegister;
            Session = ServiceFactory.Instance.CafeSessions.Open(Register);
        }

        public PaymentSystem.PaymentSystem PaymentSystem { get; private set; }

        public NonCashPaymentType PaymentType { get; private set; }

        public Product Dish { get; private set; }

        public ProductCategory Category { get; private set; }

        public CashRegister Register { get; private set; }

        public ICafeSession Session { get; private set; }

        public NotificationService Notifications { get; } = new NotificationService();

        public object Context => context;

        public void Start()
        {
            Type[] types;
            try
            {
                types = plugin.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            var type = types.Single(IsPluginContext);
            context = Activator.CreateInstance(type);
            var plugged = (ICashServerPluginContext)context;
            plugged.InitContext(new PluginEnvironment(true, true));
            plugged.AfterServerStarted();
            Call(context, "AfterModelsCreated", new ServiceProvider(Notifications));
        }

        private static bool IsPluginContext(Type type)
        {
            try
            {
                return typeof(ICashServerPluginContext).IsAssignableFrom(type) && !type.IsAbstract;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        public Order NewOrder(params decimal[] dishAmounts)
        {
            var order = new Order(ServiceFactory.Instance.Orders.Section);
            foreach (var amount in dishAmounts)
                order.AddItem(new ProductOrderItem(Dish, amount));
            order.Save(new LockedObjectsToken());
            return order;
        }

        /// <summary>
        /// Pays the order with the card of the track: the item of the braratroCard type is made by the plugin; the
        /// payment dialog (WPF) is replaced by the card it would return, then the item's work goes on as after it.
        /// </summary>
        public ICardPaymentItem Pay(Order order, decimal sum, string track)
        {
            var item = (ICardPaymentItem)PaymentType.CreatePaymentItem(sum);
            order.AddPayment(item);
            item.GetType().GetProperty("Card").SetValue(item, Activator.CreateInstance(plugin.GetType("Brarovo.CashServer.PaymentSystem.Jetton.Cards.JettonCard", true), track));
            var sumToPay = PaymentType.HasNominal ? PaymentType.Nominal : item.Sum;
            Call(item, "ExecutePaymentOperation", track, sumToPay, order, new LockedObjectsToken(), Session, ServiceFactory.Instance.Users.ActiveSession.User, null);
            return item;
        }

        public void OrderPaid(IBaseOrder order)
        {
            ServiceFactory.Instance.PaymentActions.ProcessServiceItems(order, Session, true);
        }

        public void Dispose()
        {
            (context as IDisposable)?.Dispose();
        }

        /// <summary>A free port of 127.0.0.1 for the card service.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private sealed class ServiceProvider : IServiceProvider
        {
            private readonly INotificationService notifications;

            public ServiceProvider(INotificationService notifications)
            {
                this.notifications = notifications;
            }

            public object GetService(Type serviceType)
            {
                return serviceType == typeof(INotificationService) ? notifications : null;
            }
        }
    }

    public sealed class NotificationService : INotificationService, IObservableFunc<Guid, CashCheque>
    {
        private readonly List<Func<Guid, CashCheque>> subscribers = new List<Func<Guid, CashCheque>>();

        public IObservableFunc<Guid, CashCheque> CashChequePrinting => this;

        public IDisposable Subscribe(Func<Guid, CashCheque> handler)
        {
            subscribers.Add(handler);
            return System.Reactive.Disposables.Disposable.Create(() => subscribers.Remove(handler));
        }

        public List<CashCheque> PrintCashCheque(Guid orderId)
        {
            return subscribers.Select(s => s(orderId)).Where(c => c != null).ToList();
        }
    }
}
