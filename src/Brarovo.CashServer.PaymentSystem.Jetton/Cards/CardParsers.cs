using System.Linq;
using System.Text.RegularExpressions;
using Brarovo.Framework.Common.CardProcessor;

namespace Brarovo.CashServer.PaymentSystem.Jetton.Cards
{
    /// <summary>
    /// Разбор трека карты плагином: трек подходит, если он соответствует одной из масок JettonConfig.CardMasks (пустой список - любой трек).
    /// </summary>
    public abstract class JettonCardParserBase : ICardParser
    {
        public abstract string CardType { get; }

        /// <summary>
        /// Null or empty tracks are rejected. Regex.IsMatch is unanchored, so a mask matches
        /// anywhere in the track unless it uses ^ or $.
        /// </summary>
        public ICardInfo Parse(string track)
        {
            if (string.IsNullOrEmpty(track))
                return null;
            var masks = JettonConfig.Instance.CardMasks;
            if (masks.Count != 0 && !masks.Any(mask => Regex.IsMatch(track, mask)))
                return null;
            return CreateCard(track);
        }

        protected abstract ICardInfo CreateCard(string track);
    }

    /// <summary>Карта Jetton для оплаты и операций меню.</summary>
    public sealed class JettonCardParser : JettonCardParserBase
    {
        public override string CardType => "jetton";

        protected override ICardInfo CreateCard(string track) => new JettonCard(track);
    }

    /// <summary>Карта гостя для авторизации.</summary>
    public sealed class BraratroCardGuestAuthParser : JettonCardParserBase
    {
        public override string CardType => "auth";

        /// <summary>
        /// Builds the same JettonCard as JettonCardParser. Only CardType differs.
        /// </summary>
        protected override ICardInfo CreateCard(string track) => new JettonCard(track);
    }

    /// <summary>Карта, авторизованная сервисом braratroCard (для бонусов); null, если сервис её не знает.</summary>
    public sealed class BraratroCardAuthorizedParser : JettonCardParserBase
    {
        public override string CardType => "braratroCard";

        protected override ICardInfo CreateCard(string track)
        {
            string error;
            // The error text is dropped. A null card means this parser does not accept the track.
            return JettonPluginContext.Service.AuthorizeCard(track, out error);
        }
    }
}
