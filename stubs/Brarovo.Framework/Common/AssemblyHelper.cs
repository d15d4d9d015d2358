// Stand-in for Brarovo.Framework.Common.AssemblyHelper of the maker's framework.
using System.Diagnostics;
using System.Reflection;

namespace Brarovo.Framework.Common
{
    public static class AssemblyHelper
    {
        /// <summary>File version of the assembly, else its assembly version.</summary>
        public static string GetAssemblyVersion(Assembly assembly)
        {
            var fileVersion = string.IsNullOrEmpty(assembly.Location) ? null : FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
            return string.IsNullOrEmpty(fileVersion) ? assembly.GetName().Version.ToString() : fileVersion;
        }
    }
}
