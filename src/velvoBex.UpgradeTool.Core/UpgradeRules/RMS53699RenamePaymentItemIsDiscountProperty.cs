/*
 * Renames the isDiscount field to isProcessedAsDiscount on each entry of an order's payments list.
 * The source type is returned unchanged.
 */
using System.Xml.Linq;

using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;
using velvoBex.Net.UpgradeTool.Core.Common;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal sealed class RMS53699RenamePaymentItemIsDiscountProperty : IEntityUpdateRule
    {
        private static readonly string[] SourceTypeNames =
        {
            "Brarovo.CashServer.Data.Orders.CommonOrder",
            "Brarovo.CashServer.Data.Deliveries.DeliveryOrder"
        };

        public int Number => 60;

        /// <summary>
        /// The property hands out the same static array on every call.
        /// </summary>
        public string[] SourceTypes => SourceTypeNames;

        public string Apply(XElement xml, string sourceType)
        {
            foreach (var payment in xml.GetList("payments"))
            {
                payment.RenameElement("isDiscount", "isProcessedAsDiscount");
            }

            return sourceType;
        }
    }
}
