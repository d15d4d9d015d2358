using Brarovo.CashServer.PaymentSystem.Jetton.Cards;

namespace Brarovo.CashServer.PaymentSystem.Jetton.OrderItems
{
    /// <summary>
    /// Данные сервисной позиции заказа по карте Jetton: карта и транзакция, проведенная после оплаты заказа.
    /// </summary>
    public class JettonOrderItemData : IServiceOrderItemData
    {
        protected JettonOrderItemData() { }

        protected JettonOrderItemData(JettonCard card)
        {
            Card = card;
        }

        public JettonCard Card { get; private set; }

        /// <summary>
        /// Null until ProcessPaidItem finishes the card operation.
        /// </summary>
        public JettonCardTransaction Transaction { get; set; }
    }

    /// <summary>Активация карты.</summary>
    public sealed class JettonActivationData : JettonOrderItemData
    {
        private JettonActivationData() { }

        public JettonActivationData(JettonCard card) : base(card) { }
    }

    /// <summary>Пополнение карты.</summary>
    public sealed class JettonReplenishmentData : JettonOrderItemData
    {
        private JettonReplenishmentData() { }

        public JettonReplenishmentData(JettonCard card) : base(card) { }
    }
}
