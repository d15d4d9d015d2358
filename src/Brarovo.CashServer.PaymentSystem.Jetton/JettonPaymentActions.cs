/*
 * Payment action that listens for card swipes and, for each card of the plugin's type, offers a
 * bonus payment item. It links the card's operations to the bonus service ids in JettonConfig and
 * raises OnBonusItemAdded.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using Brarovo.CashServer.PaymentSystem.Jetton.Cards;
using Brarovo.CashServer.Services;
using Brarovo.CashServer.Services.Data;
using Brarovo.CashServer.Services.EntityBuilders.Orders;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.CardProcessor;

namespace Brarovo.CashServer.PaymentSystem.Jetton
{
    public sealed class JettonPaymentActions : BasePaymentAction
    {
        private static readonly ILog Log = LogFactory.Instance.GetLogger<JettonPaymentActions>();

        public override void SubscribeToCardSlide(IBaseOrderBuilder orderBuilder)
        {
            // The handler is registered under the "braratroCard" key. UnSubscribeToCardSlide
            // removes it by the same delegate instance, so both calls must run on the same object.
            Brarovo.Front.Controllers.CardProcessor.Instance.AddCardRolledHandler(OnCardRolled, "braratroCard");
        }

        public override void UnSubscribeToCardSlide()
        {
            Brarovo.Front.Controllers.CardProcessor.Instance.RemoveCardRolledHandler(OnCardRolled);
        }

        /// <summary>
        /// Uses an exact match on BonusPaymentServiceId and yields null when the list is null, no
        /// service matches, or that service has no MaxLimit.
        /// </summary>
        private static decimal? GetMaxLimitForBonusPaymentService(IEnumerable<BraratroCardServiceDescr> services) =>
            services?.FirstOrDefault(serviceDescr => serviceDescr.ServiceId == JettonConfig.Instance.BonusPaymentServiceId)?.MaxLimit;

        private void OnCardRolled(object sender, CardRolledEventArgs e)
        {
            // Swipes of any other card type are ignored silently.
            if (!(e.CardInfo is BraratroCard braratroCard))
            {
                return;
            }

            InitBonusPaymentAction(braratroCard);
        }

        private void InitBonusPaymentAction(BraratroCard card)
        {
            // Uses a prefix match, unlike the exact match above. With the default "bonus", both
            // "bonus" and "bonus_x" match and the first one wins, while "pay_bonus" does not.
            var bonusService = card.Operations.FirstOrDefault(serviceDescr => serviceDescr.ServiceId.StartsWith(JettonConfig.Instance.BonusServiceId));

            if (bonusService == null)
            {
                Log.Warn("braratroCard card operation not found: " + JettonConfig.Instance.BonusServiceId);
                return;
            }

            // The item takes the bonus service's id and name, while its limit comes from the
            // separate bonus-payment service, which may be null.
            var bonusItem = new BraratroCardBonus(
                bonusService.ServiceId,
                bonusService.ServiceName,
                card,
                GetMaxLimitForBonusPaymentService(card.Operations));

            // One bonus item is raised per matching swipe, so swiping the same card twice raises
            // two items.
            OnBonusItemAdded(this, new EventArgs<BaseBonusItem>(bonusItem));
        }
    }
}
