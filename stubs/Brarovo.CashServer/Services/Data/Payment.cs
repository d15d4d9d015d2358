// Stand-in for Brarovo.CashServer.Services.Data.Payment: the contract of a plugin's (external) non-cash payment type.
using System;
using Brarovo.CashServer.PaymentSystem;
using Brarovo.Data;

namespace Brarovo.CashServer.Services.Data.Payment
{
    public interface IExternalPaymentItemAdditionalData
    {
    }

    public interface IExternalNonCashPaymentType
    {
        TransactionType TransactionType { get; }

        IPaymentItem CreatePaymentItem(Guid id, INonCashPaymentType basePaymentType);

        IPaymentItem CreatePaymentItem(Guid id, INonCashPaymentType basePaymentType, IExternalPaymentItemAdditionalData additionalData);

        IExternalPaymentItemAdditionalData GetAdditionalData(IPaymentItem paymentItem);

        bool CanProcessReturnWithoutOrder();

        void ProcessReturnWithoutOrder(INonCashPaymentType basePaymentType, decimal sum, ICashRegister cashRegister, IUser cashier, Action<string> changeProgressBarMessage);
    }
}
