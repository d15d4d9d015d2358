/*
 * Represents a card known only by its external number, which also serves as its ICardInfo track.
 */
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;

namespace Brarovo.CashServer.PaymentSystem.Jetton.Cards
{
    /// <summary>
    /// Карта Jetton, известная по внешнему номеру (треку).
    /// </summary>
    public sealed class JettonCard : ICardInfo
    {
        private JettonCard() { }

        public JettonCard(string externalId)
        {
            ExternalId = externalId;
        }

        public string ExternalId { get; private set; }

        /// <summary>
        /// Explicit implementation, so Track is visible only through ICardInfo. It returns the same
        /// string as ExternalId, and CardHelper.CardExternalId reads it.
        /// </summary>
        string ICardInfo.Track
        {
            get { return ExternalId; }
        }

        public override string ToString()
        {
            return CardUtils.MaskCardTrack(ExternalId);
        }
    }
}
