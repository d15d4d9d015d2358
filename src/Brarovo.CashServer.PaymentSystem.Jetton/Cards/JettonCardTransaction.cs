/*
 * Records a card operation made at the till. The base CardTransaction receives the type and sum,
 * and the card is kept. Once the service answers, SetCompleted stores the completion time and the
 * service's operation id; until then Completed and JeTransactionId stay null.
 */
using System;

namespace Brarovo.CashServer.PaymentSystem.Jetton.Cards
{
    /// <summary>
    /// Транзакция по карте Jetton на кассе и номер операции сервиса braratroCard.
    /// </summary>
    public sealed class JettonCardTransaction : CardTransaction
    {
        public JettonCardTransaction() { }

        public JettonCardTransaction(DateTime created, PaymentSystem paymentSystem, CardTransactionType type, Guid sessionId, decimal sum, JettonCard card)
            : base(type, sum)
        {
            Card = card;
        }

        public JettonCard Card { get; private set; }

        public string JeTransactionId { get; private set; }

        public DateTime? Completed { get; private set; }

        /// <summary>
        /// Both values are always set together. While they are still null, ToString prints them as
        /// empty.
        /// </summary>
        public void SetCompleted(DateTime completed, string jeTransactionId)
        {
            Completed = completed;
            JeTransactionId = jeTransactionId;
        }

        public override string ToString()
        {
            return string.Format("{{JettonCardTransaction: Id={0}, Type={1}, Sum={2}, Card={3}, JeTransactionId={4}, Completed={5}}}", Id, Type, Sum, Card, JeTransactionId, Completed);
        }
    }
}
