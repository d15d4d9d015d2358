/*
 * Turns each discount's applicableEntryIds list into key/value pairs: every id becomes a k element
 * followed by a v element that holds the discount's userSum. Discounts are collected from
 * discounts/items and from the discount child of each fixedAppliedDiscounts entry. Discounts
 * without applicableEntryIds are skipped by the Where filter.
 */
using System.Linq;
using System.Xml.Linq;

using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;
using velvoBex.Net.UpgradeTool.Core.Common;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal sealed class RMS53571ConvertDiscountItemApplicableEntryIds : IEntityUpdateRule
    {
        private static readonly string[] SourceTypeNames =
        {
            "Brarovo.CashServer.Data.Orders.CommonOrder",
            "Brarovo.CashServer.Data.Deliveries.DeliveryOrder"
        };

        public int Number => 59;

        public string[] SourceTypes => SourceTypeNames;

        public string Apply(XElement xml, string sourceType)
        {
            var discounts = xml.Element("discounts");
            if (discounts != null)
            {
                foreach (var discountEntry in discounts.GetList("items")
                    .Concat(discounts.GetList("fixedAppliedDiscounts").Select(x => x.Element("discount")))
                    .Select(x => (Discount: x, ApplicableIds: x.Element("applicableEntryIds")))
                    .Where(x => x.ApplicableIds != null))
                {
                    // list is the applicableEntryIds element itself. Its old id children are
                    // swapped for the new pairs in a single ReplaceAll at the end.
                    var (discount, list) = discountEntry;
                    // A missing userSum yields "0". For example, ids a and b with no userSum
                    // become k=a, v=0, k=b, v=0.
                    var userSum = discount.Element("userSum")?.Value ?? "0";

                    var keyValueElements = new System.Collections.Generic.List<XElement>();
                    foreach (var id in discount.GetList("applicableEntryIds").Select(x => x.Value).ToList())
                    {
                        keyValueElements.Add(new XElement("k", id));
                        keyValueElements.Add(new XElement("v", userSum));
                    }

                    list.ReplaceAll(keyValueElements);
                }
            }

            return sourceType;
        }
    }
}
