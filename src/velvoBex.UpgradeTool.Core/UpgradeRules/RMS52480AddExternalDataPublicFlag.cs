/*
 * Rewrites each entry of the order's externalData dictionary so that its plain text value becomes
 * a nested data element next to an isPublic flag set to false. The source type is returned
 * unchanged.
 */
using System.Xml.Linq;
using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;
using velvoBex.Net.UpgradeTool.Core.Common;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal class RMS52480AddExternalDataPublicFlag : IEntityUpdateRule
    {
        public int Number => 54;

        public string Apply(XElement xml, string sourceType)
        {
            var dataExt = xml.GetDictionary("externalData");

            foreach (var pair in dataExt)
            {
                var elementValue = pair.Value;
                // The text is read before RemoveAll. RemoveAll clears both the children and the
                // text of the entry, so reading it afterwards would lose the value.
                string itemData = pair.Value.Value;
                elementValue.RemoveAll();
                elementValue.SetElementValue("data", itemData);
                elementValue.SetElementValue("isPublic", false);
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
