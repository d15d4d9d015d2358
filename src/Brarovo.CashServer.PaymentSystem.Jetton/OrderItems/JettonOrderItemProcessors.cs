/*
 * Carries out card operations for service order items. When an item is paid, ProcessPaidItem
 * prices it, creates a payment transaction and a cheque for the session's register, and passes
 * both to the subclass's Execute, which calls activation or replenishment on the plugin service.
 * The transaction is then stored in the item data. When an item is storned, ProcessStornedItem
 * voids that stored transaction with a Void cheque, so a storno relies on the paid step having run
 * first.
 */
using System;
using Brarovo.CashServer.PaymentSystem.Jetton.Cards;
using Brarovo.CashServer.PaymentSystem.Jetton.Cheques;
using Brarovo.CashServer.Services;
using Brarovo.CashServer.Services.Data;
using Brarovo.CashServer.Services.Data.Orders;

namespace Brarovo.CashServer.PaymentSystem.Jetton.OrderItems
{
    /// <summary>
    /// Проводит операцию карты по сервисной позиции, когда заказ оплачен, и отменяет её при сторно заказа.
    /// </summary>
    public abstract class JettonOrderItemProcessor<TData> : IServiceOrderItemProcessor<TData> where TData : JettonOrderItemData
    {
        protected abstract BraratroCardChequeTypes ChequeType { get; }

        protected abstract void Execute(string productId, Guid requestId, string cardExternalId, decimal amount, JettonCardTransaction transaction, JettonCheque cheque, IBaseOrder order);

        public void ProcessPaidItem(IServiceOrderItem item, TData data, IBaseOrder order, ICafeSession cafeSession)
        {
            // The sum is this item's cost, looked up in the order's fixed prices.
            var sum = ServiceFactory.Instance.PriceList.GetFixedOrderPrices(order)[item].Cost;
            // transaction.Id also serves as the request id for Execute and as the cheque's request
            // id, so the service operation, the transaction and the printed cheque share one
            // identifier.
            var transaction = new JettonCardTransaction(DateTime.Now, JettonPluginContext.PaymentSystem, CardTransactionType.Payment, cafeSession.Id, sum, data.Card);
            var cheque = new JettonCheque(transaction.Id, JettonConfig.Instance.ChequeAmount, JettonConfig.Instance.PrintErrors, ChequeType, cafeSession.CashRegister);
            Execute(item.Dish.Id.ToString(), transaction.Id, data.Card.ExternalId, sum, transaction, cheque, order);
            // Set only after Execute returns without throwing. ProcessStornedItem reads it, so a
            // storno needs a paid item whose Execute completed.
            data.Transaction = transaction;
        }

        public void ProcessStornedItem(IServiceOrderItem item, TData data, IBaseOrder order, ICafeSession cafeSession)
        {
            // The void cheque reuses the paid transaction's id and always has type Void, whichever
            // subclass handled the payment.
            var cheque = new JettonCheque(data.Transaction.Id, JettonConfig.Instance.ChequeAmount, JettonConfig.Instance.PrintErrors, BraratroCardChequeTypes.Void, cafeSession.CashRegister);
            JettonPluginContext.Service.VoidTransaction(data.Card.ExternalId, data.Transaction, cheque, order);
        }
    }

    public sealed class JettonActivationProcessor : JettonOrderItemProcessor<JettonActivationData>
    {
        /// <summary>
        /// Sets the type of the cheque printed when an activation item is paid.
        /// </summary>
        protected override BraratroCardChequeTypes ChequeType => BraratroCardChequeTypes.Activation;

        protected override void Execute(string productId, Guid requestId, string cardExternalId, decimal amount, JettonCardTransaction transaction, JettonCheque cheque, IBaseOrder order)
        {
            JettonPluginContext.Service.Activate(productId, requestId, cardExternalId, amount, transaction, cheque, order);
        }
    }

    public sealed class JettonReplenishmentProcessor : JettonOrderItemProcessor<JettonReplenishmentData>
    {
        protected override BraratroCardChequeTypes ChequeType => BraratroCardChequeTypes.Replenishment;

        protected override void Execute(string productId, Guid requestId, string cardExternalId, decimal amount, JettonCardTransaction transaction, JettonCheque cheque, IBaseOrder order)
        {
            JettonPluginContext.Service.Replenish(productId, requestId, cardExternalId, amount, transaction, cheque, order);
        }
    }
}
