/*
 * A bonus offered for one card service and applied to an order through the plugin's service. The
 * constructor fixes the service id, card and limit and draws a fresh RequestId from GuidGenerator.
 * Apply sends that id with the bonus and Cancel sends the same id back, so both calls on one
 * instance refer to one operation.
 */
using System;
using Brarovo.CashServer.PaymentSystem.Jetton.Cheques;
using Brarovo.CashServer.Services.Data.Orders;
using Brarovo.Framework.Common;

namespace Brarovo.CashServer.PaymentSystem.Jetton.Cards
{
    /// <summary>
    /// Бонус по карте braratroCard, предложенный при прокатке карты.
    /// </summary>
    public sealed class BraratroCardBonus : BaseBonusItem
    {
        private BraratroCardBonus() { }

        public BraratroCardBonus(string serviceId, string serviceName, BraratroCard card, decimal? maxLimit)
        {
            ServiceId = serviceId;
            Card = card;
            MaxLimit = maxLimit;
            RequestId = GuidGenerator.Next();
        }

        public string ServiceId { get; private set; }

        public BraratroCard Card { get; private set; }

        /// <summary>Лимит услуги оплаты бонусами, null - без ограничения.</summary>
        public decimal? MaxLimit { get; private set; }

        public Guid RequestId { get; private set; }

        public override void Apply(IBaseOrder order, decimal sum)
        {
            // Caps the sum at the limit: a sum of 500 with MaxLimit 300 applies 300, and with
            // MaxLimit null it applies the full 500.
            var amount = MaxLimit.HasValue ? Math.Min(sum, MaxLimit.Value) : sum;
            // No cash register is passed, so JettonCheque falls back to the default register when
            // it prints.
            var cheque = new JettonCheque(RequestId, JettonConfig.Instance.ChequeAmount, JettonConfig.Instance.PrintErrors, BraratroCardChequeTypes.Bonus);
            JettonPluginContext.Service.Bonus(ServiceId, RequestId, Card.Track, amount, cheque, order);
        }

        public override void Cancel()
        {
            JettonPluginContext.Service.BonusCancel(Card.Track, RequestId);
        }
    }
}
