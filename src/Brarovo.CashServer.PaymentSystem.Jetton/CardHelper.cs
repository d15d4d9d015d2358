using Brarovo.Framework.Common.CardProcessor;

namespace Brarovo.CashServer.PaymentSystem.Jetton
{
    public static class CardHelper
    {
        /// <summary>
        /// Внешний номер карты для сервиса braratroCard: у всех карт плагина (JettonCard, BraratroCard) и у карт хоста это трек.
        /// </summary>
        public static string CardExternalId(ICardInfo card)
        {
            // The track goes through unchanged, and a null track stays null.
            return card.Track;
        }
    }
}
