/*
 * Holds a card that the card service has authorized, exposed to the card infrastructure through
 * ICardInfo: its track, owner name, activity state and the list of service descriptions. All
 * values are set once in the constructor, and ToString masks the track.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Card.Presentation;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;

namespace Brarovo.CashServer.PaymentSystem.Jetton.Cards
{
    /// <summary>
    /// Карта braratroCard, авторизованная сервисом: владелец, состояние и доступные услуги.
    /// </summary>
    public sealed class BraratroCard : ICardInfo
    {
        public BraratroCard(string track, string owner, ActivityStatus state, IEnumerable<BraratroCardServiceDescr> operations, decimal? cardAccountSum)
        {
            Track = track;
            Owner = owner;
            State = state;
            // Copies the sequence into a new list, so later changes to the source do not reach the
            // card. A null operations makes ToList throw ArgumentNullException.
            Operations = operations.ToList();
        }

        public string Track { get; private set; }

        public string Owner { get; private set; }

        public ActivityStatus State { get; private set; }

        public List<BraratroCardServiceDescr> Operations { get; private set; }

        public override string ToString()
        {
            return CardUtils.MaskCardTrack(Track);
        }
    }
}
