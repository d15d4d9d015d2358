/*
 * Sort key and matched entity types, shared by every upgrade rule.
 */
namespace velvoBex.Net.UpgradeTool.Core.UpgradeEngine
{
    internal interface IEntityRule
    {
        int Number { get; }

        string[] SourceTypes { get; }
    }
}
