/*
 * Rule kind whose match makes EntityUpgrader stop and drop the entity.
 */
using System.Xml.Linq;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeEngine
{
    internal interface IEntityDeleteRule : IEntityRule
    {
        bool ShouldDelete(XElement xml, string sourceType);
    }
}
