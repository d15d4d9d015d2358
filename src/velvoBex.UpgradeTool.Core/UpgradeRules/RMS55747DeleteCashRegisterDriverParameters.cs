/*
 * Marks cash register driver parameters for deletion when they contain a
 * printDatailedChequeWithPrepay element. Entities without that element are kept.
 */
using System.Xml.Linq;

using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;
using velvoBex.Net.UpgradeTool.Core.Common;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal sealed class RMS55747DeleteCashRegisterDriverParameters : IEntityDeleteRule
    {
        public string[] SourceTypes => new []
            {
                "Brarovo.CashServer.Services.Data.CashRegisterDriverParameters"
            };

        public int Number => 71;

        public bool ShouldDelete(XElement xml, string sourceType)
        {
            // Only the presence of the element counts; its value, even if false or empty, does not
            // matter.
            return xml.Element("printDatailedChequeWithPrepay") != null;
        }
    }
}
