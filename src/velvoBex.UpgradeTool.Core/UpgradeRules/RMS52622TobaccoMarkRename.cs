/*
 * Converts each order item's tobaccoMark field into a commodityMark structure. The element is
 * renamed, its barcode text moves into a markBarcode child, and a cls attribute naming the mark
 * info type is set. The Where filter skips items that have no tobaccoMark.
 */
using System.Linq;
using System.Xml.Linq;
using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;
using velvoBex.Net.UpgradeTool.Core.Common;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal sealed class RMS52622TobaccoMarkRename : IEntityUpdateRule
    {
        private const string TobaccoMarkFieldOldName = "tobaccoMark";
        private const string TobaccoMarkFieldNewName = "commodityMark";
        /// <summary>
        /// The value has the "Type, Assembly" form: the full type name followed by the assembly
        /// that holds it.
        /// </summary>
        private const string ClassAttributeValue = "Brarovo.CashServer.Services.Data.CommodityMarkInfo, Brarovo.CashServer.Services";

        public int Number => 55;

        public string Apply(XElement xml, string sourceType)
        {
            foreach (var orderItem in xml.GetEntities("items").Where(item => item.Element(TobaccoMarkFieldOldName) != null))
            {
                var markElement = orderItem.Element(TobaccoMarkFieldOldName);
                // The barcode text is captured first because ReplaceAll below drops the element's
                // old text content along with any children.
                var barcode = markElement.Value;
                orderItem.RenameElement(TobaccoMarkFieldOldName, TobaccoMarkFieldNewName);
                markElement.ReplaceAll(new XElement("markBarcode", barcode));
                markElement.SetAttributeValue("cls", ClassAttributeValue);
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
