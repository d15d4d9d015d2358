// Stand-in for Brarovo.CashServer.Services.ServiceFactory: the Cash Server's services that plugins call,
// kept in memory: entities, payment actions, card parsers, guest info, prices, orders, devices, sessions, users.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Brarovo.CashServer.Data;
using Brarovo.CashServer.PaymentSystem;
using Brarovo.CashServer.Services.Data;
using Brarovo.CashServer.Services.Data.LockInfo;
using Brarovo.CashServer.Services.Data.Orders;
using Brarovo.CashServer.Services.EntityBuilders.Orders;
using Brarovo.CashServer.Services.Exceptions;
using Brarovo.CashServer.Services.Extensions;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;
using Brarovo.Framework.Common.XmlSerialization.DeserializationContexts;
using Brarovo.Framework.Data;

namespace Brarovo.CashServer.Services
{
    public sealed class ServiceFactory
    {
        public static ServiceFactory Instance { get; private set; } = new ServiceFactory();

        public static ServiceFactory Reset()
        {
            return Instance = new ServiceFactory();
        }

        public FrontEntities FrontEntities { get; } = new FrontEntities();

        public ServerEntities ServerEntities { get; } = new ServerEntities();

        public Config Config { get; } = new Config();

        public PaymentActions PaymentActions { get; } = new PaymentActions();

        public CardParsers CardParsers { get; } = new CardParsers();

        public GuestInfo GuestInfo { get; } = new GuestInfo();

        public PriceList PriceList { get; } = new PriceList();

        public OrdersService Orders { get; } = new OrdersService();

        public LocalDevices LocalDevices { get; } = new LocalDevices();

        public CafeSessions CafeSessions { get; } = new CafeSessions();

        public Users Users { get; } = new Users();
    }

    public sealed class FrontEntities
    {
        private readonly Dictionary<Guid, object> entities = new Dictionary<Guid, object>();

        public void Put(Guid id, object entity)
        {
            lock (entities)
                entities[id] = entity;
        }

        public T Get<T>(Guid id)
        {
            lock (entities)
                return (T)entities[id];
        }
    }

    public sealed class EntityChange<T>
    {
        public EntityChange(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; private set; }
    }

    public sealed class ServerEntities : IDeserializationContext
    {
        private readonly List<ServerEntity> entities = new List<ServerEntity>();
        private readonly Subject<ServerEntity> changes = new Subject<ServerEntity>();

        public void Update(ServerEntity entity)
        {
            lock (entities)
            {
                entities.RemoveAll(e => e.Id == entity.Id && e.GetType() == entity.GetType());
                entities.Add(entity);
            }
            changes.OnNext(entity);
        }

        public void SyncFromRms(PersistedEntity rmsEntity)
        {
            var assignable = typeof(IRmsAssignable<>).MakeGenericType(rmsEntity.GetType());
            var type = EntitiesRegistryBase.GetTypes().First(t => assignable.IsAssignableFrom(t) && ObjectConverter.IsCashServerType(t));
            var entity = (ServerEntity)Activator.CreateInstance(type, true);
            assignable.GetMethod("ConvertFrom").Invoke(entity, new object[] { rmsEntity, this });
            Update(entity);
        }

        public IObservable<EntityChange<T>> GetObserverableFor<T>()
        {
            return changes.OfType<T>().Select(e => new EntityChange<T>(e));
        }

        public T TryGetSingleton<T>() where T : class
        {
            return GetAllNotDeleted<T>().SingleOrDefault();
        }

        public List<T> GetAllNotDeleted<T>()
        {
            return GetAllNotDeleted<T>(_ => true);
        }

        public List<T> GetAllNotDeleted<T>(Func<T, bool> predicate)
        {
            lock (entities)
                return entities.Where(e => !e.Deleted).OfType<T>().Where(predicate).ToList();
        }

        public object Resolve(Type type, Guid id)
        {
            lock (entities)
                return entities.First(e => e.Id == id && type.IsInstanceOfType(e));
        }
    }

    public sealed class Config
    {
        public CashServerConfig CashServerConfig { get; } = new CashServerConfig();
    }

    public sealed class CashServerConfig
    {
        public CultureInfo LocalizationCultureInfo { get; } = CultureInfo.GetCultureInfo("ru-RU");
    }

    public sealed class PaymentActions
    {
        private readonly List<BasePaymentAction> actions = new List<BasePaymentAction>();
        private readonly Dictionary<Type, Action<IServiceOrderItem, IBaseOrder, ICafeSession, bool>> processors = new Dictionary<Type, Action<IServiceOrderItem, IBaseOrder, ICafeSession, bool>>();

        public IReadOnlyList<BasePaymentAction> Actions => actions;

        public IEnumerable<Type> ProcessedDataTypes => processors.Keys;

        public void RegisterPaymentAction(BasePaymentAction action)
        {
            actions.Add(action);
        }

        public void RegisterServiceOrderItemProcessor<TData, TProcessor>()
            where TData : IServiceOrderItemData
            where TProcessor : IServiceOrderItemProcessor<TData>, new()
        {
            var processor = new TProcessor();
            processors[typeof(TData)] = (item, order, session, paid) =>
            {
                if (paid)
                    processor.ProcessPaidItem(item, (TData)item.Data, order, session);
                else
                    processor.ProcessStornedItem(item, (TData)item.Data, order, session);
            };
        }

        public void ProcessServiceItems(IBaseOrder order, ICafeSession cafeSession, bool paid)
        {
            foreach (var item in order.Items.OfType<IServiceOrderItem>())
            {
                if (item.Data != null && processors.TryGetValue(item.Data.GetType(), out var process))
                    process(item, order, cafeSession, paid);
            }
        }
    }

    public sealed class CardParsers
    {
        private readonly List<ICardParser> parsers = new List<ICardParser>();

