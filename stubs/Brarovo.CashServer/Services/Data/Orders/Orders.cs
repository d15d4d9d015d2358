// Stand-in for the Cash Server's orders (Brarovo.CashServer.Services.Data.Orders, ...EntityBuilders.Orders):
// one order class that is both the builder and the saved entity, its items, guests, discounts and payments.
using System;
using System.Collections.Generic;
using Brarovo.CashServer.Data;
using Brarovo.CashServer.EntityBuilders.Orders;
using Brarovo.CashServer.PaymentSystem;
using Brarovo.CashServer.Services.Data;
using Brarovo.CashServer.Services.Data.LockInfo;
using Brarovo.CashServer.Services.Data.Orders;
using Brarovo.CashServer.Services.EntityBuilders.Orders;

namespace Brarovo.CashServer.Services.Data.Orders
{
    public interface IOrderItem
    {
        Guid Id { get; }

        Product Dish { get; }

        IProductCategory Category { get; }

        decimal Amount { get; }

        decimal? FixedPrice { get; }
    }

    public interface IServiceOrderItem : IOrderItem
    {
        IServiceOrderItemData Data { get; }
    }

    public sealed class ProductOrderItem : IOrderItem
    {
        public ProductOrderItem(Product dish, decimal amount)
        {
            Id = Guid.NewGuid();
            Dish = dish;
            Amount = amount;
        }

        public Guid Id { get; private set; }

        public Product Dish { get; private set; }

        public IProductCategory Category => Dish.Category;

        public decimal Amount { get; private set; }

        public decimal? FixedPrice { get; set; }
    }

    public sealed class Guest
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    public sealed class AppliedDiscounts
    {
        public decimal GetDiscountSumFor(IOrderItem item)
        {
            return 0m;
        }
    }

    public sealed class OrderDiscounts
    {
        public AppliedDiscounts FixedAppliedDiscounts { get; } = new AppliedDiscounts();
    }

    public interface IBaseOrder
    {
        Guid Id { get; }

        IEnumerable<IOrderItem> Items { get; }

        OrderDiscounts Discounts { get; }

        IEnumerable<IPaymentItem> Payments { get; }
    }

    public interface IBaseOrderEntity : IBaseOrder
    {
        void Save(ILockedObjectsToken token);
    }

    public sealed class Order : IBaseOrderBuilder, IBaseOrderEntity
    {
        private readonly List<IOrderItem> items = new List<IOrderItem>();
        private readonly List<IPaymentItem> payments = new List<IPaymentItem>();

        public Order(RestaurantSection section)
        {
            Id = Guid.NewGuid();
            RestaurantSection = section;
            Guests = new List<Guest>();
        }

        public Guid Id { get; private set; }

        public IEnumerable<IOrderItem> Items => items;

        public OrderDiscounts Discounts { get; } = new OrderDiscounts();

        public IEnumerable<IPaymentItem> Payments => payments;

        public RestaurantSection RestaurantSection { get; private set; }

        public List<Guest> Guests { get; private set; }

        public int SaveCount { get; private set; }

        public void AddItem(IOrderItem item)
        {
            items.Add(item);
        }

        public void AddPayment(IPaymentItem item)
        {
            payments.Add(item);
        }

        public IBaseOrderEntity ToBaseOrder()
        {
            return this;
        }

        public void Save(ILockedObjectsToken token)
        {
            SaveCount++;
            ServiceFactory.Instance.FrontEntities.Put(Id, this);
        }
    }

    public sealed class OrdersPaymentInfo
    {
        public OrdersPaymentInfo(IBaseOrderEntity order, OrderSplitInfo splitInfo)
        {
        }
    }

    public sealed class OrderSplitInfo
    {
        public OrderSplitInfo(ICashRegister cashRegister, string taxationSystem, bool isPrepay)
        {
        }
    }
}

namespace Brarovo.CashServer.EntityBuilders.Orders
{
    public interface IContainer
    {
        Guid Id { get; }
    }
}

namespace Brarovo.CashServer.Services.EntityBuilders.Orders
{
    public interface IBaseOrderBuilder : IBaseOrder
    {
        RestaurantSection RestaurantSection { get; }

        List<Guest> Guests { get; }

        IBaseOrderEntity ToBaseOrder();
    }

    public interface IServiceOrderItemBuilder : IServiceOrderItem
    {
        new decimal Amount { get; set; }

        new decimal? FixedPrice { get; set; }

        Guid ItemSaleEventId { get; set; }

        Guid ItemCookingEventId { get; set; }

        new IProductCategory Category { get; set; }

        CookingPlaceType CookingPlaceType { get; set; }

        CookingPlace CookingPlace { get; set; }

        IList<CookingPlace> AdditionalCookingPlaces { get; set; }

        Guid GuestId { get; set; }

        DateTime? CookingStartTime { get; set; }

        int ServeGroupNumber { get; set; }
    }

    public sealed class ServiceOrderItemBuilder : IServiceOrderItemBuilder
    {
        public ServiceOrderItemBuilder(Guid id, Product dish, bool isCombo, bool isModifier, System.Collections.ObjectModel.ReadOnlyCollection<IContainer> containers, object comment, PaymentSystem.PaymentSystem paymentSystem, IServiceOrderItemData data)
        {
            Id = id;
            Dish = dish;
            Data = data;
        }

        public Guid Id { get; private set; }

        public Product Dish { get; private set; }

        public IServiceOrderItemData Data { get; private set; }

        public decimal Amount { get; set; }

        public decimal? FixedPrice { get; set; }

        public Guid ItemSaleEventId { get; set; }

        public Guid ItemCookingEventId { get; set; }

        public IProductCategory Category { get; set; }

        public CookingPlaceType CookingPlaceType { get; set; }

        public CookingPlace CookingPlace { get; set; }

        public IList<CookingPlace> AdditionalCookingPlaces { get; set; }

        public Guid GuestId { get; set; }

        public DateTime? CookingStartTime { get; set; }

        public int ServeGroupNumber { get; set; }
    }
}
