/*
 * Replaces an order's single fiscalChequeNumber element with a fiscalChequeNumbers list that holds
 * that one value. Orders without the old element are returned untouched, which also makes a second
 * run do nothing.
 */
using System.Xml.Linq;

using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;
using velvoBex.Net.UpgradeTool.Core.Common;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal sealed class RMS54171ReplaceOrderFiscalChequeNumberByFiscalChequeNumbers : IEntityUpdateRule
    {
        private const string FiscalChequeNumberElementName = "fiscalChequeNumber";
        private const string FiscalChequeNumbersElementName = "fiscalChequeNumbers";

        public int Number => 63;

        public string Apply(XElement xml, string sourceType)
        {
            var fiscalChequeNumberElement = xml.Element(FiscalChequeNumberElementName);
            if (fiscalChequeNumberElement == null)
            {
                return sourceType;
            }
            
            var fiscalChequeNumbersElement = new XElement(FiscalChequeNumbersElementName);
            // The old element's text is copied into the new list before the old element leaves the
            // tree.
            fiscalChequeNumbersElement.AddListElement(fiscalChequeNumberElement.Value);
            
            // ReplaceWith puts the new list at the exact position the old element had among its
            // siblings.
            fiscalChequeNumberElement.ReplaceWith(fiscalChequeNumbersElement);

            return sourceType;
        }

        public string[] SourceTypes { get; } =
        {
            "Brarovo.CashServer.Data.Orders.CommonOrder",
            "Brarovo.CashServer.Data.Deliveries.DeliveryOrder"
        };
    }
}