        public IReadOnlyList<ICardParser> Parsers => parsers;

        public void AddParser(ICardParser parser)
        {
            parsers.Add(parser);
        }
    }

    public interface IGuestInfoProvider
    {
        List<Pair<string, decimal>> GetGuestBalance(string cardTrack, out string errorForUser);
    }

    public sealed class GuestInfo
    {
        private readonly List<IGuestInfoProvider> providers = new List<IGuestInfoProvider>();

        public IReadOnlyList<IGuestInfoProvider> Providers => providers;

        public void RegisterGuestInfoProvider(IGuestInfoProvider provider)
        {
            providers.Add(provider);
        }
    }

    public sealed class OrderItemPrice
    {
        public OrderItemPrice(decimal cost)
        {
            Cost = cost;
        }

        public decimal Cost { get; private set; }
    }

    public sealed class PriceList
    {
        public Dictionary<IOrderItem, OrderItemPrice> GetFixedOrderPrices(IBaseOrder order)
        {
            return order.Items.WithIncludedChildren().ToDictionary(i => i, i => new OrderItemPrice((i.FixedPrice ?? i.Dish.SalePrice) * i.Amount));
        }
    }

    public sealed class OrderHolder : IDisposable
    {
        public OrderHolder(Order target)
        {
            Target = target;
            LockedObjects = new LockedObjectsToken();
        }

        public bool IsSuccessLock => true;

        public IBaseOrderBuilder Target { get; private set; }

        public ILockedObjectsToken LockedObjects { get; private set; }

        public void Dispose()
        {
            LockedObjects.Dispose();
        }
    }

    public sealed class OrderType
    {
    }

    public sealed class OrdersService
    {
        public RestaurantSection Section { get; } = new RestaurantSection(Guid.NewGuid(), "Зал");

        public decimal GetExcludedVatSumForOrderEntry(IOrderItem item, IBaseOrder order, AppliedDiscounts discounts, Dictionary<IOrderItem, OrderItemPrice> prices)
        {
            return 0m;
        }

        public OrderHolder GetNewOrder(IUser user, OrderType orderType)
        {
            return new OrderHolder(new Order(Section));
        }

        public OrderType TryGetDefaultOrderType()
        {
            return new OrderType();
        }

        public void AddGuest(IBaseOrderBuilder order, string name)
        {
            order.Guests.Add(new Guest());
        }

        public void AddItem(IBaseOrderBuilder order, IOrderItem item)
        {
            ((Order)order).AddItem(item);
        }

        public void SetCookingStarted(IServiceOrderItemBuilder item, DateTime time, bool print)
        {
            item.CookingStartTime = time;
        }

        public void SetDeliverTime(IServiceOrderItemBuilder item, DateTime time, bool print)
        {
        }

        public void Bill(IBaseOrderBuilder order, IUser user, object backgroundRunner, ILockedObjectsToken token)
        {
        }

        public List<string> GetOrderTaxationSystems(IBaseOrderBuilder order)
        {
            return new List<string> { "ОСН" };
        }
    }

    public sealed class LocalDevices
    {
        public ICashRegister DefaultCashRegister { get; } = new CashRegister();
    }

    public sealed class CafeSessions
    {
        private readonly Dictionary<ICashRegister, ICafeSession> open = new Dictionary<ICashRegister, ICafeSession>();

        public ICafeSession Open(ICashRegister cashRegister)
        {
            return open[cashRegister] = new CafeSession(cashRegister);
        }

        public bool IsCafeSessionOpen(ICashRegister cashRegister)
        {
            return open.ContainsKey(cashRegister);
        }
    }

    public sealed class UserSession
    {
        public UserSession(IUser user)
        {
            User = user;
        }

        public IUser User { get; private set; }
    }

    public sealed class Users
    {
        public UserSession ActiveSession { get; } = new UserSession(new User());
    }

    public sealed class LocalTransactionManager
    {
        private readonly List<CardTransaction> transactions = new List<CardTransaction>();

        public static LocalTransactionManager Instance { get; private set; } = new LocalTransactionManager();

        public static void Reset()
        {
            Instance = new LocalTransactionManager();
        }

        public void SaveTransaction(CardTransaction transaction)
        {
            lock (transactions)
            {
                transactions.Remove(transaction);
                transactions.Add(transaction);
            }
        }

        public List<T> GetTransactions<T>(Func<T, bool> predicate) where T : CardTransaction
        {
            lock (transactions)
                return transactions.OfType<T>().Where(predicate).ToList();
        }
    }

    public sealed class FrontCorporatedProperties
    {
        public static FrontCorporatedProperties Instance { get; } = new FrontCorporatedProperties();

        public string DepartmentCode { get; set; }

        public string CompanyName { get; set; }
    }

    public sealed class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }
}

namespace Brarovo.CashServer.Services.Exceptions
{
    public sealed class BillOperationException : Exception
    {
        public BillOperationException(string message) : base(message)
        {
        }
    }
}

namespace Brarovo.CashServer.Services.Extensions
{
    public static class OrderExtensions
    {
        public static IEnumerable<IPaymentItem> GetPaymentItems(this IBaseOrder order)
        {
            return order.Payments.Where(p => !p.Prepay);
        }

        public static IEnumerable<IPaymentItem> GetPrepayItems(this IBaseOrder order)
        {
            return order.Payments.Where(p => p.Prepay);
        }

        // The stand-in's order items have no children (modifiers): the items are all there is.
        public static IEnumerable<IOrderItem> WithIncludedChildren(this IEnumerable<IOrderItem> items)
        {
            return items;
        }

        public static CookingPlaceType GetCookingPlaceType(this Product dish)
        {
            return dish.CookingPlaceType;
        }
    }
}
