/*
 * Runs EntityUpgrader over sample XML entities from samples/in beside the test binary and compares
 * chosen elements with expected fragments. Upgrade takes a type name and the root element and
 * changes the element in place. It returns the type name unchanged for a kept entity, and null for
 * the deleted driver-1 sample. Expected fragments are parsed with the same lenient reader as the
 * samples before XNode.DeepEquals compares them. The last test runs Program.Main on the whole
 * sample folder and checks which files it writes and that a mark's text survives.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;
using Xunit;

namespace velvoBex.Net.UpgradeTool.Core.Tests
{
    public class EntityUpgraderTests
    {
        private const string Order = "Brarovo.CashServer.Data.Orders.CommonOrder";
        private const string DriverParameters = "Brarovo.CashServer.Services.Data.CashRegisterDriverParameters";
        /// <summary>
        /// Gs1Mark holds raw group separator characters; Gs1MarkXml is the same text with each one
        /// written as a character reference, as it appears in expected XML.
        /// </summary>
        private const string Gs1Mark = "010460043993125621JgXJ5.T\u001d8005112000\u001d930001\u001d923zbrLA==";
        private const string Gs1MarkXml = "010460043993125621JgXJ5.T&#x1D;8005112000&#x1D;930001&#x1D;923zbrLA==";

        private static readonly string Samples = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples", "in");

        /// <summary>
        /// CheckCharacters false lets the reader accept raw control characters and references to
        /// them. IgnoreWhitespace keeps indentation out of the nodes that DeepEquals compares.
        /// </summary>
        private static readonly XmlReaderSettings ReaderSettings = new XmlReaderSettings { CheckCharacters = false, IgnoreWhitespace = true };

        // The stored XML may hold marks with the GS1 group separator, which plain XML parsing refuses.
        private static XElement Load(TextReader text)
        {
            // XDocument.Load reads the whole input before the reader is disposed, so the returned
            // root stays usable.
            using (var reader = XmlReader.Create(text, ReaderSettings))
                return XDocument.Load(reader).Root;
        }

        private static XElement Load(string type, string file) => Load(File.OpenText(Path.Combine(Samples, type, file)));

        /// <summary>
        /// The rule number only labels the failure message. Each case runs every rule, so the
        /// expected fragment is the state after the full upgrade, not after that rule alone.
        /// </summary>
        [Theory]
        [InlineData(54, Order, "order-101.xml", "externalData", "<externalData><k>deliveryNote</k><v><data>ring twice</data><isPublic>false</isPublic></v></externalData>")]
        [InlineData(55, Order, "order-101.xml", "items/i[2]/commodityMark/markBarcode", "<markBarcode>04600439931256JgXJ5.T112000a9</markBarcode>")]
        [InlineData(56, Order, "order-101.xml", "paymentSplitMode", "<paymentSplitMode>WholeOrder</paymentSplitMode>")]
        [InlineData(56, "Brarovo.CashServer.Data.Deliveries.DeliveryOrder", "delivery-7.xml", "paymentSplitMode", "<paymentSplitMode>ByItems</paymentSplitMode>")]
        [InlineData(57, Order, "order-101.xml", "vatInvoiceParameters", "<vatInvoiceParameters><buyerName>OOO Romashka</buyerName><documentTime>2026-12-01T12:45:10.250+03:00</documentTime></vatInvoiceParameters>")]
        [InlineData(58, Order, "order-101.xml", "items/i[3]", "<i><id>item-3</id><product>Mineral water</product><fixedContainers><i><barcodes><i>4607001779999</i></barcodes></i></fixedContainers><barcode>4607001771234</barcode></i>")]
        [InlineData(59, Order, "order-101.xml", "discounts/items/i/applicableEntryIds", "<applicableEntryIds><k>item-1</k><v>15.50</v><k>item-3</k><v>15.50</v></applicableEntryIds>")]
        [InlineData(59, Order, "order-101.xml", "discounts/fixedAppliedDiscounts/i/discount/applicableEntryIds", "<applicableEntryIds><k>item-2</k><v>0</v></applicableEntryIds>")]
        [InlineData(60, Order, "order-101.xml", "payments", "<payments><i><type>Cash</type><sum>250.00</sum><isProcessedAsDiscount>false</isProcessedAsDiscount></i></payments>")]
        [InlineData(61, "Brarovo.CashServer.Data.Documents.Document", "document-3.xml", "items/v/containers/i/container/barcodes", "<barcodes><i>4607001779999</i></barcodes>")]
        [InlineData(63, Order, "order-101.xml", "*[5]", "<fiscalChequeNumbers><i>1042</i></fiscalChequeNumbers>")]
        [InlineData(64, Order, "order-101.xml", "braratroCard51Info", "<braratroCard51Info><coupon><number>CPN-2026</number><applied>false</applied></coupon><cardNumber>5100000042</cardNumber></braratroCard51Info>")]
        [InlineData(65, Order, "order-101.xml", "*[6]", "<groupOrderInfo><orderId>5d0e7a52-0100-4c2e-9a61-000000000100</orderId><orderNum>-1</orderNum></groupOrderInfo>")]
        [InlineData(65, Order, "order-101.xml", "*[7]", "<sourceOrderInfo><orderId>5d0e7a52-0099-4c2e-9a61-000000000099</orderId><orderNum>-1</orderNum></sourceOrderInfo>")]
        [InlineData(66, "Brarovo.CashServer.Data.Deliveries.DeliveryOrder", "delivery-7.xml", "delivery", "<delivery><number>7</number><movedToDeliveryId>5d0e7a52-0008-4c2e-9a61-000000000008</movedToDeliveryId></delivery>")]
        [InlineData(67, "Brarovo.CashServer.Data.Entities.CashServerEntities.Device.CashRegisterSettings", "register-1.xml", ".", "<cashRegisterSettings><id>5d0e7a52-0201-4c2e-9a61-000000000201</id><description>Fiscal register, hall</description><factoryCode /></cashRegisterSettings>")]
        [InlineData(69, Order, "order-101.xml", "items/i[1]/commodityMark/barcode", "<barcode cls=\"Brarovo.Framework.Common.Barcodes.BarcodeDataMatrix, Brarovo.Framework\"><gtin>04600439931256</gtin><serialNumber>JgXJ5.T</serialNumber><text>" + Gs1MarkXml + "</text></barcode>")]
        [InlineData(70, Order, "order-101.xml", "stornoEvent/cashier", "<cashier>cashier-7</cashier>")]
        public void UpdateRuleChangesTheSampleEntity(int rule, string type, string file, string path, string expected)
        {
            var xml = Load(type, file);

            // A kept entity comes back with its type name unchanged.
            Assert.Equal(type, new EntityUpgrader().Upgrade(type, xml));

            // Paths are relative to the root: "*[5]" picks the fifth child element, and "." picks
            // the root itself.
            var actual = xml.XPathSelectElement(path);
            // DeepEquals compares names, attributes, text and child order exactly.
            Assert.True(XNode.DeepEquals(Load(new StringReader(expected)), actual), $"rule {rule}: {path}");
        }

        [Fact]
        public void RulesRunInAscendingNumber()
        {
            // 55 (RMS52622) must turn tobaccoMark into commodityMark before 69 (RMS54836) parses it.
            var xml = Load(Order, "order-101.xml");

            new EntityUpgrader().Upgrade(Order, xml);

            var mark = xml.XPathSelectElement("items/i[2]/commodityMark");
            Assert.Equal(new[] { "markBarcode", "barcode" }, mark.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("JgXJ5.T", mark.Element("barcode").Element("serialNumber").Value);
        }

        [Fact]
        public void PlainBarcodeMarkGetsNoDataMatrix()
        {
            // A mark of plain digits must end up only as markBarcode under commodityMark, with no
            // parsed barcode element.
            var xml = XElement.Parse("<order><items><i><tobaccoMark>4607001771234</tobaccoMark></i></items></order>");

            new EntityUpgrader().Upgrade(Order, xml);

            Assert.Equal(new[] { "markBarcode" }, xml.XPathSelectElement("items/i/commodityMark").Elements().Select(e => e.Name.LocalName));
        }

        [Theory]
        [InlineData("driver-1.xml", null)]
        [InlineData("driver-2.xml", DriverParameters)]
        public void DeleteRuleDropsDriverParametersWithPrepayFlag(string file, string expectedType)
        {
            var xml = Load(DriverParameters, file);
            // A deep copy taken before the upgrade. Both cases must leave the element unchanged,
            // the deleted one included, so deletion shows only through the null return.
            var before = new XElement(xml);

            Assert.Equal(expectedType, new EntityUpgrader().Upgrade(DriverParameters, xml));
            Assert.True(XNode.DeepEquals(before, xml));
        }

        [Fact]
        public void ToolUpgradesSamplesAndDropsDeletedEntity()
        {
            var outDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                // Main takes the input and output folders and must return 0; the output keeps the
                // type-named subfolders.
                Assert.Equal(0, Program.Main(new[] { Samples, outDir }));

                var written = Directory.GetFiles(outDir, "*.xml", SearchOption.AllDirectories)
                    .Select(path => Path.GetFileName(Path.GetDirectoryName(path)) + "/" + Path.GetFileName(path)).OrderBy(name => name, StringComparer.Ordinal);
                Assert.Equal(new[]
                {
                    "Brarovo.CashServer.Data.Deliveries.DeliveryOrder/delivery-7.xml",
                    "Brarovo.CashServer.Data.Documents.Document/document-3.xml",
                    "Brarovo.CashServer.Data.Entities.CashServerEntities.Device.CashRegisterSettings/register-1.xml",
                    "Brarovo.CashServer.Data.Orders.CommonOrder/order-101.xml",
                    DriverParameters + "/driver-2.xml"
                }, written);

                // Reading the written order back must give the raw separators in the mark text, so
                // the tool has to write them in a form the lenient reader turns back into the same
                // characters.
                var order = Load(Path.Combine(outDir, Order), "order-101.xml");
                Assert.Equal(Gs1Mark, order.XPathSelectElement("items/i[1]/commodityMark/barcode/text").Value);
            }
            finally
            {
                // Removes the output folder even when an assertion has failed.
                if (Directory.Exists(outDir))
                    Directory.Delete(outDir, true);
            }
        }
    }
}
