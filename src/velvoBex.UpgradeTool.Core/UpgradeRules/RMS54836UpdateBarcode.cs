/*
 * Adds a structured barcode element to an order item's commodityMark when its markBarcode text
 * parses as a DataMatrix barcode. The text goes through BarcodeHelper.Parse. The result is
 * serialized to an XML string under the element name barcode, and that string is read back into an
 * XElement and appended to commodityMark. Items without commodityMark or markBarcode are skipped,
 * and so are barcodes of other kinds.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Brarovo.Framework.Common.Barcodes;
using Brarovo.Framework.Common.XmlSerialization;
using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;
using velvoBex.Net.UpgradeTool.Core.Common;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal sealed class RMS54836UpdateBarcode : IEntityUpdateRule
    {
        private const string CommodityMarkElement = "commodityMark";
        private const string MarkBarcodeElement = "markBarcode";
        private const string BarcodeElementName = "barcode";

        /// <summary>
        /// The reader skips comments, processing instructions and whitespace, so Root is the
        /// serialized barcode element alone. CheckCharacters is off in both settings, so characters
        /// outside XML's allowed range do not stop the round trip.
        /// </summary>
        private static readonly XmlReaderSettings ReaderSettings = new XmlReaderSettings
        {
            CheckCharacters = false,
            IgnoreComments = true,
            IgnoreProcessingInstructions = true,
            IgnoreWhitespace = true,
            CloseInput = true
        };

        /// <summary>
        /// OmitXmlDeclaration keeps the written string down to the bare element, with no XML
        /// declaration in front.
        /// </summary>
        private static readonly XmlWriterSettings WriterSettings = new XmlWriterSettings
        {
            Indent = false,
            CheckCharacters = false,
            OmitXmlDeclaration = true
        };

        public int Number => 69;

        public string Apply(XElement xml, string sourceType)
        {
            var items = xml.GetEntities("items").Where(orderItem => orderItem.Element(CommodityMarkElement) != null);

            foreach (var item in items)
            {
                var commodity = item.Element(CommodityMarkElement);
                var markBarcode = commodity.Element(MarkBarcodeElement)?.Value;
                // A commodityMark without markBarcode has nothing to parse and is skipped.
                if (markBarcode == null)
                {
                    continue;
                }

                var parsedBarcode = BarcodeHelper.Parse(markBarcode);

                if (parsedBarcode is BarcodeDataMatrix)
                {
                    var sb = new StringBuilder();
                    using (var xmlWriter = XmlWriter.Create(sb, WriterSettings))
                    {
                        Serializer.SerializeToDocument(parsedBarcode, xmlWriter, BarcodeElementName);
                    }

                    XElement updatedBarcode;
                    using (var xmlReader = XmlReader.Create(new StringReader(sb.ToString()), ReaderSettings))
                    {
                        // Writing to a string and parsing it back turns the serializer output into
                        // a standalone node that can be added to the existing tree.
                        updatedBarcode = XDocument.Load(xmlReader).Root;
                    }

                    // The barcode element is added next to markBarcode, which stays in place.
                    // Nothing checks for an existing barcode element, so a second run adds another
                    // one.
                    commodity.Add(updatedBarcode);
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
