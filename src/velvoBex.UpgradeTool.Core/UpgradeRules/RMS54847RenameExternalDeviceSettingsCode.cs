/*
 * Renames the code field of device and cash register settings to description, and adds an empty
 * factoryCode element if the settings have none.
 */
using System.Xml.Linq;

using velvoBex.Net.UpgradeTool.Core.UpgradeEngine;
using velvoBex.Net.UpgradeTool.Core.Common;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeRules
{
    internal sealed class RMS54847RenameExternalDeviceSettingsCode : IEntityUpdateRule
    {
        private const string CodeField = "code";
        private const string DescriptionField = "description";
        private const string FactoryCodeField = "factoryCode";

        public int Number => 67;

        public string Apply(XElement xml, string sourceType)
        {
            // Settings without code get no description, but factoryCode is still added below.
            if (xml.Element(CodeField) != null)
            {
                xml.RenameElement(CodeField, DescriptionField);
            }

            if (xml.Element(FactoryCodeField) == null)
            {
                // The new factoryCode has no content and is appended as the last child.
                xml.Add(new XElement(FactoryCodeField));
            }

            return sourceType;
        }

        public string[] SourceTypes { get; } =
        {
            "Brarovo.CashServer.Data.Entities.CashServerEntities.Device.DeviceSettings",
            "Brarovo.CashServer.Data.Entities.CashServerEntities.Device.CashRegisterSettings"
        };
    }
}
