/*
 * Adds a documentTime element to the vatInvoiceParameters and vatInvoiceInfo sections of an order,
 * but only when the section exists and has no documentTime yet. The time comes from
 * closeInfo/closeTime, or else openTime, or else the current local time in the rule's own format.
 * The same value is written to both sections, and existing documentTime values are left alone.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal class RMS53049AddVatInvoiceDocumentTimeToOrder : IEntityUpdateRule
    {
        /// <summary>
        /// Only FullDateTimePattern is overridden, so ToString("F", WriteFormatInfo) gives a
        /// sortable timestamp with milliseconds, and zzz appends the local offset from UTC, such as
        /// +03:00.
        /// </summary>
        private static readonly DateTimeFormatInfo WriteFormatInfo = new DateTimeFormatInfo
        {
            FullDateTimePattern = "yyyy-MM-dd'T'HH:mm:ss.fffzzz"
        };

        public int Number => 57;

        public string Apply(XElement xml, string sourceType)
        {
            // Each ?. stops at a missing element, so an order with closeInfo but no closeTime also
            // falls through to openTime.
            string eventTime = xml.Element("closeInfo")?.Element("closeTime")?.Value ??
                               xml.Element("openTime")?.Value ??
                               DateTime.Now.ToString("F", WriteFormatInfo);

            var parameters = xml.Element("vatInvoiceParameters");
            if (parameters != null)
            {
                var newElement = parameters.Element("documentTime");
                if (newElement == null)
                {
                    newElement = new XElement("documentTime")
                    {
                        Value = eventTime
                    };

                    parameters.Add(newElement);
                }
            }

            var info = xml.Element("vatInvoiceInfo");
            if (info != null)
            {
                var newElement = info.Element("documentTime");
                if (newElement == null)
                {
                    newElement = new XElement("documentTime")
                    {
                        Value = eventTime
                    };

                    info.Add(newElement);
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
