/*
 * Converts an order's scalar groupOrderId and sourceOrderId into groupOrderInfo and
 * sourceOrderInfo structures. Each structure carries the id as orderId and -1 as orderNum. The
 * isCopyOfStorned element is dropped as well. Each conversion runs only when its old element
 * exists, and each new structure is inserted right after the element it replaces, so sibling order
 * is kept.
 */
using System.Xml.Linq;
using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;
using velvoBex.Net.UpgradeTool.Core.Common;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal class RMS54629ConvertGroupOrderIdAndSourceOrderId : IEntityUpdateRule
    {
        private const string IsCopyOfStornedStr = "isCopyOfStorned";

        private const string GroupOrderIdStr = "groupOrderId";
        private const string GroupOrderInfoStr = "groupOrderInfo";
        private const string SourceOrderIdStr = "sourceOrderId";
        private const string SourceOrderInfoStr = "sourceOrderInfo";

        private const string OrderIdStr = "orderId";
        private const string OrderNumStr = "orderNum";

        public int Number => 65;

        public string Apply(XElement xml, string sourceType)
        {
            var groupOrderIdNode = xml.Element(GroupOrderIdStr);
            if (groupOrderIdNode != null)
            {
                var groupOrderId = groupOrderIdNode.Value;
                groupOrderIdNode.AddAfterSelf(new XElement(GroupOrderInfoStr,
                    new XElement(OrderIdStr, groupOrderId),
                    new XElement(OrderNumStr, -1)));
                // The old node is removed only after AddAfterSelf, because it serves as the anchor
                // that places the new structure.
                groupOrderIdNode.Remove();
            }

            var sourceOrderIdNode = xml.Element(SourceOrderIdStr);
            if (sourceOrderIdNode != null)
            {
                var sourceOrderId = sourceOrderIdNode.Value;
                sourceOrderIdNode.AddAfterSelf(new XElement(SourceOrderInfoStr,
                    new XElement(OrderIdStr, sourceOrderId),
                    new XElement(OrderNumStr, -1)));
                sourceOrderIdNode.Remove();
            }

            // isCopyOfStorned is removed whether or not either id was present.
            xml.Element(IsCopyOfStornedStr)?.Remove();

            return sourceType;
        }

        public string[] SourceTypes { get; } =
        {
            "Brarovo.CashServer.Data.Orders.CommonOrder",
            "Brarovo.CashServer.Data.Deliveries.DeliveryOrder"
        };
    }
}
