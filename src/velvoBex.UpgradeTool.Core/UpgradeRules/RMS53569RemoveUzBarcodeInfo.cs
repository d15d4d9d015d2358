/*
 * Flattens barcode data in order items. An item's barcodeInfo element is replaced by a plain
 * barcode element that holds the inner barcode text. In each fixed container's barcodes list, any
 * entry that wraps a barcode child is reduced to that child's text. Entries that are already flat
 * are left as they are.
 */
using System.Xml.Linq;

using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;
using velvoBex.Net.UpgradeTool.Core.Common;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal sealed class RMS53569RemoveUzBarcodeInfo : IEntityUpdateRule
    {
        private const string OrderItemNameField = "items";
        private const string BarcodeInfoNameField = "barcodeInfo";
        private const string FixedContainersNameField = "fixedContainers";
        private const string BarcodesNameField = "barcodes";
        private const string BarcodeNameField = "barcode";

        public int Number => 58;

        public string Apply(XElement xml, string sourceType)
        {
            foreach (var item in xml.GetEntities(OrderItemNameField))
            {
                var barcodeInfo = item.Element(BarcodeInfoNameField);
                if (barcodeInfo != null)
                {
                    // The barcode child is not checked for null, so a barcodeInfo without a
                    // barcode child makes .Value throw a NullReferenceException here.
                    var barcode = barcodeInfo.Element(BarcodeNameField).Value;
                    barcodeInfo.Remove();
                    // The new barcode element is appended at the end of the item, not at the
                    // position barcodeInfo had.
                    item.Add(new XElement(BarcodeNameField, barcode));
                }

                foreach (var fixedContainer in item.GetList(FixedContainersNameField))
                {
                    foreach (var fixedBarcode in fixedContainer.GetList(BarcodesNameField))
                    {
                        var fixedBarcodeInfo = fixedBarcode.Element(BarcodeNameField);

                        if (fixedBarcodeInfo != null)
                        {
                            // RemoveAll detaches the wrapped barcode child first. The detached
                            // element keeps its content, so its Value can still be read on the
                            // next line.
                            fixedBarcode.RemoveAll();
                            fixedBarcode.Value = fixedBarcodeInfo.Value;
                        }
                    }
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
