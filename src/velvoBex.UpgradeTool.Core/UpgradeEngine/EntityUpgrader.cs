using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace velvoBex.Net.UpgradeTool.Core.UpgradeEngine
{
    /// <summary>
    /// Applies the upgrade rules of this assembly to stored entities, in ascending rule Number.
    /// </summary>
    public sealed class EntityUpgrader
    {
        private readonly List<IEntityRule> rules;

        public EntityUpgrader()
        {
            // Each concrete rule class needs a parameterless constructor for Activator. Rules with
            // equal Numbers keep the order GetTypes returns them in.
            rules = typeof(EntityUpgrader).Assembly.GetTypes()
                .Where(type => type.IsClass && !type.IsAbstract && typeof(IEntityRule).IsAssignableFrom(type))
                .Select(type => (IEntityRule)Activator.CreateInstance(type))
                .OrderBy(rule => rule.Number)
                .ToList();
        }

        /// <summary>
        /// This is 0 when the assembly holds no rules.
        /// </summary>
        public int LastNumber => rules.Count == 0 ? 0 : rules[rules.Count - 1].Number;

        /// <summary>
        /// Upgrades the entity XML in place. Returns the entity type after the upgrade, or null when the entity is to be deleted.
        /// </summary>
        public string Upgrade(string entityType, XElement xml)
        {
            foreach (var rule in rules)
            {
                // Rules match ordinally against the type current at this point. A rule that
                // renames the type therefore lets later rules for the new type run.
                if (!rule.SourceTypes.Contains(entityType, StringComparer.Ordinal))
                    continue;

                if (rule is IEntityDeleteRule deleteRule)
                {
                    // The first delete rule that says yes ends the run, and later rules are
                    // skipped.
                    if (deleteRule.ShouldDelete(xml, entityType))
                        return null;
                }
                else
                {
                    entityType = ((IEntityUpdateRule)rule).Apply(xml, entityType);
                }
            }

            return entityType;
        }
    }
}
