// Stand-in for the Cash Server's payment actions (namespace Brarovo.CashServer.PaymentSystem): card-slide
// payment actions with their bonus items, and the data and processors of service order items.
using System;
using Brarovo.CashServer.Data;
using Brarovo.CashServer.Services.Data;
using Brarovo.CashServer.Services.Data.Orders;
using Brarovo.CashServer.Services.EntityBuilders.Orders;
using Brarovo.Framework.Common;

namespace Brarovo.CashServer.PaymentSystem
{
    public abstract class BaseBonusItem : FrontEntity
    {
        public abstract void Apply(IBaseOrder order, decimal sum);

        public abstract void Cancel();
    }

    public abstract class BasePaymentAction
    {
        public event EventHandler<EventArgs<BaseBonusItem>> BonusItemAdded;

        public virtual void SubscribeToCardSlide(IBaseOrderBuilder orderBuilder)
        {
        }

        public virtual void UnSubscribeToCardSlide()
        {
        }

        protected void OnBonusItemAdded(object sender, EventArgs<BaseBonusItem> e)
        {
            BonusItemAdded?.Invoke(sender, e);
        }
    }

    public interface IServiceOrderItemData
    {
    }

    public interface IServiceOrderItemProcessor<in TData> where TData : IServiceOrderItemData
    {
        void ProcessPaidItem(IServiceOrderItem item, TData data, IBaseOrder order, ICafeSession cafeSession);

        void ProcessStornedItem(IServiceOrderItem item, TData data, IBaseOrder order, ICafeSession cafeSession);
    }
}
