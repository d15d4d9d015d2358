using System.Xml.Linq;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeEngine
{
    /// <summary>
    /// A rule that keeps the entity type returns sourceType unchanged.
    /// </summary>
    internal interface IEntityUpdateRule : IEntityRule
    {
        /// <summary>Changes the entity XML in place and returns the entity type after the change.</summary>
        string Apply(XElement xml, string sourceType);
    }
}
