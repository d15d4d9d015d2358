/*
 * Renames movedDeliveryId to movedToDeliveryId inside the delivery element of delivery orders.
 * Orders without a delivery element are returned unchanged.
 */
using System.Xml.Linq;
using velvoBex.Net.UpgradeTool.Core.Common;
using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal sealed class RMS54796RenameDeliveryOrderMovedDeliveryIdToMovedToDeliveryId : IEntityUpdateRule
    {
        public int Number => 66;

        public string Apply(XElement xml, string sourceType)
        {
            var delivery = xml.Element("delivery");
            if (delivery != null)
            {
                delivery.RenameElement("movedDeliveryId", "movedToDeliveryId");
            }
            // The source type is passed back as is, so the entity keeps its type.
            return sourceType;
        }

        public string[] SourceTypes { get; } =
        {
            "Brarovo.CashServer.Data.Deliveries.DeliveryOrder"
        };
    }
}
