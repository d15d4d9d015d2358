/*
 * Fills in a cashier element on an order's stornoEvent, using the user found inside
 * stornoEvent/auth. The rule returns early when there is no storno event, when a cashier is
 * already present, or when there is no auth user. So it never overwrites existing data, and
 * running it again adds nothing.
 */
using System.Xml.Linq;

using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;
using velvoBex.Net.UpgradeTool.Core.Common;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal class RMS55786StornoEventCashier : IEntityUpdateRule
    {
        private const string StornoEventElementName = "stornoEvent";
        private const string AuthElementName = "auth";
        private const string AuthUserElementName = "user";
        private const string CashierElementName = "cashier";

        public int Number => 70;

        public string Apply(XElement xml, string sourceType)
        {
            var stornoEventXml = xml.Element(StornoEventElementName);
            if (stornoEventXml == null)
            {
                return sourceType;
            }

            var cashierXml = stornoEventXml.Element(CashierElementName);
            if (cashierXml != null) 
            {
                return sourceType;
            }

            var authUserXml = stornoEventXml.Element(AuthElementName)?.Element(AuthUserElementName);
            if (authUserXml == null)
            {
                return sourceType;
            }

            // Value returns the user element's text, so if user has child elements, their text is
            // joined into one string.
            cashierXml = new XElement(CashierElementName, authUserXml.Value);
            stornoEventXml.Add(cashierXml);
            return sourceType;
        }

        public string[] SourceTypes { get; } =
        {
            "Brarovo.CashServer.Data.Orders.CommonOrder",
            "Brarovo.CashServer.Data.Deliveries.DeliveryOrder"
        };
    }
}
