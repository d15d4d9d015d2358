/*
 * Adds a paymentSplitMode element with the value WholeOrder to an order that lacks one, so running
 * the rule a second time changes nothing.
 */
using System.Xml.Linq;
using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal class RMS52614AddPaymentSplitModeToOrder : IEntityUpdateRule
    {
        public int Number => 56;
        public string Apply(XElement xml, string sourceType)
        {
            var paymentSplitModeElement = xml.Element("paymentSplitMode");
            // An existing paymentSplitMode is kept whatever its value is, and the source type
            // comes back unchanged.
            if (paymentSplitModeElement != null)
                return sourceType;

	    paymentSplitModeElement = new XElement("paymentSplitMode") {Value = "WholeOrder"};
            xml.Add(paymentSplitModeElement);
            return sourceType;
        }

        public string[] SourceTypes { get; } =
        {
            "Brarovo.CashServer.Data.Orders.CommonOrder",
            "Brarovo.CashServer.Data.Deliveries.DeliveryOrder"
        };
    }
}
