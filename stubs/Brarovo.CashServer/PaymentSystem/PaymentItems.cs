// Stand-in for the Cash Server's payment items (namespace Brarovo.CashServer.PaymentSystem): the card payment
// base class with its host entries (process, cancel, storno), card transactions and order transactions.
using System;
using Brarovo.CashServer.Data;
using Brarovo.CashServer.Services.Data;
using Brarovo.CashServer.Services.Data.LockInfo;
using Brarovo.CashServer.Services.Data.Orders;
using Brarovo.CashServer.Services.EntityBuilders.Orders;
using Brarovo.CashServer.Services.Helpers;
using Brarovo.Framework.Common;
using log4net;

namespace Brarovo.CashServer.PaymentSystem
{
    public enum PaymentItemStatus
    {
        New,
        Processed,
        Cancelled,
        Storned,
        Error,
    }

    public enum CardTransactionType
    {
        Payment,
        Cancel,
        Storno,
    }

    public interface IPaymentItem
    {
        Guid Id { get; }

        IPaymentType Type { get; }

        decimal Sum { get; set; }

        bool Prepay { get; set; }

        PaymentItemStatus Status { get; }
    }

    public interface ICardPaymentItem : IPaymentItem
    {
        object Cheque { get; }

        void Cancel(IBaseOrder order, ICafeSession cafeSession, IUser cashier);

        void Storno(IBaseOrder order, ICafeSession cafeSession, IUser cashier);
    }

    public interface IJettonPaymentItem
    {
    }

    public abstract class CardTransaction : FrontEntity
    {
        protected CardTransaction()
        {
        }

        protected CardTransaction(CardTransactionType type, decimal sum)
        {
            Type = type;
            Sum = sum;
        }

        public CardTransactionType Type { get; private set; }

        public decimal Sum { get; private set; }
    }

    public abstract class CardPaymentItem<T> : ICardPaymentItem where T : CardTransaction
    {
        protected static readonly ILog Log = LogFactory.Instance.GetLogger(typeof(CardPaymentItem<T>));

        protected CardPaymentItem()
        {
        }

        protected CardPaymentItem(Guid id, IPaymentType paymentType, decimal sum)
        {
            Id = id;
            Type = paymentType;
            Sum = sum;
        }

        public Guid Id { get; private set; }

        public IPaymentType Type { get; private set; }

        public INonCashPaymentType NonCashType => (INonCashPaymentType)Type;

        public decimal Sum { get; set; }

        public bool Prepay { get; set; }

        public PaymentItemStatus Status { get; protected set; }

        public T Transaction { get; protected set; }

        public object Cheque { get; protected set; }

        public virtual bool AsyncProcessSupported => true;

        public virtual void ValidateOrder(IBaseOrder order)
        {
        }

        public virtual void CompleteOrderTransaction(IOrderPaymentTransaction orderPaymentTransaction)
        {
        }

        public void Cancel(IBaseOrder order, ICafeSession cafeSession, IUser cashier)
        {
            PerformCancelTransaction(order, CreateTransaction(CardTransactionType.Cancel, cafeSession.Id), cafeSession, cashier);
            Status = PaymentItemStatus.Cancelled;
        }

        public void Storno(IBaseOrder order, ICafeSession cafeSession, IUser cashier)
        {
            PerformStorningTransaction(order, CreateTransaction(CardTransactionType.Storno, cafeSession.Id), cafeSession, cashier);
            Status = PaymentItemStatus.Storned;
        }

        protected virtual void ExecuteProcessingOperation(
            IBaseOrderBuilder orderBuilder,
            ILockedObjectsToken token,
            ICafeSession cafeSession,
            IUser cashier,
            IOrderMultiSaver orderSaver,
            Action<string> changeProgressBarMessage = null)
        {
            Transaction = CreateTransaction(CardTransactionType.Payment, cafeSession.Id);
            try
            {
                PerformTransaction(orderBuilder, token, cafeSession, cashier, changeProgressBarMessage);
                Status = PaymentItemStatus.Processed;
            }
            catch
            {
                Status = PaymentItemStatus.Error;
                throw;
            }
        }

        protected abstract T CreateTransaction(CardTransactionType type, Guid sessionId);

        protected abstract void PerformTransaction(IBaseOrderBuilder orderBuilder, ILockedObjectsToken token, ICafeSession cafeSession, IUser cashier, Action<string> changeProgressBarMessage = null);

        protected abstract void PerformCancelTransaction(IBaseOrder order, T cancelTransaction, ICafeSession cafeSession, IUser cashier, Action<string> changeProgressBarMessage = null);

        protected abstract void PerformStorningTransaction(IBaseOrder order, T stornoTransaction, ICafeSession cafeSession, IUser cashier, Action<string> changeProgressBarMessage = null);
    }
}

namespace Brarovo.CashServer.Services.Helpers
{
    public interface IOrderPaymentTransaction
    {
    }

    public sealed class CardOrderTransaction : IOrderPaymentTransaction
    {
        public string CardNumber { get; set; }

        public string CardTypeName { get; set; }

        public string CardOwnerCompany { get; set; }
    }
}
