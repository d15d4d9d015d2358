/*
 * Flattens barcodes in documents. For each item, every entry of its containers list is checked for
 * a container child. Inside that container's barcodes list, any entry that wraps a barcode element
 * is replaced by that element's text. Entries without a container child, and barcodes already
 * stored as text, are left unchanged.
 */
using System.Xml.Linq;

using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;
using velvoBex.Net.UpgradeTool.Core.Common;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal sealed class RMS53814RemoveUzBarcodeInfoDocuments : IEntityUpdateRule
    {
        private const string ItemNameField = "items";
        private const string ContainersCollectionField = "containers";
        private const string ContainerNameField = "container";
        private const string BarcodesNameField = "barcodes";
        private const string BarcodeNameField = "barcode";

        public int Number => 61;

        public string Apply(XElement xml, string sourceType)
        {
            foreach (var item in xml.GetEntities(ItemNameField))
            {
                foreach (var containerEntry in item.GetList(ContainersCollectionField))
                {
                    var container = containerEntry.Element(ContainerNameField);

                    if (container != null)
                    {
                        foreach (var barcode in container.GetList(BarcodesNameField))
                        {
                            var barcodeInfo = barcode.Element(BarcodeNameField);

                            if (barcodeInfo != null)
                            {
                                // RemoveAll clears the wrapper's children and attributes first.
                                // barcodeInfo is then detached but still holds the text that is
                                // assigned on the next line.
                                barcode.RemoveAll();
                                barcode.Value = barcodeInfo.Value;
                            }
                        }
                    }
                }
            }

            return sourceType;
        }

        public string[] SourceTypes { get; } =
        {
            "Brarovo.CashServer.Data.Documents.Document",
        };
    }
}
