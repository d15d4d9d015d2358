/*
 * Replaces the plain coupon value inside an order's braratroCard51Info with a structure: the old
 * value goes into number, and applied is set to false. Orders without the card info, or without a
 * coupon, stay unchanged.
 */
using System.Xml.Linq;

using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;
using velvoBex.Net.UpgradeTool.Core.Common;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal sealed class RMS53920AddCouponInfoToCardOrderInfo : IEntityUpdateRule
    {
        private const string cardField = "braratroCard51Info";
        private const string couponField = "coupon";
        private const string numberField = "number";
        private const string appliedField = "applied";

        public int Number => 64;

        public string Apply(XElement xml, string sourceType)
        {
            var element = xml.Element(cardField);
            if (element != null)
            {
                var couponelem = element.Element(couponField);
                if (couponelem != null)
                {
                    var number = couponelem.Value;
                    // The old coupon is removed and a new element is built rather than edited in
                    // place. AddFirst then puts it at the front of the card info, so a coupon that
                    // used to be the last child ends up as the first.
                    couponelem.Remove();

                    couponelem = new XElement(couponField,
                        new XElement(numberField, number),
                        new XElement(appliedField, false)
                    );

                    element.AddFirst(couponelem);
                }
            }
            
            return sourceType;
        }

        public string[] SourceTypes { get; } =
        {
            "Brarovo.CashServer.Data.Orders.CommonOrder",
            "Brarovo.CashServer.Data.Deliveries.DeliveryOrder"
        };
    }
}
