/*
 * Plugs the "jetton" payment system into the cash server's external non-cash payment types,
 * reporting card transactions and creating payment items. It reports no additional data, and it
 * refuses returns made without an order.
 */
using System;
using Brarovo.CashServer.PaymentSystem.Jetton.OrderItems;
using Brarovo.CashServer.Services;
using Brarovo.CashServer.Services.Data;
using Brarovo.CashServer.Services.Data.Payment;
using Brarovo.Data;
using Brarovo.Front.Localization.Resources;
using Brarovo.Framework.Data;

namespace Brarovo.CashServer.PaymentSystem.Jetton
{
    sealed class JettonPaymentType : IExternalNonCashPaymentType
    {
        public TransactionType TransactionType => TransactionType.CARD;
        public IPaymentItem CreatePaymentItem(
            Guid id,
            INonCashPaymentType basePaymentType)
        {
            // Delegates to the three-argument overload with no additional data, so both overloads
            // produce the same item.
            return CreatePaymentItem(id, basePaymentType, null);
        }
        public IPaymentItem CreatePaymentItem(
            Guid id,
            INonCashPaymentType basePaymentType,
            IExternalPaymentItemAdditionalData additionalData)
        {
            // The additional data argument is not passed on: every item is built from the id and
            // base type with a starting value of 0.
            return new JettonPaymentItem(id, basePaymentType, 0);
        }
        public IExternalPaymentItemAdditionalData GetAdditionalData(IPaymentItem paymentItem) => null;
        public bool CanProcessReturnWithoutOrder() => false;
        public void ProcessReturnWithoutOrder(
            INonCashPaymentType basePaymentType,
            decimal sum,
            ICashRegister cashRegister,
            IUser cashier,
            Action<string> changeProgressBarMessage)
        {
            throw new NotSupportedException();
        }
    }
}
