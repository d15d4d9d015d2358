// Stand-in for Brarovo.Front.Api.Attributes.PluginLicenseModuleIdAttribute of the Front plugin SDK:
// names the licence module a plugin class belongs to.
using System;

namespace Brarovo.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}
